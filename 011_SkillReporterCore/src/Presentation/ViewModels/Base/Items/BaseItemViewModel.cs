using MvvmCross.ViewModels;

namespace SkillReporter.Core.Presentation.ViewModels.Base.Items
{
    /// <summary>
    /// Base for the items of a list; unlike a screen it resolves no services.
    /// </summary>
    public abstract class BaseItemViewModel : MvxViewModel
    {
        private bool isBusy;

        public virtual bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public bool IsDebug => false;
    }
}
