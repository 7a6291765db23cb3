/*
 * Holds the texts and kind of an alert dialog. The setters are private, so the values are set only
 * in the constructor.
 */
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class DialogParameter : IParameter
    {
        public string Title { get; private set; }

        public string Message { get; private set; }

        public string AcceptText { get; private set; }

        public string Canceltext { get; private set; }

        public string[] BoldText { get; private set; }

        public AlertType AlertType { get; private set; }

        /// <summary>
        /// Nullable, so a dialog can be built without an object view type.
        /// </summary>
        public AlertObjectViewType? AlertObjectViewType { get; private set; }

        /// <summary>
        /// boldText is a params array, so callers can list any number of strings after the view
        /// type. Listing none stores an empty array rather than null.
        /// </summary>
        public DialogParameter(
            string title,
            string message,
            string acceptText,
            string canceltext,
            AlertType alertType,
            AlertObjectViewType? alertObjectViewType,
            params string[] boldText)
        {
            Title = title;
            Message = message;
            AcceptText = acceptText;
            Canceltext = canceltext;
            AlertType = alertType;
            AlertObjectViewType = alertObjectViewType;
            BoldText = boldText;
        }
    }
}
