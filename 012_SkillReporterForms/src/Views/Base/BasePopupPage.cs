using System.Windows.Input;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace SkillReporter.Forms.Views.Base
{
    /// <summary>
    /// A popup page that takes part in MvvmCross like MvxContentPage does: its view model is its
    /// DataContext and the Xamarin.Forms binding context.
    /// </summary>
    public abstract class BasePopupPage<TViewModel> : PopupPage, IMvxElement<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        /// <summary>
        /// The command the dialog's main action runs when the Enter key confirms it.
        /// </summary>
        public static readonly BindableProperty TapEnterCommandProperty = BindableProperty.Create(nameof(TapEnterCommand), typeof(ICommand), typeof(BasePopupPage<TViewModel>));

        /// <summary>
        /// Created lazily from the base binding context until DataContext or BindingContext is set.
        /// </summary>
        private IMvxBindingContext bindingContext;

        public ICommand TapEnterCommand
        {
            get => (ICommand)GetValue(TapEnterCommandProperty);
            set => SetValue(TapEnterCommandProperty, value);
        }

        public object DataContext
        {
            get => BindingContext.DataContext;
            // Wrapping the value in a new MvxBindingContext also passes it on as the Xamarin.Forms
            // binding context.
            set => BindingContext = new MvxBindingContext(value);
        }

        public new IMvxBindingContext BindingContext
        {
            get => bindingContext ?? (bindingContext = new MvxBindingContext(base.BindingContext));
            // Keeping both contexts in step lets MvvmCross bindings and plain XAML bindings see
            // the same object.
            set
            {
                bindingContext = value;
                base.BindingContext = value?.DataContext;
            }
        }

        public TViewModel ViewModel
        {
            get => DataContext as TViewModel;
            // DataContext is set first, so OnViewModelSet and ViewModel listeners already see the
            // new model.
            set
            {
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
                OnViewModelSet();
            }
        }

        IMvxViewModel IMvxView.ViewModel
        {
            get => ViewModel;
            // A view model of another type throws InvalidCastException.
            set => ViewModel = (TViewModel)value;
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing()
        {
            // Appearing and appeared are raised back to back, since a popup has no separate moment
            // after it shows.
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
}
