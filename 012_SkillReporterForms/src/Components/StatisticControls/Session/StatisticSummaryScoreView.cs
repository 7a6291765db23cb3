using System;
using SkillReporter.Core.Converters;
using SkillReporter.Core.Infrastructure.Helpers;
using Xamarin.Forms;
using AppResources = SkillReporter.Core.Presentation.Localization.Resources;

namespace SkillReporter.Forms.Components.StatisticControls.Session
{
    /// <summary>
    /// The head of a session result: title, total score (and the CCF score for HPCPR), and the
    /// session's settings (protocol, CPR type, guideline, manikin, date, duration), laid out in
    /// LabelViewOrientation.
    /// </summary>
    public class StatisticSummaryScoreView : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(StatisticSummaryScoreView));
        public static readonly BindableProperty ScoreProperty = BindableProperty.Create(nameof(Score), typeof(int), typeof(StatisticSummaryScoreView), 0);
        public static readonly BindableProperty CCFScoreProperty = BindableProperty.Create(nameof(CCFScore), typeof(int), typeof(StatisticSummaryScoreView), 0);
        /// <summary>
        /// Hidden by default, so the CCF score shows only where the caller turns it on.
        /// </summary>
        public static readonly BindableProperty IsCCFScoreVisibleProperty = BindableProperty.Create(nameof(IsCCFScoreVisible), typeof(bool), typeof(StatisticSummaryScoreView), false);
        /// <summary>
        /// The setting properties are typed object so an enum or a ready string can be bound; the
        /// loop below picks a converter per property.
        /// </summary>
        public static readonly BindableProperty CprTypeProperty = BindableProperty.Create(nameof(CprType), typeof(object), typeof(StatisticSummaryScoreView));
        public static readonly BindableProperty ProtocolProperty = BindableProperty.Create(nameof(Protocol), typeof(object), typeof(StatisticSummaryScoreView));
        public static readonly BindableProperty GuidelineProperty = BindableProperty.Create(nameof(Guideline), typeof(object), typeof(StatisticSummaryScoreView));
        public static readonly BindableProperty ManikinTypeProperty = BindableProperty.Create(nameof(ManikinType), typeof(object), typeof(StatisticSummaryScoreView));
        /// <summary>
        /// Until set, the date line shows DateTime's minimum value.
        /// </summary>
        public static readonly BindableProperty CreatedAtProperty = BindableProperty.Create(nameof(CreatedAt), typeof(DateTime), typeof(StatisticSummaryScoreView), default(DateTime));
        public static readonly BindableProperty DurationProperty = BindableProperty.Create(nameof(Duration), typeof(object), typeof(StatisticSummaryScoreView));
        public static readonly BindableProperty LabelViewOrientationProperty = BindableProperty.Create(nameof(LabelViewOrientation), typeof(StackOrientation), typeof(StatisticSummaryScoreView), StackOrientation.Vertical);

        public StatisticSummaryScoreView()
        {
            var title = new Label { Style = StyleHelper.GetStyle("BoldTitleFontStyle") };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            var score = new Label { FontSize = 32, FontAttributes = FontAttributes.Bold, TextColor = StyleHelper.GetColor("Primary") };
            // A score of 85 shows as "85%".
            score.SetBinding(Label.TextProperty, new Binding(nameof(Score), source: this, stringFormat: "{0}%"));
            var scoreTitle = new Label { Text = AppResources.SummaryScoreView_Total_Score, VerticalOptions = LayoutOptions.Center };
            var ccfScore = new Label { VerticalOptions = LayoutOptions.Center };
            // The translated label is glued to the format, so braces in it would be read as format
            // items. A CCF score of 72 shows the label followed by " 72%".
            ccfScore.SetBinding(Label.TextProperty, new Binding(nameof(CCFScore), source: this, stringFormat: AppResources.SummaryScoreView_CCF_Score + " {0}%"));
            ccfScore.SetBinding(IsVisibleProperty, new Binding(nameof(IsCCFScoreVisible), source: this));

            var details = new StackLayout { Spacing = 4 };
            // Orientation is bound, so the same labels can stack as a column or flow as a row.
            details.SetBinding(StackLayout.OrientationProperty, new Binding(nameof(LabelViewOrientation), source: this));
            // The order of this array is the display order of the detail labels. "{0:g}" prints
            // the date in the current culture's short date and short time form.
            foreach (var (path, format, converter) in new (string, string, IValueConverter)[] { (nameof(Protocol), "{0}", new ResuscitationProtocolToStringConverter()), (nameof(CprType), "{0}", null),
                (nameof(Guideline), "{0}", new GuidelineTypeToStringConverter()), (nameof(ManikinType), "{0}", null), (nameof(CreatedAt), "{0:g}", null), (nameof(Duration), "{0}", new DurationConverter()) })
            {
                var detail = new Label { TextColor = StyleHelper.GetColor("DarkGray") };
                // When a converter is given it runs first and the format applies to its result;
                // with null, the raw value goes to the format and so to ToString.
                detail.SetBinding(Label.TextProperty, new Binding(path, converter: converter, source: this, stringFormat: format));
                details.Children.Add(detail);
            }

            Content = new StackLayout
            {
                Spacing = 8,
                Children =
                {
                    title,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 12, Children = { score, scoreTitle, ccfScore } },
                    details
                }
            };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public int Score { get => (int)GetValue(ScoreProperty); set => SetValue(ScoreProperty, value); }
        public int CCFScore { get => (int)GetValue(CCFScoreProperty); set => SetValue(CCFScoreProperty, value); }
        public bool IsCCFScoreVisible { get => (bool)GetValue(IsCCFScoreVisibleProperty); set => SetValue(IsCCFScoreVisibleProperty, value); }
        public object CprType { get => GetValue(CprTypeProperty); set => SetValue(CprTypeProperty, value); }
        public object Protocol { get => GetValue(ProtocolProperty); set => SetValue(ProtocolProperty, value); }
        public object Guideline { get => GetValue(GuidelineProperty); set => SetValue(GuidelineProperty, value); }
        public object ManikinType { get => GetValue(ManikinTypeProperty); set => SetValue(ManikinTypeProperty, value); }
        public DateTime CreatedAt { get => (DateTime)GetValue(CreatedAtProperty); set => SetValue(CreatedAtProperty, value); }
        public object Duration { get => GetValue(DurationProperty); set => SetValue(DurationProperty, value); }
        public StackOrientation LabelViewOrientation { get => (StackOrientation)GetValue(LabelViewOrientationProperty); set => SetValue(LabelViewOrientationProperty, value); }
    }
}
