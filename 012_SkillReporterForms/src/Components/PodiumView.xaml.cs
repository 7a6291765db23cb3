/*
 * A Grid whose XAML is compiled at build time and which exposes a race player, a place number and
 * a command as bindable properties for a page to bind.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkillReporter.Core.Models.Race;

namespace SkillReporter.Forms.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PodiumView : Grid
    {
        /// <summary>
        /// Registered on the type so bindings and styles can target Player; it stays null until
        /// something sets it.
        /// </summary>
        public static readonly BindableProperty PlayerProperty =
           BindableProperty.Create(nameof(Player), typeof(RacePlayer), typeof(PodiumView), null);

        public static readonly BindableProperty PlaceProperty =
           BindableProperty.Create(nameof(Place), typeof(int), typeof(PodiumView), 0);

        public static readonly BindableProperty CommandProperty =
           BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(PodiumView), null);

        public RacePlayer Player
        {
            get { return (RacePlayer)GetValue(PlayerProperty); }
            set { SetValue(PlayerProperty, value); }
        }

        public int Place
        {
            // Place is registered with an int default of 0, so an unset view reads 0.
            get { return (int)GetValue(PlaceProperty); }
            set { SetValue(PlaceProperty, value); }
        }

        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public PodiumView()
        {
            // Loads the compiled XAML layout into this grid.
            InitializeComponent();
        }
    }
}
