using System.CodeDom.Compiler;

using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Devices.Cell
{
    [XamlFilePath(@"Views/Devices/Cell/UsbDeviceCell.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsbDeviceCell : Controls.HoverFrame
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")] private Controls.DisableColorLabel TitleLabel;

        public UsbDeviceCell() => InitializeComponent();
    }
}
