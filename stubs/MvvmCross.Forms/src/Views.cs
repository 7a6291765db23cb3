// Stand-in for MvvmCross.Forms' views: Xamarin.Forms pages and views whose binding context is their view model,
// forwarding the page lifecycle to it.
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Xamarin.Forms;

namespace MvvmCross.Forms.Views
{
    public interface IMvxElement : IMvxView, IMvxBindingContextOwner
    {
    }

    public interface IMvxElement<TViewModel> : IMvxElement, IMvxView<TViewModel> where TViewModel : class, IMvxViewModel
    {
    }

    public class MvxContentPage : ContentPage, IMvxElement
    {
        private IMvxBindingContext bindingContext;

        public object DataContext
        {
            get => base.BindingContext;
            set => base.BindingContext = value;
        }

        /// <summary>Assigning one makes its DataContext this page's Xamarin.Forms binding context.</summary>
        public new IMvxBindingContext BindingContext
        {
            get => bindingContext;
            set => DataContext = (bindingContext = value)?.DataContext;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
                value?.ViewCreated();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }
    }

    public class MvxContentPage<TViewModel> : MvxContentPage, IMvxElement<TViewModel> where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxMasterDetailPage : MasterDetailPage, IMvxElement
    {
        private IMvxBindingContext bindingContext;

        public object DataContext
        {
            get => base.BindingContext;
            set => base.BindingContext = value;
        }

        public new IMvxBindingContext BindingContext
        {
            get => bindingContext;
            set => DataContext = (bindingContext = value)?.DataContext;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
                value?.ViewCreated();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }
    }

    public class MvxMasterDetailPage<TViewModel> : MvxMasterDetailPage, IMvxElement<TViewModel> where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxContentView : ContentView, IMvxElement
    {
        /// <summary>
        /// Who draws this view on screen. A change of the property named Renderer tells the view it
        /// was attached (or detached), as Xamarin.Forms' platform reports it.
        /// </summary>
        public static readonly BindableProperty RendererProperty = BindableProperty.Create(nameof(Renderer), typeof(object), typeof(MvxContentView));

        private IMvxBindingContext bindingContext;

        public object Renderer
        {
            get => GetValue(RendererProperty);
            set => SetValue(RendererProperty, value);
        }

        public object DataContext
        {
            get => base.BindingContext;
            set => base.BindingContext = value;
        }

        /// <summary>Assigning one makes its DataContext this view's Xamarin.Forms binding context.</summary>
        public new IMvxBindingContext BindingContext
        {
            get => bindingContext;
            set => DataContext = (bindingContext = value)?.DataContext;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }
    }

    public class MvxContentView<TViewModel> : MvxContentView, IMvxElement<TViewModel> where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxNavigationPage : NavigationPage
    {
        public MvxNavigationPage(Page root) : base(root)
        {
        }
    }
}
