/*
 * List item for a selection dialog, with a label and an availability flag that raise change
 * notifications only on real changes.
 */
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using System;

namespace SkillReporter.Core.Presentation.Dialogs.Items
{
    public class SelectingItemViewModel : BaseItemViewModel
	{
		private string text;
		private bool isAvailable;

		public string Text
		{
			get => text;
			set
			{
				// string.Equals is ordinal and treats two nulls as equal, so setting the same text
				// again raises no notification.
				if (string.Equals(text, value))
					return;

				SetProperty(ref text, value);
			}
		}

        public bool IsAvailable
        {
            get => isAvailable;
            set
            {
                if (isAvailable == value)
                    return;

                SetProperty(ref isAvailable, value);
            }
        }

        /// <summary>
        /// The values go through the setters, so a notification is raised only when the value
        /// differs from the field's default: true does for IsAvailable, false does not.
        /// </summary>
        public SelectingItemViewModel(string text, bool isAvailable = true) 
        {
            Text = text;
            IsAvailable = isAvailable;
        }
	}
}
