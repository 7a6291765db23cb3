/*
 * Resolves unit settings to concrete values: a Default depth unit becomes millimetres or inches
 * from the phone's metric setting, and a byte of 255 is read as zero.
 */
using MvvmCross;

using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class UnitsExtension
    {
        public static DepthUnits GetValue(this DepthUnits setting)
        {
            var unitValue = setting;
            if (setting == DepthUnits.Default)
            {
                try
                {
                    // If the service is not registered the variable stays null and the call below
                    // throws; the catch turns that, or any other failure, into millimetres.
                    Mvx.IoCProvider.TryResolve(out IPhoneActionService phoneActionService);
                    unitValue = phoneActionService.IsMetricUnit() ? DepthUnits.Millimeters : DepthUnits.Inches;
                }
                catch
                {
                    unitValue = DepthUnits.Millimeters;
                }
            }

            return unitValue;
        }

        public static byte ToValidatedPercentageUnitValue(this byte value)
        {
            return value == byte.MaxValue ? (byte)0 : value;
        }
    }
}
