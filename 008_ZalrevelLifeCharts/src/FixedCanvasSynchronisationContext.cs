using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Life.Charts.Abstractions;

namespace Zalrevel.Life.Charts
{
	/// <summary>
	/// A time window set by the app and moved by pan and pinch gestures. Every change refreshes
	/// the registered views; a canceled gesture puts back the window it started from.
	/// </summary>
	public class FixedCanvasSynchronisationContext : Zalrevel.Helpers.BindableObject, ICanvasSynchronisationContext
	{
		private readonly List<ICanvas> _views = new List<ICanvas>();
		private DateTime _gestureFrom;
		private DateTime _gestureTo;

		public DateTime From
		{
			get => GetValue<DateTime>();
			private set => SetValue(value);
		}

		public DateTime To
		{
			get => GetValue<DateTime>();
			private set => SetValue(value);
		}

		public DateTime CenterTime => From + (To - From) / 2;

		protected bool HasViews
		{
			get { lock (_views) return _views.Any(); }
		}

		public void Set(DateTime from, DateTime to)
		{
			From = from;
			To = to;

			ICanvas[] views;
			lock (_views)
				views = _views.ToArray();
			foreach (var view in views)
				view.Refresh();
		}

		/// <summary>
		/// Sets a window of the given length around centerTime.
		/// </summary>
		public void Set(DateTime centerTime, TimeSpan span)
		{
			Set(centerTime - span / 2, centerTime + span / 2);
		}

		public virtual void AddSynchronizedView(ICanvas view)
		{
			lock (_views)
				_views.Add(view);
		}

		public void RemoveSynchronizedView(ICanvas view)
		{
			lock (_views)
				_views.Remove(view);
		}

		public void PanStarted()
		{
			_gestureFrom = From;
			_gestureTo = To;
		}

		/// <summary>
		/// Dragging to the right by a whole view width shows the window that ended where this one
		/// started.
		/// </summary>
		public void PanRunning(double relativeDistance)
		{
			var shift = (_gestureTo - _gestureFrom) * relativeDistance;
			Set(_gestureFrom - shift, _gestureTo - shift);
		}

		public void PanCompleted()
		{
		}

		public void PanCanceled()
		{
			Set(_gestureFrom, _gestureTo);
		}

		public void PinchStarted()
		{
			PanStarted();
		}

		/// <summary>
		/// Scales the current window about its centre.
		/// </summary>
		public void PinchRunning(double scaleFactor)
		{
			Set(CenterTime, (To - From) * scaleFactor);
		}

		public void PinchCompleted()
		{
		}

		public void PinchCanceled()
		{
			PanCanceled();
		}
	}
}
