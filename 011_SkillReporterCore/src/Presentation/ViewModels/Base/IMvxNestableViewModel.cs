/*
 * Lets an IMvxViewModel host children: SetContent places a view model type into a named container,
 * and the event args carry the container name, the child and whether appearing is suppressed.
 */
using System;

using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    public interface IMvxNestableViewModel : IMvxViewModel
    {
        event EventHandler SetNestedViewModel;

        IMvxNestableViewModel SetContent(Type viewModel, string containerName, bool suppressAppearing = false);
    }

    public interface INestedViewModelEventArgs
    {
        string ContainerName { get; set; }

		IMvxNestableViewModel ViewModel { get; set; }

		bool SuppressAppearing { get; set; }
	}
}
