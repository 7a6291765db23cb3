using Xamarin.Forms;

namespace SkillReporter.Forms.Controls
{
    /// <summary>
    /// A label for text that carries HTML markup; the platform renders the markup.
    /// </summary>
    public class HtmlLabel : Label
    {
        public HtmlLabel()
        {
            TextType = TextType.Html;
        }
    }
}
