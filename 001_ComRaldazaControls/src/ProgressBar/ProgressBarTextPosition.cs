/*
 * Seven named placements for progress bar text, covering edge and center alignment plus attached,
 * relative, inside and outside.
 */
namespace Com.Raldaza.Controls.ProgressBar
{
    public enum ProgressBarTextPosition
    {
        Start,
        Center,
        End,
        Attached,
        Relative,
        Inside,
        Outside
    }
}
