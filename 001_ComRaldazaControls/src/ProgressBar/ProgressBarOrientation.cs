/*
 * Two axes, horizontal or vertical, along which a progress bar can be laid out.
 */
namespace Com.Raldaza.Controls.ProgressBar
{
    public enum ProgressBarOrientation
    {
        Horizontal,
        Vertical
    }
}
