/*
 * Drives focus across a row of Entry fields inside a StackLayout, used to enter a device name one
 * character per field. When the view becomes visible, the first field gets focus. Each text change
 * clears the SetupAedViewModel error flag and locates the edited field among its Entry siblings. A
 * field that reaches one character passes focus to the next field, and a field emptied from one
 * character returns focus to the previous one.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SkillReporter.Core.Presentation.ViewModels.AedControl;
using SkillReporter.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.SetupAed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RenameAedDeviceView : ContentView
    {
        public RenameAedDeviceView()
        {
            InitializeComponent();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the view being shown, not to it being hidden.
            if (e.PropertyName == IsVisibleProperty.PropertyName && IsVisible)
            {
                FirstEntry.Focus();
            }
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is Entry entry))
            {
                return;
            }

            if (BindingContext is SetupAedViewModel setupAedViewModel)
            {
                // Reset Error
                setupAedViewModel.IsError = false;

                // The order of the Entry children in the parent layout defines which field counts
                // as next or previous.
                var entries = (entry.Parent as StackLayout).Children
                    .Where(view => view is Entry)
                    .Cast<Entry>()
                    .ToList();
                var index = entries.IndexOf(entry);

                // With four fields, typing into index 2 moves focus to index 3. At the last field,
                // focus stays put. Text longer than one character matches neither branch and
                // leaves focus unchanged.
                if (!string.IsNullOrEmpty(entry.Text) && entry.Text.Length == 1)
                {
                    if (index + 1 < entries.Count)
                    {
                        entries.ElementAtOrDefault(index + 1)?.Focus();
                    }

                    return;
                }

                // Only a change from exactly one character to empty counts as a deletion. At index
                // 0, focus stays.
                if (e.OldTextValue?.Length == 1 && e.NewTextValue?.Length == 0)
                {
                    if (index - 1 >= 0)
                    {
                        entries.ElementAtOrDefault(index - 1)?.Focus();
                    }
                }
            }
        }
    }
}
