/*
 * Bindable single instant on an axis. AxisData keeps points whose Position is in view and orders
 * them by Position to find the first and last data times.
 */
using System;
using static Zalrevel.Helpers.BindableObjectExtensions;
using Zalrevel.Life.Charts.Abstractions;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
	public class AxisPoint : BindableObject, IAxisPoint
	{
		public static readonly BindableProperty PositionProperty = BindableProperty.Create("Position", typeof(DateTime), typeof(AxisPoint), null);

		public DateTime Position
		{
			get => this.GetValue<DateTime>(PositionProperty);
			set { SetValue(PositionProperty, value); }
		}

		public AxisPoint(DateTime position)
		{
			Position = position;
		}
	}
}
