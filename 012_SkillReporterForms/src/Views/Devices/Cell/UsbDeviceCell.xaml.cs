using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Devices.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsbDeviceCell : Controls.HoverFrame
    {
        public UsbDeviceCell()
        {
            // Loads the cell's XAML layout and creates its named elements; must run before any of
            // them are used.
            InitializeComponent();
        }
    }
}
