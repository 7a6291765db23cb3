using System;
using Zalrevel.Life.Charts.Abstractions;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
	/// <summary>
	/// A window of fixed length that follows the clock: every RefreshRate it moves to end at now,
	/// from the first view registered until no view is left.
	/// </summary>
	public class LiveCanvasSynchronisationContext : FixedCanvasSynchronisationContext
	{
		private readonly TimeSpan _span;
		private bool _isRunning;

		public LiveCanvasSynchronisationContext(TimeSpan span, TimeSpan refreshRate)
		{
			_span = span;
			RefreshRate = refreshRate;
			Set(DateTime.Now - span, DateTime.Now);
		}

		public TimeSpan RefreshRate { get; }

		public override void AddSynchronizedView(ICanvas view)
		{
			base.AddSynchronizedView(view);
			if (_isRunning)
				return;

			_isRunning = true;
			Device.StartTimer(RefreshRate, () =>
			{
				Set(DateTime.Now - _span, DateTime.Now);
				return _isRunning = HasViews;
			});
		}
	}
}
