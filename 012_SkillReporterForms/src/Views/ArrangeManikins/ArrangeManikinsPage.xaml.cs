using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Core.Presentation.ViewModels.ArrangeManikins;
using SkillReporter.Forms.Views.Base;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.ArrangeManikins
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(Animated = false)]
    public partial class ArrangeManikinsPage : BaseContentPage<ArrangeManikinsViewModel>
    {
        /// <summary>
        /// Shown modally and without animation; layout and bindings come from the compiled XAML.
        /// </summary>
        public ArrangeManikinsPage()
        {
            InitializeComponent();
        }
    }
}
