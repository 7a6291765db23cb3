/*
 * Shows a DropDownView on Android as an empty native View that opens a ListPopupWindow anchored to
 * it when tapped. InitializeListPopup builds an adapter over ItemsSource, marks the selected row,
 * applies the element's font and sizes the popup to its widest row. It runs when the element is
 * set and whenever ItemsSource changes. A tap opens the popup, and clicking an enabled row writes
 * that item back to SelectedItem and closes it. Handlers are wired in OnAttachedToWindow and
 * unwired in OnDetachedFromWindow, so popupWindow must already exist when the view is attached.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using SkillReporter.App.Droid.Controls;
using SkillReporter.Forms.Controls;
using System;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DropDownView), typeof(SkillReporter.App.Droid.Renderers.DropDownViewRendere))]

namespace SkillReporter.App.Droid.Renderers
{
    public class DropDownViewRendere : ViewRenderer<DropDownView, View>
    {
        /// <summary>
        /// Set when a tap opens the popup; item clicks are acted on only while it is true.
        /// </summary>
        private bool isSpinnerOpened;
        private ListPopupWindow popupWindow;
        private SelectedAdapter selectedAdapter;

        public DropDownViewRendere(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DropDownView> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                // The native control is only an anchor and tap target; the items are drawn by the
                // popup.
                SetNativeControl(new View(this.Context));
            }

            if (e.OldElement != null)
            {
                // Unhooks the old element so that taps on it no longer open this renderer's popup.
                e.OldElement.ViewTapped -= OnElementViewTapped;
            }

            if (Element != null)
            {
                InitializeListPopup();
            }
        }

        protected override void OnAttachedToWindow()
        {
            popupWindow.ItemClick += OnPopupWindowItemClick;
            Element.ViewTapped += OnElementViewTapped;

            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            popupWindow.ItemClick -= OnPopupWindowItemClick;
            Element.ViewTapped -= OnElementViewTapped;

            base.OnDetachedFromWindow();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var dropDownView = this.Element;

            if (e.PropertyName == nameof(DropDownView.ItemsSource))
            {
                InitializeListPopup();
            }
            if (e.PropertyName == nameof(DropDownView.SelectedItem))
            {
                var position = dropDownView?.ItemsSource?.IndexOf(dropDownView?.SelectedItem);
                // If ItemsSource is null the position is null, and GetValueOrDefault selects row
                // 0.
                this.selectedAdapter?.SetSelection(position.GetValueOrDefault());
            }

            base.OnElementPropertyChanged(sender, e);
        }

        private void InitializeListPopup()
        {
            // The popup is created once and reused; only the adapter is rebuilt on each call.
            if (popupWindow == null)
            {
                popupWindow = new ListPopupWindow(Context);
            }

            selectedAdapter = new SelectedAdapter(Context, Android.Resource.Layout.SimpleListItem1, Element?.ItemsSource);
            var position = Element?.ItemsSource?.IndexOf(Element?.SelectedItem);
            // This is null only when Element or ItemsSource is null; then the popup keeps its
            // previous adapter, anchor and width.
            if (!position.HasValue)
            {
                return;
            }

            selectedAdapter.SetSelection(position.Value);
            selectedAdapter.SetCustomFontType(Element?.TextFont, (Element?.FontSize).Value);

            popupWindow.AnchorView = Control;
            popupWindow.SetAdapter(selectedAdapter);
            popupWindow.SetContentWidth(MeasureContentWidth(selectedAdapter));
        }

        private void OnElementViewTapped(object sender, EventArgs e)
        {
            this.isSpinnerOpened = true;
            popupWindow.Show();
        }

        private void OnPopupWindowItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Element == null)
            {
                return;
            }

            if (this.isSpinnerOpened)
            {
                var position = e.Position;

                // Clicks on disabled items are ignored and leave the popup open.
                if (!Element.ItemsSource[position].IsEnable)
                {
                    return;
                }

                Element.SelectedItem = Element.ItemsSource[position];
                this.isSpinnerOpened = false;
                popupWindow.Dismiss();
            }
        }

        /// <summary>
        /// Returns the natural width in pixels of the widest row, measured with unspecified specs.
        /// Rows of 120, 300 and 180 px give 300, and an empty adapter gives 0.
        /// </summary>
        private int MeasureContentWidth(SelectedAdapter listAdapter)
        {
            ViewGroup mMeasureParent = null;

            var maxWidth = 0;
            View itemView = null;
            int itemType = 0;

            var adapter = listAdapter;
            var widthMeasureSpec = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            var heightMeasureSpec = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

            var count = adapter.Count;
            for (var i = 0; i < count; i++)
            {
                var positionType = adapter.GetItemViewType(i);
                if (positionType != itemType)
                {
                    itemType = positionType;
                    // A view of another type can't be reused as convertView, so the adapter is
                    // asked for a new one.
                    itemView = null;
                }

                if (mMeasureParent == null)
                {
                    mMeasureParent = new FrameLayout(Context);
                }

                itemView = adapter.GetView(i, itemView, mMeasureParent);
                itemView.Measure(widthMeasureSpec, heightMeasureSpec);

                int itemWidth = itemView.MeasuredWidth;

                if (itemWidth > maxWidth)
                {
                    maxWidth = itemWidth;
                }
            }

            return maxWidth;
        }
    }
}
