using System.Runtime.CompilerServices;
using SkillReporter.Forms.Views.AedControl.Cell;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.SetupAed
{
    public partial class SearchAedDevicesView : ContentView
    {
        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(SearchAedDevicesView));
        }

        private DataTemplate CreateDeviceItemTemplate()
        {
            // The factory runs once per row, so each device gets its own cell instance.
            return new DataTemplate(() => new AedDeviceItemCell());
        }
    }
}
