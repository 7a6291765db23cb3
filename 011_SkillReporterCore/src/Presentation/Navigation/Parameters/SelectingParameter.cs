/*
 * Describes a pick list by a title, its items and the unavailable items. Nothing checks that the
 * unavailable items appear in Items, and all three are fixed at construction.
 */
using System.Collections.Generic;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class SelectingParameter : IParameter
    {
        public string Title { get; }

        public IEnumerable<string> Items { get; }

        public IEnumerable<string> UnavailableItems { get; }

        public SelectingParameter(string title, IEnumerable<string> items, IEnumerable<string> unavailableItems)
        {
            Items = items;
            Title = title;
            UnavailableItems = unavailableItems;
        }
    }
}
