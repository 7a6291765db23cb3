/*
 * Runs a modal page that shows training devices. A two-way bindable flag tracks a help section,
 * and tapping it flips the flag. On each size allocation, iOS safe-area insets are applied to the
 * BLE layout. When the view model's selected connection device type changes, the USB and BLE
 * layouts are laid out again.
 */
using System;
using System.ComponentModel;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using SkillReporter.Core.Presentation.ViewModels.Devices;
using SkillReporter.Forms.Infrastructure.Helpers;
using SkillReporter.Forms.Views.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
 
namespace SkillReporter.Forms.Views.Devices
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(Animated = false)]
    public partial class TrainingDevicesPage : BaseContentPage<TrainingDevicesViewModel>
    {
        /// <summary>
        /// Starts as false. It is two-way, so a bound target can also write the value back.
        /// </summary>
        public static readonly BindableProperty IsCollapsedProperty = BindableProperty.Create(nameof(IsCollapsed), typeof(bool), typeof(TrainingDevicesPage), false, BindingMode.TwoWay);
        public bool IsCollapsed
        {
            get => (bool)GetValue(IsCollapsedProperty);
            set => SetValue(IsCollapsedProperty, value);
        }

        #region Constructor

        public TrainingDevicesPage()
        {
            InitializeComponent();
        }

        #endregion

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            SetSafeArea();
        }

        protected override void OnBindingContextChanged()
        {
            // Detaches from the previous view model before the base swaps the context, then
            // attaches to the new one, so the handler is never registered twice.
            ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            base.OnBindingContextChanged();
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        private void SetSafeArea()
        {
            if (DeviceInfo.Platform != DevicePlatform.iOS)
                return;

            var safeAreaInsets = Page.SafeAreaInsets(On<iOS>());
            var isLandscape = CurrentPageHelper.Orientation == DeviceOrientation.Landscape;
            // In landscape both sides use the left inset: left 44 and right 0 give margins of 44
            // and 44. Top and bottom keep their current values.
            BleStackLayout.Margin = new Thickness(safeAreaInsets.Left, BleStackLayout.Margin.Top, isLandscape ? safeAreaInsets.Left : safeAreaInsets.Right, BleStackLayout.Margin.Bottom);
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched by a literal string, so renaming the view-model property silently stops the
            // relayout.
            if (e.PropertyName == "SelectedConnectionDeviceType")
            {

                UsbStackLayout.ForceLayout();
                BleStackLayout.ForceLayout();
            }
        }

        private void OnHelpContainerTapped(object sender, EventArgs e)
        {
            IsCollapsed = !IsCollapsed;
        }
    }
}
