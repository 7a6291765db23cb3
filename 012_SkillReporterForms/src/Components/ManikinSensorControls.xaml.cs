/*
 * Builds a manikin feedback panel in code as a flex layout of labels, a pause badge, compression
 * and ventilation stacks, a hand-position icon and rate needles. Each part binds to a named
 * property of the inherited binding context. The control's own IsSingleItem switches the label
 * styles. IsHorizontalView and resizes set the flex direction. Style and color lookups go through
 * GetStaticResource, so construction throws if the application lacks those keys.
 */
using Zalrevel.LifeDesign.XamarinQcpr.Components.CompressionStack.View;
using Zalrevel.LifeDesign.XamarinQcpr.Components.RateStack.View;
using Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View;
using SkillReporter.Core.Converters;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Forms.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using LocalizedResources = SkillReporter.Core.Presentation.Localization.Resources;

namespace SkillReporter.Forms.Components
{
    public partial class ManikinSensorControls : FlexLayout
    {
        /// <summary>
        /// Read by the label style triggers built in CreateSingleItemStyleTrigger, which bind to
        /// this control rather than to the binding context.
        /// </summary>
        public static readonly BindableProperty IsSingleItemProperty = BindableProperty.Create(nameof(IsSingleItem), typeof(bool), typeof(ManikinSensorControls), false);

        /// <summary>
        /// The number of manikins in the session; one alone is shown in the single-item style.
        /// </summary>
        public static readonly BindableProperty CountConnectedItemsProperty = BindableProperty.Create(nameof(CountConnectedItems), typeof(int), typeof(ManikinSensorControls), 0, propertyChanged: (bindable, oldValue, newValue) => ((ManikinSensorControls)bindable).IsSingleItem = (int)newValue <= 1);

        public static readonly BindableProperty ProtocolTypeProperty = BindableProperty.Create(nameof(ProtocolType), typeof(ResuscitationProtocolType), typeof(ManikinSensorControls), ResuscitationProtocolType.CPR);

        /// <summary>
        /// Changing the flag reruns the direction logic at once instead of waiting for the next
        /// SizeChanged event.
        /// </summary>
        public static readonly BindableProperty IsHorizontalViewProperty = BindableProperty.Create(nameof(IsHorizontalView), typeof(bool), typeof(ManikinSensorControls), false, propertyChanged: (bindable, oldValue, newValue) => ((ManikinSensorControls)bindable).OnSizeChanged(bindable, EventArgs.Empty));

        /// <summary>
        /// Filled by InitializeComponent. The pause handler reads PauseView, PauseFrameContent and
        /// EmptyBoxAfterPauseView, all assigned before that handler is attached.
        /// </summary>
        private ManikinSensorControls MainContainer;
        private BoxView TopEmptyBoxView;
        private Label CompressionsLabel;
        private Grid PauseView;
        private Frame PauseFrameContent;
        private BoxView EmptyBoxAfterPauseView;
        private CompressionViewStack CompressionViewStack;
        private BoxView EmptyBoxAfterCompressionViewStack;
        private BoxView EmptyBoxBeforeHandPosition;
        private Grid HandPosition;
        private RateStackView CompressionRate;
        private Label VentilationLabel;
        private VentilationStackView VentilationStackView;
        private RateStackView VentilationRateStackView;

        public ManikinSensorControls()
        {
            InitializeComponent();
        }

        public bool IsSingleItem
        {
            get => (bool)GetValue(IsSingleItemProperty);
            set => SetValue(IsSingleItemProperty, value);
        }

        public int CountConnectedItems
        {
            get => (int)GetValue(CountConnectedItemsProperty);
            set => SetValue(CountConnectedItemsProperty, value);
        }

        public ResuscitationProtocolType ProtocolType
        {
            get => (ResuscitationProtocolType)GetValue(ProtocolTypeProperty);
            set => SetValue(ProtocolTypeProperty, value);
        }

        public bool IsHorizontalView
        {
            get => (bool)GetValue(IsHorizontalViewProperty);
            set => SetValue(IsHorizontalViewProperty, value);
        }

        public VentilationStackView VentilationStack => VentilationStackView;

        public CompressionViewStack CompressionStack => CompressionViewStack;

        public void UpdateVentilationStack(VentilationStackView ventilations) => VentilationStackView.Update(ventilations);

        /// <summary>
        /// The panel stacks its parts in a column, or lays them side by side in the horizontal
        /// sensor view.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            Direction = IsHorizontalView ? FlexDirection.Row : FlexDirection.Column;
        }

        /// <summary>
        /// The spacer after the pause badge takes the badge's place while the badge is hidden, so
        /// the parts below keep their position.
        /// </summary>
        private void OnPauseFrameContentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsVisible))
            {
                // The handler is attached to both the pause grid and the badge frame, so hiding
                // either one shows the spacer. For example, IsMainSessionStarted false hides
                // PauseView and makes the spacer visible.
                EmptyBoxAfterPauseView.IsVisible = !(PauseView.IsVisible && PauseFrameContent.IsVisible);
            }
        }

        /// <summary>
        /// The order of Children.Add calls is the flex order on screen. Names are registered in the
        /// existing name scope, or a new one, and each StyleId defaults to its name. Only the two
        /// converters are local resources, so the style and color keys must come from
        /// Application.Current.
        /// </summary>
        private void InitializeComponent()
        {
            var topEmptyBoxView = new BoxView();
            var compressionsLabel = new Label();
            var pauseView = new Grid();
            var pauseFrameContent = new Frame();
            var pauseLabel = new Label();
            var emptyBoxAfterPauseView = new BoxView();
            var compressionViewStack = new CompressionViewStack();
            var emptyBoxAfterCompressionViewStack = new BoxView();
            var emptyBoxBeforeHandPosition = new BoxView();
            var handPosition = new Grid();
            var handPositionImage = new TintedCachedImage();
            var compressionRate = new RateStackView();
            var ventilationLabel = new Label();
            var ventilationStackView = new VentilationStackView();
            var ventilationRateStackView = new RateStackView();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            void Register(string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }

            Register("MainContainer", this);
            Register("TopEmptyBoxView", topEmptyBoxView);
            Register("CompressionsLabel", compressionsLabel);
            Register("PauseView", pauseView);
            Register("PauseFrameContent", pauseFrameContent);
            Register("EmptyBoxAfterPauseView", emptyBoxAfterPauseView);
            Register("CompressionViewStack", compressionViewStack);
            Register("EmptyBoxAfterCompressionViewStack", emptyBoxAfterCompressionViewStack);
            Register("EmptyBoxBeforeHandPosition", emptyBoxBeforeHandPosition);
            Register("HandPosition", handPosition);
            Register("CompressionRate", compressionRate);
            Register("VentilationLabel", ventilationLabel);
            Register("VentilationStackView", ventilationStackView);
            Register("VentilationRateStackView", ventilationRateStackView);

            MainContainer = this;
            TopEmptyBoxView = topEmptyBoxView;
            CompressionsLabel = compressionsLabel;
            PauseView = pauseView;
            PauseFrameContent = pauseFrameContent;
            EmptyBoxAfterPauseView = emptyBoxAfterPauseView;
            CompressionViewStack = compressionViewStack;
            EmptyBoxAfterCompressionViewStack = emptyBoxAfterCompressionViewStack;
            EmptyBoxBeforeHandPosition = emptyBoxBeforeHandPosition;
            HandPosition = handPosition;
            CompressionRate = compressionRate;
            VentilationLabel = ventilationLabel;
            VentilationStackView = ventilationStackView;
            VentilationRateStackView = ventilationRateStackView;

            Resources = new ResourceDictionary
            {
                { "InvertBoolConverter", new InvertBoolConverter() },
                { "GuidelineTypeToStringConverter", new GuidelineTypeToStringConverter() }
            };
            SizeChanged += OnSizeChanged;
            Padding = new Thickness(0);

            Children.Add(topEmptyBoxView);

            compressionsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCompressionsAvailable");
            compressionsLabel.Style = GetStaticResource<Style>("BoldCaptionFontStyle");
            compressionsLabel.Text = LocalizedResources.Compressions;
            compressionsLabel.TextColor = GetStaticResource<Color>("DarkGray");
            compressionsLabel.Triggers.Add(CreateSingleItemStyleTrigger("True", "BoldCaptionFontStyle"));
            compressionsLabel.Triggers.Add(CreateSingleItemStyleTrigger("False", "BoldBaseFontStyle"));
            Children.Add(compressionsLabel);

            pauseView.SetBinding(VisualElement.IsVisibleProperty, "IsMainSessionStarted");
            pauseView.PropertyChanged += OnPauseFrameContentPropertyChanged;

            pauseFrameContent.HeightRequest = 28;
            pauseFrameContent.VerticalOptions = LayoutOptions.Center;
            pauseFrameContent.HorizontalOptions = LayoutOptions.Center;
            pauseFrameContent.Padding = new Thickness(0);
            pauseFrameContent.BackgroundColor = GetStaticResource<Color>("Orange");
            pauseFrameContent.CornerRadius = 15;
            pauseFrameContent.HasShadow = false;
            pauseFrameContent.SetBinding(VisualElement.IsVisibleProperty, "IsCompressionsAvailable");
            pauseFrameContent.PropertyChanged += OnPauseFrameContentPropertyChanged;

            var inactiveTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("HasCompressionInactivity"),
                Value = "True"
            };
            inactiveTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = GetStaticResource<Color>("Orange")
            });
            pauseFrameContent.Triggers.Add(inactiveTrigger);

            var activeTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("HasCompressionInactivity"),
                Value = "False"
            };
            activeTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = GetStaticResource<Color>("LightOrange")
            });
            pauseFrameContent.Triggers.Add(activeTrigger);

            pauseLabel.Margin = new Thickness(11, 0, 11, 0);
            pauseLabel.VerticalOptions = LayoutOptions.Center;
            pauseLabel.HorizontalOptions = LayoutOptions.Center;
            pauseLabel.SetBinding(Label.TextProperty, new Binding("CompressionInactivityTime", stringFormat: "{0:m\\:ss}"));
            pauseLabel.TextColor = Color.White;
            pauseLabel.Triggers.Add(CreateSingleItemStyleTrigger("True", "BoldSmallFontStyle"));
            pauseLabel.Triggers.Add(CreateSingleItemStyleTrigger("False", "BoldBaseFontStyle"));

            pauseFrameContent.Content = pauseLabel;
            pauseView.Children.Add(pauseFrameContent);
            Children.Add(pauseView);
            Children.Add(emptyBoxAfterPauseView);

            compressionViewStack.SetBinding(CompressionViewStack.CompressionCompleteProperty, "CompressionComplete");
            compressionViewStack.SetBinding(CompressionViewStack.CompressionValueProperty, "CompressionValue");
            compressionViewStack.SetBinding(CompressionViewStack.FeedbackProperty, "CompressionWarningFeedback");
            compressionViewStack.SetBinding(CompressionViewStack.InactivityProperty, "HasCompressionInactivity");
            compressionViewStack.SetBinding(VisualElement.IsVisibleProperty, "IsCompressionsAvailable");
            compressionViewStack.SetBinding(CompressionViewStack.EnableTooDeepProperty, "IsTooDeepEnabled");
            compressionViewStack.SetBinding(CompressionViewStack.LimitsProperty, "Limits.CompressionLimits");
            Children.Add(compressionViewStack);
            Children.Add(emptyBoxAfterCompressionViewStack);
            Children.Add(emptyBoxBeforeHandPosition);

            handPosition.SetBinding(VisualElement.IsVisibleProperty, "IsHandPositionAvailable");
            handPositionImage.WidthRequest = 40;
            handPositionImage.HeightRequest = 40;
            handPositionImage.VerticalOptions = LayoutOptions.Center;
            handPositionImage.HorizontalOptions = LayoutOptions.Center;
            handPositionImage.SetValue(TintedCachedImage.SourceProperty, "resource://SkillReporter.Forms.Resources.hand_position.svg");

            var goodHandPositionTrigger = new DataTrigger(typeof(TintedCachedImage))
            {
                Binding = new Binding("IsGoodHandPosition"),
                Value = "True"
            };
            goodHandPositionTrigger.Setters.Add(new Setter
            {
                Property = TintedCachedImage.SourceProperty,
                Value = "resource://SkillReporter.Forms.Resources.hand_position_good_icon.svg"
            });
            handPositionImage.Triggers.Add(goodHandPositionTrigger);

            var badHandPositionTrigger = new DataTrigger(typeof(TintedCachedImage))
            {
                Binding = new Binding("IsGoodHandPosition"),
                Value = "False"
            };
            badHandPositionTrigger.Setters.Add(new Setter
            {
                Property = TintedCachedImage.SourceProperty,
                Value = "resource://SkillReporter.Forms.Resources.hand_position_bad_icon.svg"
            });
            handPositionImage.Triggers.Add(badHandPositionTrigger);

            handPosition.Children.Add(handPositionImage);
            Children.Add(handPosition);

            compressionRate.SetBinding(RateStackView.AnimationTimeProperty, "RateNeedleAnimationTime");
            compressionRate.SetBinding(RateStackView.InactivityProperty, "HasCompressionInactivity");
            compressionRate.SetBinding(VisualElement.IsVisibleProperty, "IsCompressionsAvailable");
            compressionRate.SetBinding(RateStackView.RateLimitsProperty, "Limits.CompressionRateLimits");
            compressionRate.SetBinding(RateStackView.RateValueProperty, "CompressionRateValue");
            Children.Add(compressionRate);

            ventilationLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVentilationStackAvailable");
            ventilationLabel.Style = GetStaticResource<Style>("BoldCaptionFontStyle");
            ventilationLabel.Text = LocalizedResources.Ventilation;
            ventilationLabel.TextColor = GetStaticResource<Color>("DarkGray");
            ventilationLabel.Triggers.Add(CreateSingleItemStyleTrigger("True", "BoldCaptionFontStyle"));
            ventilationLabel.Triggers.Add(CreateSingleItemStyleTrigger("False", "BoldBaseFontStyle"));
            Children.Add(ventilationLabel);

            ventilationStackView.SetBinding(VisualElement.IsVisibleProperty, "IsVentilationStackAvailable");
            ventilationStackView.SetBinding(VentilationStackView.LimitsProperty, "Limits.VentilationLimits");

            var littlesTrigger = new DataTrigger(typeof(VentilationStackView))
            {
                Binding = new Binding("Manikin.DeviceFirmwareType"),
                Value = DeviceFirmwareType.Little
            };
            littlesTrigger.Setters.Add(new Setter
            {
                Property = VentilationStackView.OnVentilationCompleteEventForLittlesProperty,
                Value = new Binding("VentilationWaveValue")
            });
            ventilationStackView.Triggers.Add(littlesTrigger);

            var simulationTrigger = new DataTrigger(typeof(VentilationStackView))
            {
                Binding = new Binding("Manikin.DeviceFirmwareType"),
                Value = DeviceFirmwareType.Resusci
            };
            simulationTrigger.Setters.Add(new Setter
            {
                Property = VentilationStackView.VentilationValueProperty,
                Value = new Binding("VentilationWaveValue")
            });
            simulationTrigger.Setters.Add(new Setter
            {
                Property = VentilationStackView.VentilationCompleteProperty,
                Value = new Binding("OnVentilationComplete")
            });
            ventilationStackView.Triggers.Add(simulationTrigger);
            Children.Add(ventilationStackView);

            ventilationRateStackView.SetBinding(RateStackView.AnimationTimeProperty, "RateNeedleAnimationTime");
            ventilationRateStackView.SetBinding(VisualElement.IsVisibleProperty, "IsVentilation");
            ventilationRateStackView.SetBinding(RateStackView.RateLimitsProperty, "Limits.VentilationRateLimits");
            ventilationRateStackView.SetBinding(RateStackView.RateValueProperty, "VentilationRateValue");
            Children.Add(ventilationRateStackView);
        }

        private DataTrigger CreateSingleItemStyleTrigger(string value, string styleKey)
        {
            // The match values are the strings "True" and "False", so each label gets two
            // triggers, one per style.
            var trigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSingleItem", source: this),
                Value = value
            };
            trigger.Setters.Add(new Setter
            {
                Property = VisualElement.StyleProperty,
                Value = GetStaticResource<Style>(styleKey)
            });
            return trigger;
        }

        /// <summary>
        /// Local resources win over application resources. A value of the wrong type fails the
        /// cast.
        /// </summary>
        private T GetStaticResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }

            // Reached when neither dictionary has the key. This stops construction, because
            // InitializeComponent calls this method from the constructor.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
