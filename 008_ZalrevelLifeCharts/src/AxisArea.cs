/*
 * Bindable time span with a From and a To instant, used as an axis area. AxisData filters areas by
 * whether the span is in view and scans them for the earliest From and latest To.
 */
using System;
using static Zalrevel.Helpers.BindableObjectExtensions;
using Zalrevel.Life.Charts.Abstractions;
using Xamarin.Forms;

namespace Zalrevel.Life.Charts
{
	public class AxisArea : BindableObject, IAxisArea
	{
		public static readonly BindableProperty FromProperty = BindableProperty.Create("From", typeof(DateTime), typeof(AxisArea), null);
		public static readonly BindableProperty ToProperty = BindableProperty.Create("To", typeof(DateTime), typeof(AxisArea), null);

		public DateTime From
		{
			get => this.GetValue<DateTime>(FromProperty);
			set { SetValue(FromProperty, value); }
		}

		public DateTime To
		{
			get => this.GetValue<DateTime>(ToProperty);
			set { SetValue(ToProperty, value); }
		}

		public AxisArea(DateTime from, DateTime to)
		{
			From = from;
			To = to;
		}
	}
}
