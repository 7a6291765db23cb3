/*
 * Returns one selected item as a string, fixed at construction.
 */
namespace SkillReporter.Core.Presentation.Navigation.Results
{
    public class SelectingResult : IResult
    {
        public string SelectedItem { get; }

        public SelectingResult(string selectedItem)
        {
            SelectedItem = selectedItem;
        }
    }
}
