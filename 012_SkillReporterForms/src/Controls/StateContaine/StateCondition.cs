using Xamarin.Forms;

namespace SkillReporter.Forms.Controls.StateContaine
{
    /// <summary>
    /// One state of a StateContainer and the view shown while the container is in it.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class StateCondition : BindableObject
    {
        public object State { get; set; }

        public View Content { get; set; }
    }
}
