using System.Linq;
using Xamarin.Forms;

namespace SkillReporter.Forms.Infrastructure.Behaviors
{
    /// <summary>
    /// While IsEnable is set, an entry keeps only digits: a change that brings in anything else is
    /// undone.
    /// </summary>
    public class NumericValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Validation is on by default.
        /// </summary>
        public static readonly BindableProperty IsEnableProperty = BindableProperty.Create(nameof(IsEnable), typeof(bool), typeof(NumericValidationBehavior), true);

        public bool IsEnable
        {
            get => (bool)GetValue(IsEnableProperty);
            set => SetValue(IsEnableProperty, value);
        }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// Setting Text back raises TextChanged again; the restored old text is all digits (or
        /// empty), so that second pass changes nothing.
        /// </summary>
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the entry is allowed. char.IsDigit also accepts Unicode digits, not only 0
            // to 9.
            if (IsEnable && !string.IsNullOrEmpty(e.NewTextValue) && !e.NewTextValue.All(char.IsDigit))
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }
    }
}
