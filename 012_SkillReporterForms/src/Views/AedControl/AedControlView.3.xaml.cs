using MvvmCross.Forms.Presenters.Attributes;

using SkillReporter.Core.Presentation.Enums;
using SkillReporter.Core.Presentation.ViewModels.AedControl;
using SkillReporter.Forms.ThemeConfigurationApp;
using SkillReporter.Forms.Views.AedControl.Items;
using SkillReporter.Forms.Views.Base;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SkillReporter.Forms.Views.AedControl
{
    [MvxModalPresentation(Animated = false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AedControlView : MvxNestableContentView<AedControlViewModel>
    {
        private static Thickness CellMargin = new Thickness(8);

        public AedControlView()
        {
            InitializeComponent();

            // The template is a factory, so every device in the list gets a new cell.
            BindableLayout.SetItemTemplate(this.DevicesCollectionLayout, new DataTemplate(() =>
            {
                var cell = new AedControlItemCell();

                // Each cell gets its own name scope, so names inside one card's template resolve
                // within that card and do not clash with the same names in the other cards or in
                // the page.
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, new Xamarin.Forms.Internals.NameScope());

                return cell;
            }));
		}
    }
}
