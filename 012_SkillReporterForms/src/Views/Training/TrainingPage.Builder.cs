using Xamarin.Forms;
using SkillReporter.Forms.Components;

namespace SkillReporter.Forms.Views.Training
{

    public partial class TrainingPage
    {
        /// <summary>
        /// buildManikinMultiviewTab
        /// </summary>
        private DataTemplate BuildManikinMultiviewTab()
        {
            // The factory runs once per item, so each tab gets its own view and tap recognizer.
            return new DataTemplate(() =>
            {
                var contenView = new ManikinTabView();
                // Grow 1 makes tabs share the row's width equally.
                FlexLayout.SetGrow(contenView, 1);

                // state
                contenView.SetBinding(ManikinTabView.IsSelectedProperty, new Binding("IsSelected"));

                // title
                contenView.SetBinding(ManikinTabView.TitleProperty, new Binding("DeviceName"));

                contenView.SetBinding(ManikinTabView.IsLowBatteryProperty, new Binding("IsLowBattery"));

                contenView.SetBinding(ManikinTabView.IsSingleItemProperty, new Binding("IsManikinSingle"));

                // The tab's own click command renames the device, separate from the tap that
                // selects it.
                contenView.SetBinding(ManikinTabView.TabClickCommandProperty, new Binding("RenameMinikinCommand"));

                TapGestureRecognizer recognizer = new TapGestureRecognizer();
                // The command binds against the page (source: this), not the tab's item, because
                // the binding context of each tab is the per-device item; the item itself is
                // passed as the parameter via the "." binding.
                recognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.SelectRealTimeResultItemCommand", source: this));
                recognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                contenView.GestureRecognizers.Add(recognizer);

                return contenView;
            });
        }
    }
}
