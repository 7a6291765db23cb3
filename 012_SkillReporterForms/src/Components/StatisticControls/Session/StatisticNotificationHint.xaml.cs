/*
 * Displays up to two improvement tips inside a bordered view, with its layout coming from compiled
 * XAML. Both tips are stored as bindable properties, so pages can bind or assign them and the XAML
 * can bind to them.
 */
using SkillReporter.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Components.StatisticControls.Session
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticNotificationHint : BorderView
    {
        #region Dependency Properties

        /// <summary>
        /// Registered without a default value or change callback, so the tip stays null until it is
        /// set.
        /// </summary>
        public static readonly BindableProperty FirstNotificationHintProperty =
            BindableProperty.Create(nameof(FirstNotificationHint),
                typeof(ImprovementTip), typeof(StatisticNotificationHint));

        public ImprovementTip FirstNotificationHint
        {
            get => (ImprovementTip)GetValue(FirstNotificationHintProperty);
            set => SetValue(FirstNotificationHintProperty, value);
        }


        public static readonly BindableProperty SecondNotificationHintProperty =
            BindableProperty.Create(nameof(SecondNotificationHint),
                typeof(ImprovementTip), typeof(StatisticNotificationHint));

        public ImprovementTip SecondNotificationHint
        {
            get => (ImprovementTip)GetValue(SecondNotificationHintProperty);
            set => SetValue(SecondNotificationHintProperty, value);
        }

        #endregion
        public StatisticNotificationHint()
        {
            // Builds the children declared in the XAML; this must run before those elements can
            // show either tip.
            InitializeComponent();
        }
    }
}
