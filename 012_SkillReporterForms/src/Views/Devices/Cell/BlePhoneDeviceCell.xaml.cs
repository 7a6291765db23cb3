/*
 * Cell view for a BLE phone device whose tap runs the connect command of its bound device item.
 */
using System;

using MvvmCross.Forms.Views;

using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;

using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Devices.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlePhoneDeviceCell : MvxContentView
    {
        public BlePhoneDeviceCell() => InitializeComponent();

        /// <summary>
        /// The DataContext is cast to BaseDeviceItemViewModel, and the connect task is passed to
        /// Forget rather than awaited.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs e) => (DataContext as BaseDeviceItemViewModel).ConnectCommand.ExecuteAsync().Forget();
    }
}
