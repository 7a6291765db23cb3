/*
 * Gives MvvmCross content views appear and disappear hooks driven by Renderer property changes,
 * plus a typed ViewModel backed by a bindable property whose callback pushes each new value into
 * DataContext or BindingContext.
 */
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Views;
using MvvmCross.Views;

namespace SkillReporter.Forms.Views.Base
{
    public abstract class BaseContentView : MvxContentView
    {
        /// <summary>
        /// True between an OnViewAppeared call and the next OnViewDisappeared, so the two hooks
        /// always alternate.
        /// </summary>
        private bool didAppear;

        protected virtual void OnViewAppeared()
        {
        }
        protected virtual void OnViewDisappeared()
        {
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // A Renderer change while hidden and not yet appeared fires neither hook: a hidden
            // view that gains then loses a renderer runs nothing, and didAppear stays false.
            if (propertyName == nameof(Renderer) && IsVisible && !didAppear)
            {
                didAppear = true;
                OnViewAppeared();
            }
            else if (propertyName == nameof(Renderer) && didAppear)
            {
                OnViewDisappeared();
                didAppear = false;
            }
        }
    }

    public abstract class BaseContentView<TViewModel> : BaseContentView, IMvxElement<TViewModel>, IMvxView<TViewModel>
        where TViewModel : MvvmCross.ViewModels.MvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        internal static void ViewModelChanged(Xamarin.Forms.BindableObject bindable, object oldvalue, object newvalue)
        {
            // Null is ignored, so clearing the property leaves the previous context in place.
            if (newvalue is null) return;

            if (bindable is IMvxElement bindableParent)
                bindableParent.DataContext = newvalue;
            else
                bindable.BindingContext = newvalue;
        }

        /// <summary>
        /// A value set through this property reaches ViewModelChanged, which sets the context that
        /// bindings read.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty ViewModelProperty = Xamarin.Forms.BindableProperty.Create(nameof(ViewModel), typeof(TViewModel), typeof(IMvxElement<TViewModel>), null, Xamarin.Forms.BindingMode.Default, null, ViewModelChanged);

        public MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<IMvxElement<TViewModel>, TViewModel> CreateBindingSet() => this.CreateBindingSet<IMvxElement<TViewModel>, TViewModel>();
    }
}
