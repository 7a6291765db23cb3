/*
 * Returns the Description text attached to an enum member, or an empty string when it has none.
 */
using System;
using System.ComponentModel;

namespace JsonEvents.Utils
{
    public static class EnumExtensions
    {
        public static string StringValue(this System.Enum val)
        {
            // A value with no matching named member makes GetField return null, and this line then
            // throws.
            var attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if(attributes.Length == 0)
            {
                return string.Empty;
            }
            else
            {
                return attributes[0].Description;
            }
        }
    }
}
