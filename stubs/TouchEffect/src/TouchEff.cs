// Stand-in for TouchEffect's TouchEff: attached touch colours and command. The view shows its
// regular background colour, the pressed one while it is touched, and a tap runs the command.
using System.Windows.Input;
using Xamarin.Forms;

namespace TouchEffect
{
    public static class TouchEff
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEff), null);

        public static readonly BindableProperty RegularBackgroundColorProperty =
            BindableProperty.CreateAttached("RegularBackgroundColor", typeof(Color), typeof(TouchEff), Color.Default,
                propertyChanged: (view, oldValue, newValue) => ((VisualElement)view).BackgroundColor = (Color)newValue);

        public static readonly BindableProperty PressedBackgroundColorProperty =
            BindableProperty.CreateAttached("PressedBackgroundColor", typeof(Color), typeof(TouchEff), Color.Default);

        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);
        public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

        public static Color GetRegularBackgroundColor(BindableObject view) => (Color)view.GetValue(RegularBackgroundColorProperty);
        public static void SetRegularBackgroundColor(BindableObject view, Color value) => view.SetValue(RegularBackgroundColorProperty, value);

        public static Color GetPressedBackgroundColor(BindableObject view) => (Color)view.GetValue(PressedBackgroundColorProperty);
        public static void SetPressedBackgroundColor(BindableObject view, Color value) => view.SetValue(PressedBackgroundColorProperty, value);

        /// <summary>The user taps the view: it shows the pressed colour, runs the command, then shows the regular colour.</summary>
        public static void Tap(VisualElement view)
        {
            view.BackgroundColor = GetPressedBackgroundColor(view);
            var command = GetCommand(view);
            if (command?.CanExecute(null) == true) command.Execute(null);
            view.BackgroundColor = GetRegularBackgroundColor(view);
        }
    }
}
