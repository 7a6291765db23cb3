/*
 * Renders the rows of a spinner-style list from an item list, inflating item_spinner for each row
 * and highlighting the row whose index was passed to SetSelection. Items that are SpinnerModel
 * also get optional left and right SVG icons and a notification marker. Their title takes a colour
 * from SpinnerColorConverter, or light gray when disabled, plus the font given to
 * SetCustomFontType and a left padding that depends on the left icon. Callers set the selection
 * and font on the adapter, and the values take effect the next time rows are requested through
 * GetView.
 */
using System.Collections;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Xamarin.Forms.Platform.Android;
using SkillReporter.Core.Models;
using SkillReporter.App.Droid;
using SkillReporter.Forms.Converters;
using SkillReporter.App.Droid.Infrastructure.Extensions;

namespace SkillReporter.App.Droid.Controls
{
    public class SelectedAdapter : ArrayAdapter
    {
        /// <summary>
        /// Holds the list given to the IList constructors; row building reads items from it by
        /// position rather than through ArrayAdapter's own storage.
        /// </summary>
        private IList itemSource;
        private string customFontType;
        private double customFontSize;
        /// <summary>
        /// -1 means no row is highlighted, since positions start at 0.
        /// </summary>
        private int selectedIndex = -1;

        public SelectedAdapter(Context context, int resource) : base(context, resource) { }

        public SelectedAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId) { }

        /// <summary>
        /// Only the constructors taking an IList fill itemSource. GetItemView indexes that list, so the other
        /// constructors leave it null.
        /// </summary>
        public SelectedAdapter(Context context, int resource, IList objects) : base(context, resource, objects) 
        {
            itemSource = objects;
        }

        public SelectedAdapter(Context context, int resource, Java.Lang.Object[] objects) : base(context, resource, objects) { }

        public SelectedAdapter(Context context, int resource, int textViewResourceId, IList objects) : base(context, resource, textViewResourceId, objects) 
        {
            itemSource = objects;
        }

        public SelectedAdapter(Context context, int resource, int textViewResourceId, Java.Lang.Object[] objects) : base(context, resource, textViewResourceId, objects) { }

        protected SelectedAdapter(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public void SetSelection(int index)
        {
            // Only stores the index; rows already drawn keep their old background until the list
            // asks for views again.
            selectedIndex = index;
        }

        public void SetCustomFontType(string fontType, double fontSize)
        {
            // Until this is called the font name is null and the size is 0, and every SpinnerModel
            // row passes those values to Xamarin.Forms.Font.OfSize.
            this.customFontType = fontType;
            this.customFontSize = fontSize;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return GetItemView(position, convertView, parent);
        }

        /// <summary>
        /// A new view is inflated on every call and convertView is ignored, so no state from an
        /// earlier row carries over into this one.
        /// </summary>
        View GetItemView(int position, View convertView, ViewGroup parent)
        {
            var itemsValue = itemSource[position];

            // we need to get the view of the xml for our custom view
            var layoutInflater = LayoutInflater.From(Context);

            var view = layoutInflater.Inflate(Resource.Layout.item_spinner, parent, false);

            // we can now set the values with the view.FindViewByID method
            var title = view.FindViewById<TextView>(Resource.Id.spinnerTitle);

            title.Text = itemSource[position]?.ToString();

            var selectedBg = view.FindViewById<View>(Resource.Id.selectedBg);

            if (position == selectedIndex)
            {
                // Is Selected
                int pickedColor = ContextCompat.GetColor(Context, Resource.Color.spinnerSelectedItem);
                // Resource colour ints are ARGB; the extension rebuilds the colour from the RGB
                // channels only, so the highlight is always opaque.
                view.SetBackgroundColor(pickedColor.GetColorFromInteger());
                selectedBg.Visibility = ViewStates.Visible;
            }
            else
            {
                view.SetBackgroundColor(Color.White);
                selectedBg.Visibility = ViewStates.Gone;
            }

            // Items of any other type get only the title text and the selection background.
            if (itemsValue is SpinnerModel spinnerModel)
            {
                if (spinnerModel.HasLeftIcon)
                {
                    var leftSvgImage = view.FindViewById<SvgImage>(Resource.Id.spinnerSvgLeft);
                    var iconSource = new SpinnerSvgConverter();
                    leftSvgImage.SvgSource = iconSource.Convert(spinnerModel?.IconType, null, null, null) as SkiaSharp.Extended.Svg.SKSvg;
                    leftSvgImage.Visibility = ViewStates.Visible;
                }

                if (spinnerModel.HasRightIcon)
                {
                    var rightSvgImage = view.FindViewById<SvgImage>(Resource.Id.spinnerSvgRight);
                    var iconSource = new SpinnerSvgConverter();
                    rightSvgImage.SvgSource = iconSource.Convert(spinnerModel?.IconType, null, null, null) as SkiaSharp.Extended.Svg.SKSvg;
                    rightSvgImage.Visibility = ViewStates.Visible;
                }

                if (spinnerModel.IsNotificationAvailable)
                {
                    var notification = view.FindViewById<ImageView>(Resource.Id.spinnerNotification);
                    notification.Visibility = ViewStates.Visible;
                }

                var colorConverter = new SpinnerColorConverter();
                // Disabled items are drawn light gray whatever their icon type, while enabled ones
                // take the colour the converter maps from IconType; the row's Enabled state
                // mirrors the same flag.
                var spinnerColor = spinnerModel.IsEnable ? (Xamarin.Forms.Color)colorConverter.Convert(spinnerModel?.IconType, null, null, null) : Xamarin.Forms.Color.LightGray;
                title.SetTextColor(spinnerColor.ToAndroid());
                view.Enabled = spinnerModel.IsEnable;

                var typeface = Xamarin.Forms.Font.OfSize(customFontType, customFontSize).ToTypeface();
                title.Typeface = typeface;

                // The 16 dp indent is converted to pixels with the display density, for example 32
                // px at density 2.0; with a left icon the padding is 0.
                var leftMargin = spinnerModel.HasLeftIcon ? 0 : 16;
                var paddingLeft = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, leftMargin, Context.Resources.DisplayMetrics);
                title.SetPadding(paddingLeft, title.PaddingTop, title.PaddingRight, title.PaddingBottom);
            }

            return view;
        }
    }

}
