/*
 * Gives a cell a bindable MvvmCross command and, on phones, switches its tab header to a bold
 * caption style with 22-unit action, icon width and icon height once the bound item view model
 * reports more than two connected items. The check reruns on each layout pass, so it depends on
 * the data context being set by then.
 */
using MvvmCross.Commands;
using MvvmCross.Forms.Views;
using SkillReporter.Core.Presentation.ViewModels.Shared;
using SkillReporter.Forms.Controls.StateContaine;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionScoreCell
    {
        /// <summary>
        /// Backing store that lets Command be bound from XAML; it has no default, so it is null
        /// until bound.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(IMvxCommand),
            typeof(SessionScoreCell));

        public IMvxCommand Command
        {
            get => (IMvxCommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public SessionScoreCell()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Raises the SizeAllocated event.
        /// </summary>
        /// <param name="width">The width of the Element.</param>
        /// <param name="height">The height of the Element.</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Early layout passes can report zero sizes; skipping them and non-phone idioms limits
            // the change to real phone layouts.
            if(width > 0 && height > 0 && DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                if(DataContext is SessionScoreItemViewModel viewModel)
                {
                    SetControlsForPhone(viewModel);
                }
            }
        }

        private void SetControlsForPhone(SessionScoreItemViewModel viewModel)
        {
            // With 3 items the compact values apply; with 2 or fewer the XAML values stay.
            if(viewModel.CountConnectedItems > 2)
            {
                TabBorderView.TitleStyle = (Style)Application.Current.Resources["BoldCaptionFontStyle"];
                TabBorderView.ActionTabHeightRequest = 22;
                TabBorderView.HeightRequestImage = 22;
                TabBorderView.WidthRequestImage = 22;
            }
        }
    }
}
