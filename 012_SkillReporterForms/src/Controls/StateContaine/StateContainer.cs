using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace SkillReporter.Forms.Controls.StateContaine
{
    /// <summary>
    /// Shows the content of the condition whose State matches the container's State (compared by
    /// name, so XAML can write an enum member as plain text); nothing when none matches.
    /// </summary>
    [ContentProperty(nameof(Conditions))]
    public class StateContainer : ContentView
    {
        public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State), typeof(object), typeof(StateContainer), null, propertyChanged: (b, o, n) => ((StateContainer)b).ChooseContent());

        public StateContainer()
        {
            var conditions = new ObservableCollection<StateCondition>();
            conditions.CollectionChanged += (sender, e) => ChooseContent();
            Conditions = conditions;
        }

        public object State
        {
            get => GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public IList<StateCondition> Conditions { get; }

        private void ChooseContent()
        {
            var state = State?.ToString();
            Content = Conditions.FirstOrDefault(c => c.State?.ToString() == state)?.Content;
        }
    }
}
