using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters;
using MvvmCross.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SkillReporter.Forms.Presenters.Attributes;

namespace SkillReporter.Forms.Presenters
{
    /// <summary>
    /// Shows the [MvxPopUpPage] views on the popup stack, over the current page; every other view
    /// as MvvmCross.Forms does (MainPage, a master-detail page tagged Master, becomes the root;
    /// AedControlView, a content view tagged Modal, is shown in a page of its own).
    /// </summary>
    public class SkillReporterMvxFormsPagePresenter : MvxFormsPagePresenter
    {
        public SkillReporterMvxFormsPagePresenter(IMvxFormsViewPresenter platformPresenter) : base(platformPresenter)
        {
        }

        public override async Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType);
            if (!(GetPresentationAttribute(viewType) is MvxPopUpPageAttribute attribute))
            {
                return await base.Show(request);
            }

            await PopupNavigation.Instance.PushAsync((PopupPage)CreatePage(viewType, request, attribute), attribute.Animated);
            return true;
        }

        public override async Task<bool> Close(IMvxViewModel viewModel)
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault(page => ViewModelOf(page) == viewModel);
            if (popup == null)
            {
                return await base.Close(viewModel);
            }

            await PopupNavigation.Instance.RemovePageAsync(popup);
            DestroyPage(popup);
            return true;
        }
    }
}
