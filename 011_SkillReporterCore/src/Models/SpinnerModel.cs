/*
 * Describes one selectable spinner entry: a display title, an optional left icon, an Enum value
 * identifying the choice, and enable and notification flags that the constructor sets with
 * defaults.
 */
namespace SkillReporter.Core.Models
{
    using System;
    using Enums;

    public class SpinnerModel
    {
        public string Title { get; set; }

        public SpinnerItemType IconType { get; set; }

        /// <summary>
        /// Typed as System.Enum so entries built from different enum types can share one list;
        /// reading the concrete value needs a cast.
        /// </summary>
        public Enum EnumValue { get; set; }
        
        public bool IsEnable { get; set; }

        public bool IsNotificationAvailable { get; set; }

        /// <summary>
        /// A left icon is reported for any IconType other than None, which is the constructor
        /// default.
        /// </summary>
        public bool HasLeftIcon => IconType != SpinnerItemType.None;

        /// <summary>
        /// Always false, so no entry ever reports a right icon.
        /// </summary>
        public bool HasRightIcon => false;
        
        public SpinnerModel(string title, Enum enumValue, bool isEnable = true, bool isNotificationAvailable = false, SpinnerItemType iconType = SpinnerItemType.None)
        {
            Title = title;
            IconType = iconType;
            EnumValue = enumValue;
            IsEnable = isEnable;
            IsNotificationAvailable = isNotificationAvailable;
        }

        /// <summary>
        /// Returns Title, so any rendering that calls ToString shows the title text.
        /// </summary>
        public override string ToString() => Title;
    }
}
