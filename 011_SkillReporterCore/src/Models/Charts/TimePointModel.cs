/*
 * Axis point at a given time with an optional title and flags for whether it has a title and
 * whether it is first or last with a title; each setter notifies only on a real change.
 */
using System;
using Zalrevel.Life.Charts;
using Xamarin.Forms;

namespace SkillReporter.Core.Models.Charts
{
	public class TimePointModel : AxisPoint
    {
        #region Properties
		private bool _isContainsTitle;
		public bool IsContainsTitle
		{
			get => _isContainsTitle;
			set
			{
				if (_isContainsTitle == value) return;
				_isContainsTitle = value;
				OnPropertyChanged();
			}
		}

		private bool _isFirstWithTitle;
		public bool IsFirstWithTitle
		{
			get => _isFirstWithTitle;
			set
			{
				if (_isFirstWithTitle == value) return;
				_isFirstWithTitle = value;
				OnPropertyChanged();
			}
		}

		private bool _isLastWithTitle;
		public bool IsLastWithTitle
		{
			get => _isLastWithTitle;
			set
			{
				if (_isLastWithTitle == value) return;
				_isLastWithTitle = value;
				OnPropertyChanged();
			}
		}

		private string _title;
		public string Title
		{
			get => _title;
			set
			{
				// Ordinal comparison, so titles that differ only in case still count as a change
				// and raise a notification.
				if (string.Equals(_title, value, StringComparison.Ordinal)) return;
				_title = value;
				OnPropertyChanged();
			}
		}
		#endregion

		public TimePointModel(DateTime time, bool isContainsTitle) : base(time)
        {
            IsContainsTitle = isContainsTitle;
        }

        public TimePointModel(DateTime time) : base(time)
        {
            // The field already starts false, so this assignment raises no notification.
            IsContainsTitle = false;
        }
    }
}
