using System.Linq;
using SkiaSharp;

namespace Zalrevel.Life.Charts.Helpers
{
    public static class ChartHelper
    {
        /// <summary>
        /// Builds a smooth path through the points. With no path given, a new one starts with
        /// MoveTo; with a path given, the first point is joined by a straight line so several calls
        /// make one continuous path.
        /// </summary>
        public static SKPath CreateSpline(SKPath appendTo = null, params SKPoint[] points)
        {
            var count = points.Length;
            switch (count)
            {
                #region Handle corner cases
                // Fewer than three points cannot feed the coefficient solver, so they are drawn as
                // a single point or a straight line.
                case 0:
                    return appendTo;
                case 1:
                    if (appendTo == null)
                    {
                        appendTo = new SKPath();
                        appendTo.MoveTo(points[0]);
                    }
                    else
                    {
                        appendTo.LineTo(points[0]);
                    }
                    return appendTo;
                case 2:
                    if (appendTo == null)
                    {
                        appendTo = new SKPath();
                        appendTo.MoveTo(points[0]);
                    }
                    else
                    {
                        appendTo.LineTo(points[0]);
                    }
                    appendTo.LineTo(points[1]);
                    return appendTo;
                #endregion
            }
            if(appendTo == null)
            {
                appendTo = new SKPath();
                appendTo.MoveTo(points[0]);
            }
            else
            {
                appendTo.LineTo(points[0]);
            }

            var v = new double[count];

            #region First segment of the path
            for (var i = 0; i < count; ++i)
            {
                v[i] = points[i].X;
            }
            GetCubicBezierCoefficients(v, out var a1, out var b1);

            for (var i = 0; i < count; ++i)
            {
                v[i] = points[i].Y;
            }
            GetCubicBezierCoefficients(v, out var a2, out var b2);
            #endregion

            #region Middle path segments
            // Only count - 2 curved segments are drawn; the final segment to the last point is a
            // straight line below.
            for (var i = 0; i < (count - 2); ++i)
            {
                appendTo.CubicTo((float)a1[i], (float)a2[i], (float)b1[i], (float)b2[i], points[i + 1].X, points[i + 1].Y);
            }
            #endregion

            #region Last segment of the path
            appendTo.LineTo(points.Last());
            #endregion

            return appendTo;
        }

        /// <summary>
        /// Solves the tridiagonal system for the two inner control points of each cubic segment
        /// between consecutive values, with natural end conditions. Needs at least three values:
        /// v[0], v[1] and v[2] are read before the loop can stop, and the result arrays hold one
        /// entry per segment, so 5 values give 4 pairs.
        /// </summary>
        public static void GetCubicBezierCoefficients(double[] v, out double[] paramA, out double[] paramB)
        {
            var max = v.Length - 1;
            var twiceMax = max << 1;

            var index = 0;
            var seqNo = 0;

            // Two matrix rows per segment: 5 values give max 4 and twiceMax 8, so 8 rows of (sub,
            // diagonal, right side).
            var matrix = new double[twiceMax, 3];
            paramA = new double[max];
            paramB = new double[max];

            var m = 2.0;
            var upText = -1.0;
            var downText = v[seqNo++];
            var l1 = 1.0;
            var l2 = 1.0;
            var s1 = 2.0 * v[seqNo++];
            var k1 = -2.0;
            var k2 = 2.0;
            var up = -1.0;
            var down = 0.0;
            do
            {
                var inverseM = 1.0 / m;
                upText *= inverseM;
                downText *= inverseM;
                k1 -= upText;
                down -= downText;
                if (k1 != 0.0)
                {
                    k2 -= k1 * l2;
                    down -= k1 * s1;
                }
                #region Add next row
                matrix[index, 0] = upText;
                matrix[index, 1] = 0.0;
                matrix[index, 2] = downText;
                ++index;
                #endregion
                #region Add next row
                matrix[index, 0] = l1;
                matrix[index, 1] = l2;
                matrix[index, 2] = s1;
                ++index;
                #endregion
                // Stops two rows short so the last segment can be finished with the end condition
                // below instead of the inner-row pattern.
                if (index >= (twiceMax - 2))
                    break;
                m = k2;
                upText = up;
                downText = down;
                l1 = 1.0;
                l2 = 1.0;
                s1 = 2.0 * v[seqNo++];
                k1 = -2.0;
                k2 = 2.0;
                up = -1.0;
                down = 0.0;
            } while (true);
            m = k2;
            upText = up;
            downText = down;
            // Last row uses the natural end condition (2 on the diagonal, v[last] on the right
            // side) and is normalised to a diagonal of 1.
            l1 = 2.0;
            l2 = 0.0;
            s1 = v[seqNo++];
            var lastInverseM = 1.0 / m;
            upText *= lastInverseM;
            downText *= lastInverseM;
            l1 += upText;
            s1 += downText;
            s1 /= l1;
            l1 = 1.0;
            #region Add next row
            matrix[index, 0] = upText;
            matrix[index, 1] = 0.0;
            matrix[index, 2] = downText;
            ++index;
            #endregion
            #region Add next row
            matrix[index, 0] = l1;
            matrix[index, 1] = l2;
            matrix[index, 2] = s1;
            ++index;
            #endregion
            // Back substitution runs from the last row upward and fills paramB then paramA for
            // each segment in reverse order.
            --seqNo;
            while (index > 0)
            {
                --index;
                // The bottom row has no row below it, so only rows above it subtract the already
                // solved value.
                if (index < (twiceMax - 1))
                {
                    var val = matrix[index, 1];
                    if (val != 0.0)
                    {
                        matrix[index, 1] = 0.0;
                        matrix[index, 2] -= val * matrix[index + 1, 2];
                    }
                }
                paramB[--seqNo] = matrix[index, 2];
                --index;
                var val1 = matrix[index, 0];
                if (val1 != 0.0)
                {
                    matrix[index, 0] = 0.0;
                    matrix[index, 2] -= val1 * matrix[index + 1, 2];
                }
                paramA[seqNo] = matrix[index, 2];
            }
        }
    }
}
