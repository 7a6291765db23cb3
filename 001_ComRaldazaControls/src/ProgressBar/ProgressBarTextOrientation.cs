/*
 * Three alignment choices, start, center or end, for a progress bar's text.
 */
namespace Com.Raldaza.Controls.ProgressBar
{
    public enum ProgressBarTextOrientation
    {
        Start,
        Center,
        End
    }
}
