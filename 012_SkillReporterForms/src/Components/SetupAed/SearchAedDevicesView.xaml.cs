using System.Runtime.CompilerServices;
using SkillReporter.Forms.Views.AedControl.Cell;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.SetupAed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchAedDevicesView : ContentView
    {
        /// <summary>
        /// Everything shown on screen is declared in the compiled XAML; code-behind adds nothing.
        /// </summary>
        public SearchAedDevicesView()
        {
            // Loads the markup layout; named elements stay null until this runs.
            // Must run first, because it builds the XAML tree and its bindings.
            InitializeComponent();
        }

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
