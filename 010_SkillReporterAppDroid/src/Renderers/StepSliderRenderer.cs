/*
 * Styles a StepSlider on Android with an unsplit track, a rounded dark grey progress drawable, and
 * a thumb that is orange when enabled and grey when disabled. Other Slider elements keep the
 * default look.
 */
using Android.Content;
using AndroidX.AppCompat.Content.Res;
using Android.Widget;
using Plugin.CurrentActivity;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SkillReporter.Forms.Controls;
using static Android.Widget.SeekBar;

[assembly: ExportRenderer(typeof(StepSlider), typeof(SkillReporter.App.Droid.Renderers.StepSliderRenderer))]

namespace SkillReporter.App.Droid.Renderers
{
    public class StepSliderRenderer : SliderRenderer
    {
        public StepSliderRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Any other Slider handled by this renderer returns here without styling.
                if (!(e.NewElement is StepSlider stepSlider))
                {
                    return;
                }

                // With the split track turned off, the track is drawn continuously under the
                // thumb.
                Control.SplitTrack = false;
                Control.ProgressDrawable = AppCompatResources.GetDrawable(Context, Resource.Drawable.common_darkgrey_activeline_rounded);
                SetSliderColors();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The thumb drawable is chosen again each time IsEnabled changes.
            if (e.PropertyName == "IsEnabled")
            {
                SetSliderColors();
            }

            base.OnElementPropertyChanged(sender, e);
        }

        private void SetSliderColors()
        {
            // Guards against property changes from Slider elements that are not a StepSlider.
            if (!(Element is StepSlider))
            {
                return;
            }

            if (Element.IsEnabled)
            {
                Control.SetThumb(AppCompatResources.GetDrawable(Context, Resource.Drawable.slider_thumb_orange));
            }
            else
            {
                Control.SetThumb(AppCompatResources.GetDrawable(Context, Resource.Drawable.slider_thumb_grey));
            }
        }
    }
}
