/*
 * Axis area between two times with a good flag whose setter raises a property change only when the
 * value actually differs.
 */
using System;
using Zalrevel.Life.Charts;
using Xamarin.Forms;

namespace SkillReporter.Core.Models.Charts
{
	public class HandPositionAreaModel : AxisArea
    {
		private bool _isGood;
		public bool IsGood
		{
			get => _isGood;
			set
			{
				if (_isGood == value) return;
				_isGood = value;
				OnPropertyChanged();
			}
		}

		public HandPositionAreaModel(DateTime from, DateTime to, bool isGood) : base(from, to)
        {
            IsGood = isGood;
        }
    }
}
