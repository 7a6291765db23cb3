/*
 * Axis area for a pause that tracks its span, total duration and good flag, plus, for shock
 * pauses, the split before and after a shock time. Each property setter raises a change
 * notification only when its value differs. The constructor and each Update overload set the span,
 * recompute DurationInSec and, when IsShockPause is true, recompute the rounded pre- and
 * post-shock parts. CalculateShockPauses recomputes only that split, on demand.
 */
using System;
using Zalrevel.Life.Charts;
using Xamarin.Forms;

namespace SkillReporter.Core.Models.Charts
{
    public class PauseAreaModel : AxisArea
    {
		#region Properties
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

		private bool _isShockPause;
		public bool IsShockPause
		{
			get => _isShockPause;
			set
			{
				if (_isShockPause == value) return;
				_isShockPause = value;
				OnPropertyChanged();
			}
		}

		private DateTime _shockTime;
		public DateTime ShockTime
		{
			get => _shockTime;
			set
			{
				if (Equals(_shockTime, value)) return;
				_shockTime = value;
				OnPropertyChanged();
			}
		}

		private double _preshockDurationInSec;
		public double PreshockDurationInSec
		{
			get => _preshockDurationInSec;
			set
			{
				if (_preshockDurationInSec == value) return;
				_preshockDurationInSec = value;
				OnPropertyChanged();
			}
		}

		private double _postshockDurationInSec;
		public double PostshockDurationInSec
		{
			get => _postshockDurationInSec;
			set
			{
				if (_postshockDurationInSec == value) return;
				_postshockDurationInSec = value;
				OnPropertyChanged();
			}
		}

		private double _durationInSec;
		public double DurationInSec
		{
			get => _durationInSec;
			set
			{
				if (_durationInSec == value) return;
				_durationInSec = value;
				OnPropertyChanged();
			}
		}
		#endregion

		/// <summary>
		/// The shockTime default is DateTime.MinValue, and it is stored only when isShockPause is
		/// true.
		/// </summary>
		public PauseAreaModel(DateTime from, DateTime to, bool isGood, bool isShockPause = false, DateTime shockTime = new DateTime()) : base(from, to)
        {
            IsGood = isGood;
            IsShockPause = isShockPause;
            From = from;
            To = to;
            // The total is not rounded, unlike the shock split: 2.345 s stays 2.345.
            DurationInSec = (To - From).TotalSeconds;
            if (IsShockPause)
            {
                ShockTime = shockTime;
                // Example: From at 0 s, the shock at 4.26 s and To at 10 s give 4.3 before and 5.7
                // after (5.74 rounded).
                PreshockDurationInSec = Math.Round((ShockTime - From).TotalSeconds, 1);
                PostshockDurationInSec = Math.Round((To - ShockTime).TotalSeconds, 1);
            }
        }

        /// <summary>
        /// Moves only the end; From and ShockTime stay, so the split is recomputed around the same
        /// shock.
        /// </summary>
        public void Update(DateTime to, bool isGood)
        {
            To = to;
            IsGood = isGood;
            DurationInSec = (To - From).TotalSeconds;
            if (IsShockPause)
            {
                PreshockDurationInSec = Math.Round((ShockTime - From).TotalSeconds, 1);
                PostshockDurationInSec = Math.Round((To - ShockTime).TotalSeconds, 1);
            }
        }

        /// <summary>
        /// Derives the end as From plus the given seconds and stores that length unrounded, e.g.
        /// From 12:00:00 with 3.5 gives To 12:00:03.5.
        /// </summary>
        public void Update(double duration, bool isGood)
        {
            To = From + TimeSpan.FromSeconds(duration);
            IsGood = isGood;
            DurationInSec = duration;
            if (IsShockPause)
            {
                PreshockDurationInSec = Math.Round((ShockTime - From).TotalSeconds, 1);
                PostshockDurationInSec = Math.Round((To - ShockTime).TotalSeconds, 1);
            }
        }

        /// <summary>
        /// Moves both ends while keeping ShockTime, so a shock outside the new span yields a
        /// negative part.
        /// </summary>
        public void Update(DateTime @from, DateTime to, bool isGood)
        {
            From = @from;
            To = to;
            IsGood = isGood;
            DurationInSec = (To - From).TotalSeconds;
            if (IsShockPause)
            {
                PreshockDurationInSec = Math.Round((ShockTime - From).TotalSeconds, 1);
                PostshockDurationInSec = Math.Round((To - ShockTime).TotalSeconds, 1);
            }
        }

        /// <summary>
        /// Unlike the constructor and Update, this runs whether or not IsShockPause is true and
        /// leaves DurationInSec untouched; it refreshes the split after ShockTime is assigned
        /// directly.
        /// </summary>
        public void CalculateShockPauses()
        {
            PreshockDurationInSec = Math.Round((ShockTime - From).TotalSeconds, 1);
            PostshockDurationInSec = Math.Round((To - ShockTime).TotalSeconds, 1);
        }
    }
}
