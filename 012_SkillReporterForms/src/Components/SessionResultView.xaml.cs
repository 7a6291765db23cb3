/*
 * A Xamarin.Forms Grid exposes an item count, a score and a command as two-way bindable
 * properties, and on phones adjusts its child controls whenever it is given a nonzero size. With
 * exactly two items, orientation decides whether the big or the small result view is visible. With
 * more than two, it removes the small hint's title and image bindings, clears both, and sizes and
 * styles the small action button by orientation.
 */
using MvvmCross.Commands;
using MvvmCross.Binding.BindingContext;
using SkillReporter.Core.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Forms.Converters;

namespace SkillReporter.Forms.Components
{
    public partial class SessionResultView : Grid
    {
        
        public static readonly BindableProperty CountItemsProperty = BindableProperty.Create(nameof(CountItems), typeof(int), typeof(SessionResultView), null, BindingMode.TwoWay);

        public int CountItems
        {
            get => (int)GetValue(CountItemsProperty);
            set => SetValue(CountItemsProperty, value);
        }

        public static readonly BindableProperty ScoreProperty = BindableProperty.Create(nameof(Score), typeof(float),
            typeof(SessionResultView), null, BindingMode.TwoWay);

        public float Score
        {
            get => (float)GetValue(ScoreProperty);
            set => SetValue(ScoreProperty, value);
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(IMvxCommand), typeof(SessionResultView), null, BindingMode.TwoWay);

        public IMvxCommand Command
        {
            get => (IMvxCommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public SessionResultView()
        {
            // InitializeComponent creates the named children that SetControlsForPhone uses, so it
            // must run before any size allocation reaches them.
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Zero-sized passes are skipped, and the phone layout is reapplied on every later
            // allocation, so it follows the orientation current at that moment.
            if (width > 0 && height > 0 && DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                SetControlsForPhone();
            }
        }

        private void SetControlsForPhone()
        {
            // A count of zero or one changes nothing here, so the XAML defaults stay.
            if (CountItems == 2)
            {
                BigResultView.IsVisible = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
                SmallResultView.IsVisible = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;
            }
            else if (CountItems > 2)
            {
                // The bindings are removed first so that a later binding update cannot write a
                // title or image back over the cleared values.
                SmallHint.RemoveBinding(NotificationHint.TitleProperty);
                SmallHint.RemoveBinding(NotificationHint.ImageSourceProperty);

                SmallHint.Title = string.Empty;
                SmallHint.ImageSource = string.Empty;

                SmallActionButton.TextStyle = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait
                    ? (Style)Application.Current.Resources["BoldCaptionFontStyle"]
                    : (Style)Resources["SmallActionPhoneStyle"];
                // Portrait gives 24, while any other orientation gives 20 and the style from this
                // view's own resources.
                SmallActionButton.HeightRequest = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? 24 : 20;
            }
        }
    }
}
