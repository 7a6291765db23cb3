/*
 * Event data pairing an item index with an order value; both are plain settable properties that
 * the constructor fills.
 */
using System;

namespace SkillReporter.Core.Infrastructure.Events
{
    public class ArrangeEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }
        public int ItemOrder { get; set; }

        public ArrangeEventArgs(int itemIndex, int itemOrder)
        {
            ItemIndex = itemIndex;
            ItemOrder = itemOrder;
        }
    }
}
