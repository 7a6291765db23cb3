// Stand-in for MvvmCross.Forms' page presenter: finds the view of a view model, shows it by its presentation
// attribute (content, navigation, master-detail, modal), closes it, and applies the pop/remove hints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Xamarin.Forms;

namespace MvvmCross.Forms.Presenters
{
    /// <summary>The platform's side of the presenter: the Xamarin.Forms application it shows pages in.</summary>
    public interface IMvxFormsViewPresenter
    {
        Application FormsApplication { get; }
    }

    public interface IMvxFormsPagePresenter : IMvxViewPresenter
    {
    }

    public class MvxFormsPagePresenter : IMvxFormsPagePresenter
    {
        private Dictionary<Type, Type> viewTypes;

        public MvxFormsPagePresenter(IMvxFormsViewPresenter platformPresenter)
        {
            PlatformPresenter = platformPresenter;
        }

        public IMvxFormsViewPresenter PlatformPresenter { get; }

        public Application FormsApplication => PlatformPresenter.FormsApplication;

        protected IReadOnlyList<Page> ModalStack => FormsApplication.MainPage?.Navigation.ModalStack ?? new Page[0];

        /// <summary>The NavigationPage non-modal pages are pushed onto: the root, or the master-detail's detail.</summary>
        protected NavigationPage NavigationHost => FormsApplication.MainPage switch
        {
            NavigationPage navigationPage => navigationPage,
            MasterDetailPage { Detail: NavigationPage detail } => detail,
            _ => null,
        };

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType);
            return GetPresentationAttribute(viewType) switch
            {
                MvxModalPresentationAttribute modal => ShowModal(viewType, modal, request),
                MvxMasterDetailPagePresentationAttribute masterDetail => ShowMasterDetailPage(viewType, masterDetail, request),
                var attribute => ShowPage(viewType, (MvxPagePresentationAttribute)attribute, request),
            };
        }

        /// <summary>
        /// The view of a view model is the type in the Forms application's assembly whose generic
        /// base class takes that view model (a page when there are several).
        /// </summary>
        protected virtual Type GetViewType(Type viewModelType)
        {
            if (viewTypes == null)
            {
                viewTypes = new Dictionary<Type, Type>();
                var views = FormsApplication.GetType().Assembly.GetTypes()
                    .Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(Element).IsAssignableFrom(t));
                foreach (var type in views)
                {
                    var viewModel = ViewModelTypeOf(type);
                    if (viewModel != null && !(viewTypes.TryGetValue(viewModel, out var found) && typeof(Page).IsAssignableFrom(found)))
                        viewTypes[viewModel] = type;
                }
            }

            return viewTypes.TryGetValue(viewModelType, out var viewType)
                ? viewType
                : throw new KeyNotFoundException($"No view found for {viewModelType.FullName}");
        }

        private static Type ViewModelTypeOf(Type viewType)
        {
            for (var type = viewType.BaseType; type != null; type = type.BaseType)
            {
                var arguments = type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes;
                if (arguments.Length == 1 && typeof(IMvxViewModel).IsAssignableFrom(arguments[0]))
                    return arguments[0];
            }
            return null;
        }

        protected virtual MvxBasePresentationAttribute GetPresentationAttribute(Type viewType) =>
            viewType.GetCustomAttributes(typeof(MvxBasePresentationAttribute), true).FirstOrDefault() as MvxBasePresentationAttribute
            ?? new MvxContentPagePresentationAttribute();

        /// <summary>
        /// Creates the view bound to the request's view model; a view that is no page is shown inside a ContentPage,
        /// which tells the view model when it appears and disappears.
        /// </summary>
        protected virtual Page CreatePage(Type viewType, MvxViewModelRequest request, MvxPagePresentationAttribute attribute)
        {
            var view = Activator.CreateInstance(viewType);
            if (view is IMvxView mvxView)
                mvxView.ViewModel = request.ViewModelInstance;

            var page = view as Page;
            if (page == null)
            {
                var viewModel = request.ViewModelInstance;
                page = new ContentPage { Content = (View)view };
                page.Appearing += (sender, e) => { viewModel?.ViewAppearing(); viewModel?.ViewAppeared(); };
                page.Disappearing += (sender, e) => { viewModel?.ViewDisappearing(); viewModel?.ViewDisappeared(); };
            }
            if (!string.IsNullOrEmpty(attribute.Icon))
                page.IconImageSource = attribute.Icon;
            return page;
        }

        protected static Page Wrap(Page page, MvxPagePresentationAttribute attribute) =>
            attribute.WrapInNavigationPage ? new MvxNavigationPage(page) { Title = page.Title, IconImageSource = page.IconImageSource } : page;

        public virtual async Task<bool> ShowModal(Type viewType, MvxModalPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var page = CreatePage(viewType, request, attribute);
            await FormsApplication.MainPage.Navigation.PushModalAsync(Wrap(page, attribute), attribute.Animated);
            return true;
        }

        /// <summary>A page that is not modal closes the modal pages first.</summary>
        public virtual async Task<bool> ShowPage(Type viewType, MvxPagePresentationAttribute attribute, MvxViewModelRequest request)
        {
            var page = CreatePage(viewType, request, attribute);
            await CloseModals(attribute.Animated);

            var host = NavigationHost;
            if (host == null || attribute.NoHistory)
                ReplaceRoot(Wrap(page, attribute));
            else
                await host.PushAsync(page, attribute.Animated);
            return true;
        }

        public virtual async Task<bool> ShowMasterDetailPage(Type viewType, MvxMasterDetailPagePresentationAttribute attribute, MvxViewModelRequest request)
        {
            var page = CreatePage(viewType, request, attribute);
            if (page is MasterDetailPage root)
            {
                // Xamarin.Forms takes a master-detail page as root only with both parts set; they
                // stay empty pages until their own view models are shown.
                root.Master ??= new ContentPage { Title = viewType.Name };
                root.Detail ??= new ContentPage();
                await CloseModals(attribute.Animated);
                ReplaceRoot(page);
                return true;
            }

            var host = FormsApplication.MainPage as MasterDetailPage
                ?? throw new InvalidOperationException($"{viewType.Name} needs a MasterDetailPage as the root page");
            if (attribute.Position == MasterDetailPosition.Master)
            {
                var master = host.Master;
                host.Master = Wrap(page, attribute);
                DestroyPage(master);
                return true;
            }

            await CloseModals(attribute.Animated);
            if (!attribute.NoHistory && host.Detail is NavigationPage detailNavigation)
            {
                await detailNavigation.PushAsync(page, attribute.Animated);
                return true;
            }

            var detail = host.Detail;
            host.Detail = Wrap(page, attribute);
            DestroyPage(detail);
            return true;
        }

        /// <summary>Takes the view model's page out of the modal or navigation stack it is in.</summary>
        public virtual async Task<bool> Close(IMvxViewModel viewModel)
        {
            var modals = ModalStack;
            for (var i = modals.Count - 1; i >= 0; i--)
            {
                var page = PagesIn(modals[i]).FirstOrDefault(p => ViewModelOf(p) == viewModel);
                if (page == null)
                    continue;

                if (modals[i] is NavigationPage navigation && navigation.RootPage != page)
                    await Remove(navigation, page);
                else
                    await PopModals(modals.Count - i);
                return true;
            }

            var host = NavigationHost;
            var hosted = host == null ? null : PagesIn(host).Skip(1).FirstOrDefault(p => ViewModelOf(p) == viewModel);
            if (hosted == null)
                return false;
            await Remove(host, hosted);
            return true;
        }

        public virtual async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            switch (hint)
            {
                case MvxPopToRootPresentationHint popToRoot:
                    await CloseModals(popToRoot.Animated);
                    await PopUntil(NavigationHost, page => false, popToRoot.Animated);
                    return true;

                case MvxPopPresentationHint pop:
                    bool IsTarget(Page page) => pop.ViewModelToPopTo.IsInstanceOfType(ViewModelOf(page));
                    var modals = ModalStack;
                    var modal = modals.Select((page, index) => (page, index)).LastOrDefault(m => PagesIn(m.page).Any(IsTarget));
                    if (modal.page == null && !(NavigationHost is NavigationPage host && PagesIn(host).Any(IsTarget)))
                        return false;

                    await PopModals(modal.page == null ? modals.Count : modals.Count - 1 - modal.index, pop.Animated);
                    await PopUntil(modal.page == null ? NavigationHost : modal.page as NavigationPage, IsTarget, pop.Animated);
                    return true;

                case MvxRemovePresentationHint remove:
                    var viewModel = ModalStack.Append(NavigationHost).Where(p => p != null).SelectMany(PagesIn)
                        .Select(ViewModelOf).FirstOrDefault(remove.ViewModelToRemove.IsInstanceOfType);
                    return viewModel != null && await Close(viewModel);
            }
            return false;
        }

        protected static IMvxViewModel ViewModelOf(Page page) =>
            (page as IMvxView)?.ViewModel ?? ((page as ContentPage)?.Content as IMvxView)?.ViewModel;

        private static IEnumerable<Page> PagesIn(Page page) =>
            page is NavigationPage navigation ? navigation.Navigation.NavigationStack : new[] { page };

        protected void ReplaceRoot(Page page)
        {
            var root = FormsApplication.MainPage;
            FormsApplication.MainPage = page;
            DestroyPage(root);
        }

        protected async Task CloseModals(bool animated) => await PopModals(ModalStack.Count, animated);

        private async Task PopModals(int count, bool animated = true)
        {
            for (var i = 0; i < count; i++)
                DestroyPage(await FormsApplication.MainPage.Navigation.PopModalAsync(animated));
        }

        private async Task PopUntil(NavigationPage navigation, Func<Page, bool> isTarget, bool animated)
        {
            while (navigation != null && navigation.Navigation.NavigationStack.Count > 1 && !isTarget(navigation.CurrentPage))
                DestroyPage(await navigation.PopAsync(animated));
        }

        private async Task Remove(NavigationPage navigation, Page page)
        {
            if (navigation.CurrentPage == page)
                await navigation.PopAsync();
            else
                navigation.Navigation.RemovePage(page);
            DestroyPage(page);
        }

        /// <summary>Tells the view models of a page leaving the screen for good (and of the pages it holds).</summary>
        protected virtual void DestroyPage(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    foreach (var child in navigation.Navigation.NavigationStack.ToList())
                        DestroyPage(child);
                    break;
                case MasterDetailPage masterDetail:
                    DestroyPage(masterDetail.Master);
                    DestroyPage(masterDetail.Detail);
                    break;
            }
            if (page != null)
                ViewModelOf(page)?.ViewDestroy(true);
        }
    }
}
