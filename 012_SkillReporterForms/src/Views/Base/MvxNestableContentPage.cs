using System;
using System.Collections.Generic;
using MvvmCross.Views;
using SkillReporter.Core.Presentation.ViewModels.Base;
using Xamarin.Forms;

namespace SkillReporter.Forms.Views.Base
{
    /// <summary>
    /// A page whose view model places child view models into named containers
    /// (SetNestedViewModel): the child goes to the element whose x:Name is the container name,
    /// which then appears and disappears with the page unless the child asked to skip that.
    /// </summary>
    public abstract class MvxNestableContentPage<TViewModel> : BaseContentPage<TViewModel>
        where TViewModel : MvxNestableViewModel
    {
        private readonly List<IMvxNestableContentView> appearingViews = new List<IMvxNestableContentView>();
        private TViewModel subscribedViewModel;
        private bool isAppeared;

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            if (subscribedViewModel != null)
            {
                subscribedViewModel.SetNestedViewModel -= OnSetNestedViewModel;
            }

            subscribedViewModel = ViewModel;
            if (subscribedViewModel != null)
            {
                subscribedViewModel.SetNestedViewModel += OnSetNestedViewModel;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            isAppeared = true;
            appearingViews.ForEach(v => v.OnAppearing());
        }

        protected override void OnDisappearing()
        {
            appearingViews.ForEach(v => v.OnDisappearing());
            isAppeared = false;

            base.OnDisappearing();
        }

        private void OnSetNestedViewModel(object sender, EventArgs e)
        {
            var args = (INestedViewModelEventArgs)e;
            if (!(this.FindByName<Element>(args.ContainerName) is IMvxView container))
            {
                return;
            }

            container.ViewModel = args.ViewModel;

            if (args.SuppressAppearing || !(container is IMvxNestableContentView nestedView) || appearingViews.Contains(nestedView))
            {
                return;
            }

            appearingViews.Add(nestedView);
            // A child set while the page is already on screen appears at once.
            if (isAppeared)
            {
                nestedView.OnAppearing();
            }
        }
    }
}
