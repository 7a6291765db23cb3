using System.CodeDom.Compiler;

using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Devices.Cell
{
    [XamlFilePath(@"Views/Devices/Cell/UsbDeviceCell.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsbDeviceCell : Controls.HoverFrame
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")] private Controls.DisableColorLabel TitleLabel;

        public UsbDeviceCell()
        {
            // Loads the cell's XAML layout and creates its named elements; must run before any of
            // them are used.
            InitializeComponent();
        }
    }
}
