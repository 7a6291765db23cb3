/*
 * Holds the state of one entry in the side menu. Its title and MenuType are fixed at construction.
 * Its selection and availability flags raise change notifications through SetProperty, so a bound
 * view can restyle the entry.
 */
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Main.Items
{
    public class MenuItemViewModel : BaseItemViewModel
    {
        private bool isSelected;
        private bool isAvailable;

        /// <summary>
        /// The equality guard skips SetProperty when the value is unchanged, so repeated
        /// assignments raise no notification.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                {
                    return;
                }

                SetProperty(ref isSelected, value);
            }
        }

        public bool IsAvailable
        {
            get => isAvailable;
            set
            {
                if (isAvailable == value)
                {
                    return;
                }

                SetProperty(ref isAvailable, value);
            }
        }

        public string Title { get; }

        public MenuType MenuType { get; }

        public MenuItemViewModel(string title, MenuType menuType)
        {
            Title = title;
            MenuType = menuType;
        }
    }
}
