using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SkillReporter.Forms.Components
{
    /// <summary>
    /// Shows one view of ItemSource at a time: the one at SelectedIndex (nothing when the index
    /// is outside the list).
    /// </summary>
    public class MultiContentView : ContentView
    {
        public static readonly BindableProperty ItemSourceProperty = BindableProperty.Create(nameof(ItemSource), typeof(IEnumerable<View>), typeof(MultiContentView), null, propertyChanged: OnSelectionChanged);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(MultiContentView), 0, BindingMode.TwoWay, propertyChanged: OnSelectionChanged);

        public IEnumerable<View> ItemSource { get => (IEnumerable<View>)GetValue(ItemSourceProperty); set => SetValue(ItemSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        /// <summary>
        /// Runs when either property changes, so swapping the list or moving the index both pick
        /// the view again. A null list, or an index below 0 or past the end, leaves Content null.
        /// </summary>
        private static void OnSelectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (MultiContentView)bindable;
            view.Content = view.ItemSource?.ElementAtOrDefault(view.SelectedIndex);
        }
    }
}
