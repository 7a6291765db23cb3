using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SkillReporter.Forms.Infrastructure.Extensions
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// Press feedback of the app's buttons: the overlay fades in, the command runs if it can,
        /// and the overlay fades out again.
        /// </summary>
        public static async Task TouchAnimationAsync(this VisualElement overlay, ICommand command, object parameter)
        {
            await overlay.FadeTo(1, 100);
            if (command?.CanExecute(parameter) == true)
            {
                command.Execute(parameter);
            }
            await overlay.FadeTo(0, 150);
        }

        /// <summary>
        /// Shows the pressed text colour for the length of the press feedback; the caller restores
        /// the normal colour afterwards.
        /// </summary>
        public static Task TextAnimationAsync(this Label label, Color pressedColor)
        {
            label.TextColor = pressedColor;
            return Task.Delay(250);
        }
    }
}
