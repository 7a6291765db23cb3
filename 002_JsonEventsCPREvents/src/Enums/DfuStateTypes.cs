/*
 * DFU outcomes, each tagged with a lowercase Description label; their implicit values are 0 and 1.
 */
using System.ComponentModel;

namespace JsonEvents.CPREvents.Enums
{
    public enum DfuStateTypes
    {
        [Description("dfu_finished")]
        Completed,

        [Description("dfu_failure")]
        Aborted
    }
}
