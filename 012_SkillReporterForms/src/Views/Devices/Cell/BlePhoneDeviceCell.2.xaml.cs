using MvvmCross.Forms.Views;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Devices.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/Devices/Cell/BlePhoneDeviceCell.xaml")]
    public partial class BlePhoneDeviceCell : MvxContentView
    {
    }
}
