/*
 * Pairs a TintedCachedImage, supplied at construction, with a settable CheckPointState value.
 */
using SkillReporter.Forms.Controls;

namespace SkillReporter.Forms.Infrastructure.Models
{
    public class CheckPoint
    {
        public CheckPointState State { get; set; }

        public TintedCachedImage Image { get; set; }

        public CheckPoint(TintedCachedImage image)
        {
            Image = image;
        }
    }
}
