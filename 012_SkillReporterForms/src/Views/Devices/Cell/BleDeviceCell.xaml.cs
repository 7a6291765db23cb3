/*
 * Code-behind for a XAML view derived from HoverFrame, with its markup compiled at build time.
 */
using SkillReporter.Forms.Controls;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Devices.Cell
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class BleDeviceCell : HoverFrame
  {
    public BleDeviceCell()
    {
      // Builds the elements declared in the paired XAML file.
      this.InitializeComponent();
    }
  }
}
