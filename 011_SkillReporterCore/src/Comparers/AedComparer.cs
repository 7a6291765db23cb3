using System.Collections.Generic;
using SkillReporter.Core.Presentation.ViewModels.AedControl.Items;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Devices.Items;

namespace SkillReporter.Core.Comparers
{
    /// <summary>
    /// Orders configured trainers ahead of others. A negative result
    /// says that x comes before y.
    /// </summary>
    public class AedComparer : IComparer<BaseItemViewModel>
    {
        public int Compare(BaseItemViewModel x, BaseItemViewModel y)
        {
            if (x == y)
                return 0;

            // Items that are not trainer items compare as 0, which is the same as equal.
            if (!(x is AedControlItemViewModel x1) || !(y is AedControlItemViewModel y1))
                return 0;

            if (x1.IsAedConfigured)
                return y1.IsAedConfigured ? 0 : -1;

            if (y1.IsAedConfigured)
                return 1;

            return 0;
        }
    }
}
