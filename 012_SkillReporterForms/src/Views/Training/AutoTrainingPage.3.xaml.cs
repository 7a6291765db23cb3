using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.Training;
using SkillReporter.Forms.Components;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(Animated = false)]
    public partial class AutoTrainingPage : MvxNestableContentPage<AutoTrainingViewModel>
    {
        /// <summary>
        /// Builds one tab per manikin item. Each binding without a source resolves against the
        /// tab's binding context, the manikin item, so the template depends on that item exposing
        /// these property names.
        /// </summary>
        private object LoadDataTemplate()
        {
            var manikinTabView = new ManikinTabView();
            manikinTabView.SetBinding(ManikinTabView.IsSelectedProperty, new Binding("IsSelected"));
            manikinTabView.SetBinding(ManikinTabView.TitleProperty, new Binding("DeviceName"));
            manikinTabView.SetBinding(ManikinTabView.IsLowBatteryProperty, new Binding("IsLowBattery"));
            manikinTabView.SetBinding(ManikinTabView.IsSingleItemProperty, new Binding("IsManikinSingle"));
            manikinTabView.SetBinding(ManikinTabView.TabClickCommandProperty, new Binding("RenameMinikinCommand"));

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The select command lives on the page's view model, not the item, so the binding
            // points at the page. The item itself is passed as the parameter, separate from the
            // tab's rename command.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.SelectRealTimeResultItemCommand", source: this));
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            manikinTabView.GestureRecognizers.Add(tapGestureRecognizer);

            return manikinTabView;
        }
    }
}
