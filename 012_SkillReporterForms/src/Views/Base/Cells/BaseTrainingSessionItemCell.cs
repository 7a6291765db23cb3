using System;
using System.Threading.Tasks;
using MvvmCross.Forms.Views;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using Xamarin.Forms;
using Zalrevel.LifeDesign.XamarinQcpr.Components.VentilationBarStack.View;

namespace SkillReporter.Forms.Views.Base.Cells
{
    /// <summary>
    /// Base of the per-manikin cells of a training session. The session item's reset actions
    /// clear the cell's compression and ventilation displays.
    /// </summary>
    public abstract class BaseTrainingSessionItemCell : MvxContentView
    {
        /// <summary>
        /// Defaults false, so a cell is a live, vertical view unless set.
        /// </summary>
        public static readonly BindableProperty IsPreviewSessionProperty = BindableProperty.Create(nameof(IsPreviewSession), typeof(bool), typeof(BaseTrainingSessionItemCell), false);

        public static readonly BindableProperty IsHorizontalSensorViewProperty = BindableProperty.Create(nameof(IsHorizontalSensorView), typeof(bool), typeof(BaseTrainingSessionItemCell), false);

        private BaseTrainingSessionItemViewModel subscribedItem;

        public bool IsPreviewSession
        {
            get => (bool)GetValue(IsPreviewSessionProperty);
            set => SetValue(IsPreviewSessionProperty, value);
        }

        public bool IsHorizontalSensorView
        {
            get => (bool)GetValue(IsHorizontalSensorViewProperty);
            set => SetValue(IsHorizontalSensorViewProperty, value);
        }

        /// <summary>
        /// Null and a completed task are the defaults for cells without a ventilation stack or
        /// compression column.
        /// </summary>
        public virtual VentilationStackView GetVentilationStack() => null;

        public virtual Task ActivateCompressionsColumn(VentilationStackView ventilations) => Task.CompletedTask;

        protected virtual void OnResetVentilation(object sender, EventArgs e)
        {
        }

        protected virtual void OnResetCompression(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cells are reused for other items, so the previous item's handlers are removed before the
        /// new item's are added. Otherwise an old item's reset would clear this cell and keep it
        /// alive.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (subscribedItem != null)
            {
                subscribedItem.ResetVentilationAction -= OnResetVentilation;
                subscribedItem.ResetCompressionAction -= OnResetCompression;
            }

            // A binding context that is not a training session item leaves the cell with no
            // subscriptions.
            subscribedItem = DataContext as BaseTrainingSessionItemViewModel;
            if (subscribedItem != null)
            {
                subscribedItem.ResetVentilationAction += OnResetVentilation;
                subscribedItem.ResetCompressionAction += OnResetCompression;
            }
        }
    }
}
