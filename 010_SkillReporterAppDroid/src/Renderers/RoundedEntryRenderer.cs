/*
 * Draws a RoundedEntry as an Android edit text with a rounded, bordered background, its own
 * padding, an optional placeholder font and select-all-on-focus. Background and padding are first
 * applied when the native control is created, and are applied again when the matching properties
 * change. The placeholder font is applied once the element is set and again when
 * PlaceholderFontFamily changes. Each update helper does nothing while the control or the element
 * is missing.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using SkillReporter.Forms.Controls;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(RoundedEntry), typeof(SkillReporter.App.Droid.Renderers.RoundedEntryRenderer))]
namespace SkillReporter.App.Droid.Renderers
{
    public class RoundedEntryRenderer : EntryRenderer
    {
        public RoundedEntryRenderer(Context context) : base(context)
        {
        }

        public RoundedEntry CustomElement
        {
            get
            {
                return Element as RoundedEntry;
            }
        }

        protected override FormsEditText CreateNativeControl()
        {
            // The new control is passed to the helpers directly instead of being read from
            // Control.
            var nativeControl = base.CreateNativeControl();
            UpdateBorderColorBorderWidthAndBackgroundColor(nativeControl);
            UpdatePadding(nativeControl);

            return nativeControl;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            UpdatePlaceholderFont();

            // IsAllSelected only turns select-all-on-focus on here; a false value leaves the
            // control's default behaviour.
            if (CustomElement != null && CustomElement.IsAllSelected)
            {
                (Control as TextView)?.SetSelectAllOnFocus(true);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Border colour, border width and background share one drawable, so a change to any of
            // them rebuilds the whole background.
            if (e.PropertyName == RoundedEntry.BorderColorProperty.PropertyName
                || e.PropertyName == RoundedEntry.BorderWidthProperty.PropertyName
                || e.PropertyName == BackgroundColorProperty.PropertyName)
            {
                UpdateBorderColorBorderWidthAndBackgroundColor(Control);
            }
            else if (e.PropertyName == RoundedEntry.PaddingProperty.PropertyName)
            {
                UpdatePadding(Control);
            }
            else if (e.PropertyName == RoundedEntry.PlaceholderFontFamilyProperty.PropertyName)
            {
                UpdatePlaceholderFont();
            }
            else if (e.PropertyName == RoundedEntry.IsAllSelectedProperty.PropertyName)
            {
                (Control as TextView)?.SetSelectAllOnFocus(true);
            }

            base.OnElementPropertyChanged(sender, e);
        }

        private void UpdateBorderColorBorderWidthAndBackgroundColor(FormsEditText control)
        {
            if (control == null || CustomElement == null)
            {
                return;
            }

            GradientDrawable gd = new GradientDrawable();
            gd.SetShape(ShapeType.Rectangle);
            gd.SetColor(CustomElement.BackgroundColor.ToAndroid());
            // Width and radius are in device-independent units and are scaled by screen density.
            // With a density of 2.75, a BorderWidth of 1 becomes a 2 px stroke after truncation,
            // and a BorderRadius of 8 becomes a 22 px corner radius.
            gd.SetStroke((int)(CustomElement.BorderWidth * DeviceDisplay.MainDisplayInfo.Density), CustomElement.BorderColor.ToAndroid());
            gd.SetCornerRadius((float)(CustomElement.BorderRadius * DeviceDisplay.MainDisplayInfo.Density));

            control.SetBackground(gd);
        }

        private void UpdatePadding(FormsEditText control)
        {
            if (control == null || CustomElement == null)
            {
                return;
            }

            // Each side is converted to pixels and truncated; SetPadding below takes left, top,
            // right and bottom in that order.
            var top = (int)CustomElement.Padding.Top.ToPixels(Context);
            var bottom = (int)CustomElement.Padding.Bottom.ToPixels(Context);
            var left = (int)CustomElement.Padding.Left.ToPixels(Context);
            var right = (int)CustomElement.Padding.Right.ToPixels(Context);

            control.SetPadding(left, top, right, bottom);
        }

        private void UpdatePlaceholderFont()
        {
            // Without placeholder text there is no hint to style, so the call has no effect.
            if (Control == null || CustomElement == null || CustomElement.Placeholder == null)
            {
                return;
            }

            if (CustomElement.PlaceholderFontFamily == null)
            {
                // Clears any styled hint set earlier with a custom font before the plain hint is
                // set.
                Control.HintFormatted = null;
                Control.Hint = CustomElement.Placeholder;
                Control.SetHintTextColor(CustomElement.PlaceholderColor.ToAndroid());
            }
            else
            {
                // The size is truncated and applied as dp, so a FontSize of 14.5 gives a 14 dp
                // hint.
                var fontSize = (int)CustomElement.FontSize;

                SpannableString spannableHintString = new SpannableString(CustomElement.Placeholder);
                spannableHintString.SetSpan(new AbsoluteSizeSpan(fontSize, true), 0, spannableHintString.Length(), SpanTypes.ExclusiveExclusive); //SetHintTextSize doesn't work for custom font, must apply Typeface to SpannableString

                // The font family is resolved to an Android Typeface, which a span then applies
                // over the whole hint.
                Typeface hintTypeface = Font.OfSize(CustomElement.PlaceholderFontFamily, Element.FontSize).ToTypeface();
                TypefaceSpan customTypefaceSpan = new TypefaceSpan(hintTypeface);
                spannableHintString.SetSpan(customTypefaceSpan, 0, spannableHintString.Length(), SpanTypes.ExclusiveExclusive);

                Control.HintFormatted = spannableHintString;
                Control.SetHintTextColor(CustomElement.PlaceholderColor.ToAndroid());
            }
        }
    }
}
