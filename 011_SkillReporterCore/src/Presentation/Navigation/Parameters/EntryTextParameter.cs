/*
 * Bundles five values for a text-entry prompt, all read-only after construction. Unlike
 * DialogParameter, the object view type here is required, not nullable.
 */
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class EntryTextParameter : IParameter
    {
        public string Title { get; }

        public string Message { get; }

        public string Value { get; }

        public string Placeholder { get; }

        public AlertObjectViewType AlertObjectViewType { get; }

        public EntryTextParameter(string title, string message, string value, string placeholder, AlertObjectViewType alertObjectViewType)
        {
            Title = title;
            Message = message;
            Value = value;
            Placeholder = placeholder;
            AlertObjectViewType = alertObjectViewType;
        }
    }
}
