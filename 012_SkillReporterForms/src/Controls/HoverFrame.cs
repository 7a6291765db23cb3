using System;
using Xamarin.Forms;

namespace SkillReporter.Forms.Controls
{
    /// <summary>
    /// A frame that shows HoverColor while a pointer rests on it and tells listeners when the
    /// hover starts and ends.
    /// </summary>
    public class HoverFrame : Frame
    {
        public static readonly BindableProperty HoverColorProperty = BindableProperty.Create(nameof(HoverColor), typeof(Color), typeof(HoverFrame), Color.Default);

        public Color HoverColor
        {
            get => (Color)GetValue(HoverColorProperty);
            set => SetValue(HoverColorProperty, value);
        }

        public event EventHandler ViewHoverStarted;

        public event EventHandler ViewHoverFinished;

        private Color colorBeforeHover;

        /// <summary>
        /// Called by the platform renderer when a pointer enters or leaves the frame.
        /// </summary>
        public void SetHovered(bool isHovered)
        {
            if (isHovered)
            {
                colorBeforeHover = BackgroundColor;
                if (HoverColor != Color.Default)
                {
                    BackgroundColor = HoverColor;
                }
                ViewHoverStarted?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                BackgroundColor = colorBeforeHover;
                ViewHoverFinished?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
