namespace SkillReporter.Forms.Views.Race.Cells {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PlaceCell : global::Xamarin.Forms.Grid {
        
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(System.Windows.Input.ICommand), typeof(PlaceCell), null, BindingMode.OneWay, null, null, null, null, null);
        
        public System.Windows.Input.ICommand Command {
            get {
                return ((System.Windows.Input.ICommand)(this.GetValue(PlaceCell.CommandProperty)));
            }
            set {
                this.SetValue(PlaceCell.CommandProperty, value);
            }
        }
        
        public PlaceCell() {
            InitializeComponent();
        }
        
        private void OnTapped(object sender, EventArgs e) {
            var player = ((SkillReporter.Core.Models.Race.RacePlayer)(this.BindingContext));
            this.Command?.Execute(player);
        }
    }
}
