/*
 * Code-behind for a XAML resource dictionary compiled at build time, whose constructor loads its
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.RangeSlider.Forms;

namespace SkillReporter.Forms.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RangeSliderStyle : ResourceDictionary
    {
        public RangeSliderStyle()
        {
            InitializeComponent();
        }
    }
}
