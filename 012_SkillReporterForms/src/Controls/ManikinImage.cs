using Xamarin.Forms;

namespace SkillReporter.Forms.Controls
{
    /// <summary>
    /// The picture of the learner's connected manikin: shows DefaultSource while no other source
    /// is set; BindedModel is the manikin it stands for.
    /// </summary>
    public class ManikinImage : Image
    {
        public static readonly BindableProperty DefaultSourceProperty = BindableProperty.Create(nameof(DefaultSource), typeof(ImageSource), typeof(ManikinImage), null, propertyChanged: OnDefaultSourceChanged);

        public static readonly BindableProperty BindedModelProperty = BindableProperty.Create(nameof(BindedModel), typeof(object), typeof(ManikinImage));

        public ImageSource DefaultSource
        {
            get => (ImageSource)GetValue(DefaultSourceProperty);
            set => SetValue(DefaultSourceProperty, value);
        }

        public object BindedModel
        {
            get => GetValue(BindedModelProperty);
            set => SetValue(BindedModelProperty, value);
        }

        private static void OnDefaultSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var image = (ManikinImage)bindable;
            if (image.Source == null || image.Source == oldValue)
            {
                image.Source = (ImageSource)newValue;
            }
        }
    }
}
