using System.CodeDom.Compiler;
using SkillReporter.Forms.Controls;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Devices.Cell
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class BleDeviceCell : HoverFrame
  {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")] private SkillReporter.Forms.Controls.DisableColorLabel TitleLabel;

    public BleDeviceCell()
    {
      // Loads the paired XAML layout; without it the cell shows nothing.
      this.InitializeComponent();
    }

        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::SkillReporter.Forms.Views.Devices.Cell.BleDeviceCell));
            TitleLabel = this.FindByName<global::SkillReporter.Forms.Controls.DisableColorLabel>("TitleLabel");
        }
  }
}
