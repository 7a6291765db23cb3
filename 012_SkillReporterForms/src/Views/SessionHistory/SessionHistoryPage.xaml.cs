/*
 * Shows session history as a detail page: after the XAML loads, each item in ItemsContainer
 * becomes a SessionCell built in code. Its command and row color come from the page's view model
 * and a converter.
 */
using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.SessionHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkillReporter.Forms.Views.Base;
using SkillReporter.Forms.Views.Results.Cell;

namespace SkillReporter.Forms.Views.SessionHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile), MvxMasterDetailPagePresentation(MasterDetailPosition.Detail, NoHistory = true)]
    public partial class SessionHistoryPage : BaseContentPage<SessionHistoryViewModel>
    {
        public SessionHistoryPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates ItemsContainer.
            BindableLayout.SetItemTemplate(ItemsContainer, CreateSessionItemTemplate());
        }

        private DataTemplate CreateSessionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new SessionCell();

                // The cell's BindingContext is its item, so the page view model is reached through
                // ItemsContainer's BindingContext.
                cell.SetBinding(SessionCell.CommandProperty,
                    new Binding("BindingContext.ShowResultDetailsCommand", source: ItemsContainer));

                // Page resources win, with application resources as the fallback.
                var converter = Resources.TryGetValue("AlternateColorConverter", out var value)
                    ? value
                    : Application.Current.Resources["AlternateColorConverter"];

                // The path "." passes the whole item, and the container goes in as the converter
                // parameter.
                cell.SetBinding(SessionCell.RowBackgroundColorProperty,
                    new Binding(".", converter: (IValueConverter)converter, converterParameter: ItemsContainer));

                return cell;
            });
        }
    }
}
