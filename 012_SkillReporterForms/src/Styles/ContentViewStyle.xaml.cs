/*
 * Code-behind for another resource dictionary defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentViewStyle : ResourceDictionary
	{
        public ContentViewStyle()
        {
            // Its XAML-defined entries are added to the dictionary only by this call.
            InitializeComponent();
        }
    }
}
