using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Extensions;
using SkillReporter.Core.Utils;

namespace SkillReporter.Forms.Components
{
    public partial class TitleRangeSliderView : ContentView
    {
        /// <summary>
        /// Each property with a propertyChanged delegate has it invoked after the new value is
        /// stored, so the handler reads the updated value through the instance property.
        /// </summary>
        public static readonly BindableProperty DepthUnitsProperty =
            BindableProperty.Create(
                nameof(DepthUnits),
                typeof(DepthUnits),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: OnDepthUnitsProperty);

        public static readonly BindableProperty LowerTitleProperty =
            BindableProperty.Create(
                nameof(LowerTitle),
                typeof(string),
                typeof(TitleRangeSliderView),
                string.Empty,
                BindingMode.OneWay,
                propertyChanged: null);

        /// <summary>
        /// LowerValue is the only value property with a change handler; setting UpperValue or
        /// StepValue raises no callback here.
        /// </summary>
        public static readonly BindableProperty LowerValueProperty =
            BindableProperty.Create(
                nameof(LowerValue),
                typeof(double),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: OnLowerValuePropertyChanged);

        public static readonly BindableProperty UpperTitleProperty =
            BindableProperty.Create(
                nameof(UpperTitle),
                typeof(string),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: null);

        public static readonly BindableProperty UpperValueProperty =
            BindableProperty.Create(
                nameof(UpperValue),
                typeof(double),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: null);

        /// <summary>
        /// Defaults to true, so it stays true until a binding or setter supplies false.
        /// </summary>
        public static readonly BindableProperty IsUpperEnableProperty =
            BindableProperty.Create(
                nameof(IsUpperEnable),
                typeof(bool),
                typeof(TitleRangeSliderView),
                true,
                BindingMode.OneWay,
                propertyChanged: null);

        /// <summary>
        /// MaximumValue and MinimumValue each have their own handler, so setting both fires two
        /// separate callbacks, one per assignment, in the order assigned.
        /// </summary>
        public static readonly BindableProperty MaximumValueProperty =
            BindableProperty.Create(
                nameof(MaximumValue),
                typeof(double),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: OnMaximumValueProperty);

        public static readonly BindableProperty MinimumValueProperty =
            BindableProperty.Create(
                nameof(MinimumValue),
                typeof(double),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: OnMinimumValueProperty);

        public static readonly BindableProperty TextFormatProperty =
            BindableProperty.Create(
                nameof(TextFormat),
                typeof(string),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: OnTextFormatProperty);

        public static readonly BindableProperty StepValueProperty =
            BindableProperty.Create(
                nameof(StepValue),
                typeof(double),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.OneWay,
                propertyChanged: null);

        /// <summary>
        /// Defaults to true, like IsUpperEnable, so it stays enabled unless bound to false.
        /// </summary>
        public static readonly BindableProperty IsEnabledWithTapProperty =
            BindableProperty.Create(
                nameof(IsEnabledWithTap),
                typeof(bool),
                typeof(TitleRangeSliderView),
                true,
                BindingMode.OneWay,
                propertyChanged: null);

        /// <summary>
        /// Command is the only TwoWay binding here; a value assigned on this view is written back
        /// to the bound source, unlike the OneWay properties above.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                nameof(Command),
                typeof(ICommand),
                typeof(TitleRangeSliderView),
                null,
                BindingMode.TwoWay,
                propertyChanged: null);
    }
}
