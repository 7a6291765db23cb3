using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.SignIn
{
    using System.CodeDom.Compiler;
    using global::SkillReporter.Core.Converters;
    using global::SkillReporter.Core.Presentation.ViewModels.SignIn;
    using global::SkillReporter.Forms.Components;
    using global::SkillReporter.Forms.Controls;
    using global::SkillReporter.Forms.Converters;
    using global::SkillReporter.Forms.Views.Base;
    using global::Xamarin.Forms;
    using AppResources = global::SkillReporter.Core.Presentation.Localization.Resources;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/SignIn/SignInView.xaml")]
    [MvxModalPresentation]
    public partial class SignInView : BaseContentPage<SignInViewModel>
    {
        /// <summary>
        /// Shown modally by MvvmCross because of MvxModalPresentation, so it sits over the current
        /// navigation stack.
        /// </summary>
        public SignInView()
        {
            // Builds the controls from the compiled XAML, so it must run before any control field
            // is used.
            this.InitializeComponent();
        }

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private ScrollView ScrollElement;

        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(SignInView));
            ScrollElement = this.FindByName<ScrollView>("ScrollElement");
        }

        private static T GetStaticResource<T>(string key) {
            return (T)Application.Current.Resources[key];
        }

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
                var invertBoolConverter = new InvertBoolConverter();
                var egPrefixStringConverter = new EgPrefixStringConverter();
                this.Resources = new ResourceDictionary {
                    { "InvertBoolConverter", invertBoolConverter },
                    { "EgPrefixStringConverter", egPrefixStringConverter },
                };
                NavigationPage.SetHasNavigationBar(this, false);

                var stackLayoutPrincipal = new StackLayout {
                    WidthRequest = 450,
                    Margin = new Thickness(24, 12, 24, 0),
                };

                var gridHeaderMenu = new Grid {
                    HeightRequest = 48,
                    Margin = new Thickness(0, 0, 0, 24),
                    HorizontalOptions = LayoutOptions.Fill,
                };

                var backButton = new AppImageButton {
                    HeightRequest = 36,
                    WidthRequest = 36,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                };
                backButton.SetValue(AppImageButton.ImageHeightRequestProperty, 36);
                backButton.SetValue(AppImageButton.ImageWidthRequestProperty, 36);
                backButton.SetBinding(AppImageButton.CommandProperty, new Binding("GoBack"));
                backButton.SetValue(AppImageButton.ImageSourceProperty, "resource://SkillReporter.Forms.Resources.back_icon.svg");
                backButton.ImageTintColor = GetStaticResource<Color>("Gray");
                gridHeaderMenu.Children.Add(backButton);

                var logoImage = new TintedCachedImage {
                    HeightRequest = 32,
                    WidthRequest = 82,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                };
                logoImage.SetValue(TintedCachedImage.SourceProperty, "resource://SkillReporter.Forms.Resources.zalrevel_logo.svg");
                gridHeaderMenu.Children.Add(logoImage);
                stackLayoutPrincipal.Children.Add(gridHeaderMenu);

                var stackLayoutFormEntryEmail = new StackLayout {
                    Margin = new Thickness(24, 0, 24, 0),
                };
                stackLayoutFormEntryEmail.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmailEntry"));

                var labelCaption = new Label {
                    TextColor = GetStaticResource<Color>("Black"),
                    Text = AppResources.Sign_In_To_Continue,
                    Style = GetStaticResource<Style>("BoldTitleFontStyle"),
                };
                stackLayoutFormEntryEmail.Children.Add(labelCaption);

                var labelFormDescription = new Label {
                    Margin = new Thickness(0, 16, 0, 16),
                    TextColor = GetStaticResource<Color>("DarkGray"),
                    Style = GetStaticResource<Style>("SmallFontStyle"),
                    Text = AppResources.SignInView_SignUpSubtitle,
                };
                stackLayoutFormEntryEmail.Children.Add(labelFormDescription);

                var labelEmail = new Label {
                    Style = GetStaticResource<Style>("BaseFontStyle"),
                    TextColor = GetStaticResource<Color>("DarkGray"),
                    Text = AppResources.Input_EmaiLabel,
                };
                stackLayoutFormEntryEmail.Children.Add(labelEmail);

                var roundedEntryEmail = new RoundedEntry {
                    HeightRequest = 48,
                    Margin = new Thickness(0, 4, 0, 0),
                };
                roundedEntryEmail.SetValue(RoundedEntry.BorderRadiusProperty, 4d);
                roundedEntryEmail.SetBinding(Entry.PlaceholderProperty, new Binding(".", converter: egPrefixStringConverter, source: "jane@company.example"));
                roundedEntryEmail.ReturnType = ReturnType.Next;
                roundedEntryEmail.Keyboard = Keyboard.Email;
                roundedEntryEmail.SetBinding(Entry.TextProperty, new Binding("Email"));
                roundedEntryEmail.SetBinding(RoundedEntry.IsWarningProperty, new Binding("IsEmailWarning"));
                roundedEntryEmail.SetBinding(RoundedEntry.ClickKeyEntryCommandProperty, new Binding("NextCommand"));
                stackLayoutFormEntryEmail.Children.Add(roundedEntryEmail);

                var validationMessageViewEmail = new ValidationMessageView();
                validationMessageViewEmail.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmailWarning"));
                validationMessageViewEmail.SetValue(ValidationMessageView.TextProperty, AppResources.Validation_InvalidEmail);
                stackLayoutFormEntryEmail.Children.Add(validationMessageViewEmail);

                var stackLayoutRememberMeOption = new StackLayout {
                    HeightRequest = 48,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                };

                var appImageButtonRememberMe = new AppImageButton {
                    HeightRequest = 48,
                    WidthRequest = 48,
                };
                appImageButtonRememberMe.SetValue(AppImageButton.ImageHeightRequestProperty, 24);
                appImageButtonRememberMe.SetValue(AppImageButton.ImageWidthRequestProperty, 24);
                appImageButtonRememberMe.SetBinding(AppImageButton.CommandProperty, new Binding("ToggleRememberUserCommand"));
                appImageButtonRememberMe.Triggers.Add(new DataTrigger(typeof(AppImageButton)) {
                    Binding = new Binding("IsRememberUser"),
                    Value = "False",
                    Setters = {
                        new Setter() {
                            Property = AppImageButton.ImageSourceProperty,
                            Value = "resource://SkillReporter.Forms.Resources.uncheck.svg",
                        },
                        new Setter() {
                            Property = AppImageButton.ImageTintColorProperty,
                            Value = GetStaticResource<Color>("DarkGray"),
                        },
                    },
                });
                appImageButtonRememberMe.Triggers.Add(new DataTrigger(typeof(AppImageButton)) {
                    Binding = new Binding("IsRememberUser"),
                    Value = "True",
                    Setters = {
                        new Setter() {
                            Property = AppImageButton.ImageSourceProperty,
                            Value = "resource://SkillReporter.Forms.Resources.check.svg",
                        },
                        new Setter() {
                            Property = AppImageButton.ImageTintColorProperty,
                            Value = GetStaticResource<Color>("Primary"),
                        },
                    },
                });
                stackLayoutRememberMeOption.Children.Add(appImageButtonRememberMe);

                var labelRememberMe = new Label {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = GetStaticResource<Color>("DarkGray"),
                    Text = AppResources.SignInView_Keep_Me_Signed_In,
                    Style = GetStaticResource<Style>("BaseFontStyle"),
                };
                stackLayoutRememberMeOption.Children.Add(labelRememberMe);
                stackLayoutFormEntryEmail.Children.Add(stackLayoutRememberMeOption);

                var buttonNext = new AppButton {
                    HeightRequest = 56,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(0, 16, 0, 0),
                    Style = GetStaticResource<Style>("PrimaryButtonStyle"),
                };
                buttonNext.SetValue(AppButton.TextProperty, AppResources.Next);
                buttonNext.SetBinding(AppButton.CommandProperty, new Binding("NextCommand"));
                stackLayoutFormEntryEmail.Children.Add(buttonNext);

                var gridCreateAccount = new Grid {
                    Margin = new Thickness(0, 48, 0, 0),
                };

                var signUpBackground = new BoxView {
                    CornerRadius = new CornerRadius(8),
                    Color = GetStaticResource<Color>("Neutrals"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                gridCreateAccount.Children.Add(signUpBackground);

                var labelSignUp = new Label {
                    BackgroundColor = GetStaticResource<Color>("Neutrals"),
                    Text = AppResources.Registration_SignUpNotice,
                    TextColor = GetStaticResource<Color>("DarkGray"),
                    Style = GetStaticResource<Style>("BaseFontStyle"),
                    Margin = new Thickness(16),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                };
                gridCreateAccount.Children.Add(labelSignUp);
                stackLayoutFormEntryEmail.Children.Add(gridCreateAccount);
                stackLayoutPrincipal.Children.Add(stackLayoutFormEntryEmail);

                var signInStackLayout = new StackLayout {
                    Margin = new Thickness(24, 0, 24, 0),
                };
                signInStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmailEntry", converter: invertBoolConverter));

                var labelPasswordCaption = new Label {
                    TextColor = GetStaticResource<Color>("Black"),
                    Text = AppResources.Sign_In_To_Enter_Password,
                    Style = GetStaticResource<Style>("BoldTitleFontStyle"),
                };
                signInStackLayout.Children.Add(labelPasswordCaption);

                var labelEmailDescription = new Label {
                    Margin = new Thickness(0, 16, 0, 16),
                    TextColor = GetStaticResource<Color>("Black"),
                    Style = GetStaticResource<Style>("BoldMicroFontStyle"),
                };
                labelEmailDescription.SetBinding(Label.TextProperty, new Binding("Email"));
                signInStackLayout.Children.Add(labelEmailDescription);

                var labelPassword = new Label {
                    TextColor = GetStaticResource<Color>("DarkGray"),
                    Style = GetStaticResource<Style>("BaseFontStyle"),
                    Text = AppResources.SignInView_Password,
                };
                signInStackLayout.Children.Add(labelPassword);

                var passwordEntry = new PasswordEntry {
                    HeightRequest = 48,
                    Margin = new Thickness(0, 4, 0, 0),
                };
                passwordEntry.SetValue(PasswordEntry.PaddingProperty, new Thickness(8, 0, 48, 0));
                passwordEntry.SetValue(PasswordEntry.BorderRadiusProperty, 4d);
                passwordEntry.SetBinding(PasswordEntry.TextProperty, new Binding("Password"));
                passwordEntry.SetBinding(PasswordEntry.IsWarningProperty, new Binding("IsPasswordWarning"));
                passwordEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: invertBoolConverter));
                passwordEntry.SetBinding(PasswordEntry.ClickKeyEntryCommandProperty, new Binding("SignInCommand"));
                signInStackLayout.Children.Add(passwordEntry);

                var validationMessageViewPassword = new ValidationMessageView();
                validationMessageViewPassword.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPasswordWarning"));
                validationMessageViewPassword.SetValue(ValidationMessageView.TextProperty, AppResources.Validation_InvalidPassword);
                signInStackLayout.Children.Add(validationMessageViewPassword);

                var validationMessageViewFormInvalid = new ValidationMessageView();
                validationMessageViewFormInvalid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFormInvalid"));
                validationMessageViewFormInvalid.SetValue(ValidationMessageView.TextProperty, AppResources.SignInView_Incorrect_Info);
                signInStackLayout.Children.Add(validationMessageViewFormInvalid);

                var connectionStackLayout = new StackLayout {
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 5, 0, 0),
                    Spacing = 4,
                    Orientation = StackOrientation.Horizontal,
                };
                Grid.SetColumn(connectionStackLayout, 1);
                connectionStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInternetConnected", converter: invertBoolConverter));

                var connectionWarningImage = new TintedCachedImage {
                    HeightRequest = 20,
                    WidthRequest = 20,
                    TintColor = GetStaticResource<Color>("Red"),
                };
                connectionWarningImage.SetValue(TintedCachedImage.SourceProperty, "resource://SkillReporter.Forms.Resources.internet_warning.svg");
                connectionStackLayout.Children.Add(connectionWarningImage);

                var labelConnection = new Label {
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.SignInView_Failed_Internet_Connection,
                    TextColor = GetStaticResource<Color>("Red"),
                };
                connectionStackLayout.Children.Add(labelConnection);
                signInStackLayout.Children.Add(connectionStackLayout);

                var signInButton = new AppButton {
                    HeightRequest = 56,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(0, 16, 0, 0),
                    Style = GetStaticResource<Style>("PrimaryButtonStyle"),
                };
                signInButton.SetValue(AppButton.TextProperty, AppResources.Sign_In);
                signInButton.SetBinding(AppButton.CommandProperty, new Binding("SignInCommand"));
                signInStackLayout.Children.Add(signInButton);

                var forgotPasswordButton = new AppButton {
                    HeightRequest = 56,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(0, 0, 0, 0),
                    Style = GetStaticResource<Style>("PrimaryBorderlessButtonStyle"),
                };
                forgotPasswordButton.SetValue(AppButton.TextProperty, AppResources.SignInView_Forgot_Password);
                forgotPasswordButton.SetBinding(AppButton.CommandProperty, new Binding("RecoverPasswordCommand"));
                signInStackLayout.Children.Add(forgotPasswordButton);

                var activityIndicatorSignIn = new StackLayout {
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 16, 0, 0),
                };
                activityIndicatorSignIn.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));

                var stackLayoutIndicator = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 4,
                };

                var activityIndicator = new ActivityIndicator {
                    HeightRequest = 24,
                    WidthRequest = 24,
                    Color = GetStaticResource<Color>("Primary"),
                    IsRunning = true,
                };
                stackLayoutIndicator.Children.Add(activityIndicator);

                var labelActivityIndicator = new Label {
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.SignInView_Signing_In,
                    Style = GetStaticResource<Style>("BoldSmallFontStyle"),
                };
                stackLayoutIndicator.Children.Add(labelActivityIndicator);
                activityIndicatorSignIn.Children.Add(stackLayoutIndicator);

                var negativeBorderedButtonCancel = new AppButton {
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 34, 0, 0),
                };
                negativeBorderedButtonCancel.SetValue(AppButton.TextProperty, AppResources.Cancel);
                negativeBorderedButtonCancel.Style = GetStaticResource<Style>("NegativeBorderlessButtonStyle");
                negativeBorderedButtonCancel.SetBinding(AppButton.CommandProperty, new Binding("CancelSignInCommand"));
                activityIndicatorSignIn.Children.Add(negativeBorderedButtonCancel);
                signInStackLayout.Children.Add(activityIndicatorSignIn);
                stackLayoutPrincipal.Children.Add(signInStackLayout);

                var scrollElement = new ScrollView {
                    StyleId = "ScrollElement",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                    Content = stackLayoutPrincipal,
                };
                ScrollElement = scrollElement;
                this.Content = scrollElement;
            }
    }
}
