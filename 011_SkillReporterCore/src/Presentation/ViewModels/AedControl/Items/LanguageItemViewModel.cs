/*
 * Represents one AED language in a selectable list, with full and short localized titles and a
 * selection flag that notifies bound views when it changes.
 */
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Infrastructure.Extensions;

namespace SkillReporter.Core.Presentation.ViewModels.AedControl.Items
{
    public class LanguageItemViewModel : BaseItemViewModel
    {
        private bool isSelected;

        public AedLanguagesType Language { get; }
        /// <summary>
        /// Both titles are looked up from the language resources on every read.
        /// </summary>
        public string Title => Language.ToResources();
        public string ShortTitle => Language.ToShortResources();

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // An unchanged value raises no notification, so passing false to the constructor
                // raises nothing.
                if (isSelected == value)
                    return;

                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public LanguageItemViewModel(
            AedLanguagesType language,
            bool isSelected
        )
        {
            Language = language;
            IsSelected = isSelected;
        }
    }
}
