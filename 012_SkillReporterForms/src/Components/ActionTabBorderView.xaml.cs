/*
 * Defines a framed tab component whose content, title, image, sizing, shadow colour and tap
 * command are all set through bindable properties, so XAML, styles or data bindings can supply
 * each value. Every CLR property just wraps GetValue and SetValue on its static BindableProperty.
 * The constructor only loads the compiled XAML paired with this partial class.
 */
using System.Windows.Input;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionTabBorderView : Frame
    {
        #region Bindable Properties

        /// <summary>
        /// The default is null, so no main view is shown until a caller assigns one.
        /// </summary>
        public static readonly BindableProperty MainContentProperty = BindableProperty.Create(nameof(MainContent), typeof(View), typeof(ActionTabBorderView), null);

        public View MainContent {
            get => (View)GetValue(MainContentProperty);
            set => SetValue(MainContentProperty, value);
        }

        public static readonly BindableProperty RightContentProperty = BindableProperty.Create(nameof(RightContent), typeof(View), typeof(ActionTabBorderView), null);

        public View RightContent
        {
            get => (View)GetValue(RightContentProperty);
            set => SetValue(RightContentProperty, value);
        }

        public static readonly BindableProperty IsRightContentVisibleProperty = BindableProperty.Create(nameof(IsRightContentVisible), typeof(bool), typeof(ActionTabBorderView), null);

        public bool IsRightContentVisible
        {
            get => (bool)GetValue(IsRightContentVisibleProperty);
            set => SetValue(IsRightContentVisibleProperty, value);
        }

        /// <summary>
        /// The default is chosen once, when the type is first initialised, and is shared by every
        /// instance. On a phone an unset tab is 32 units high; on a tablet or desktop it is 48.
        /// </summary>
        public static readonly BindableProperty ActionTabHeightRequestProperty = BindableProperty.Create(nameof(ActionTabHeightRequest), typeof(int), typeof(ActionTabBorderView), DeviceInfo.Idiom == DeviceIdiom.Phone ? 32 : 48);
        
        public int ActionTabHeightRequest
        {
            get => (int)GetValue(ActionTabHeightRequestProperty);
            set => SetValue(ActionTabHeightRequestProperty, value);
        }

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ActionTabBorderView), string.Empty);
        
        public string Title {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
        
        /// <summary>
        /// The image is held as a plain string rather than an ImageSource object. It defaults to an
        /// empty string.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(ActionTabBorderView), string.Empty);

        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public static readonly BindableProperty ImageTintColorProperty = BindableProperty.Create(nameof(ImageTintColor), typeof(Color), typeof(ActionTabBorderView), null);

        public Color ImageTintColor
        {
            get => (Color)GetValue(ImageTintColorProperty);
            set => SetValue(ImageTintColorProperty, value);
        }

        /// <summary>
        /// Width and height default to 32 each and can be set separately.
        /// </summary>
        public static readonly BindableProperty WidthRequestImageProperty = BindableProperty.Create(nameof(WidthRequestImage), typeof(int), typeof(ActionTabBorderView), 32);

        public int WidthRequestImage
        {
            get => (int)GetValue(WidthRequestImageProperty);
            set => SetValue(WidthRequestImageProperty, value);
        }

        public static readonly BindableProperty HeightRequestImageProperty = BindableProperty.Create(nameof(HeightRequestImage), typeof(int), typeof(ActionTabBorderView), 32);

        public int HeightRequestImage
        {
            get => (int)GetValue(HeightRequestImageProperty);
            set => SetValue(HeightRequestImageProperty, value);
        }

        /// <summary>
        /// The default is null, so a tap does nothing unless a command is bound.
        /// </summary>
        public static readonly BindableProperty TabClickCommandProperty = BindableProperty.Create(nameof(TabClickCommand), typeof(ICommand), typeof(ActionTabBorderView), null);
        
        public ICommand TabClickCommand
        {
            get => (ICommand)GetValue(TabClickCommandProperty);
            set => SetValue(TabClickCommandProperty, value);
        }

        /// <summary>
        /// The default style is read from Application.Current.Resources when the type is first
        /// initialised. The application and its "BoldMicroFontStyle" resource must therefore exist
        /// before any ActionTabBorderView is created. Changing that resource later does not change
        /// this stored default.
        /// </summary>
        public static readonly BindableProperty TitleStyleProperty = BindableProperty.Create(nameof(TitleStyle), typeof(Style), typeof(ActionTabBorderView), Application.Current.Resources["BoldMicroFontStyle"]);

        public Style TitleStyle {
            get => (Style)GetValue(TitleStyleProperty);
            set => SetValue(TitleStyleProperty, value);
        }
        
        /// <summary>
        /// As with the title style, the shadow colour default is looked up once through StyleHelper
        /// at type initialisation. Every instance then shares it unless overridden.
        /// </summary>
        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(nameof(ShadowColor), typeof(Color), typeof(ActionTabBorderView), StyleHelper.GetColor("DarkNeutrals"));

        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }
        #endregion

        public ActionTabBorderView()
        {
            // This builds the child views declared in the paired XAML. Any code that touches those
            // children must come after this call.
            InitializeComponent();
        }
    }
}
