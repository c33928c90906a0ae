/*
 * Samples a Bezier curve from a list of 2D control points at evenly spaced parameter values,
 * either into double arrays or into Unity Vector2 arrays. Each sample sums every control point
 * weighted by its Bernstein basis value. That basis is built from a binomial coefficient computed
 * from a precomputed factorial table. The table covers 0! to 32!, so a curve can have at most 33
 * control points before factorial throws.
 */
using System;
using UnityEngine;
namespace CalroTra
{
    internal class BezierCurve
    {
        private static double[] FactorialLookup = new double[]{
            1,
            1,
            2,
            6,
            24,
            120,
            720,
            5040,
            40320,
            362880,
            3628800,
            39916800,
            479001600,
            6227020800,
            87178291200,
            1307674368000,
            20922789888000,
            355687428096000,
            6402373705728000,
            121645100408832000,
            2432902008176640000,
            51090942171709440000d,
            1124000727777607680000d,
            25852016738884976640000d,
            620448401733239439360000d,
            15511210043330985984000000d,
            403291461126605635584000000d,
            10888869450418352160768000000d,
            304888344611713860501504000000d,
            8841761993739701954543616000000d,
            265252859812191058636308480000000d,
            8222838654177922817725562880000000d,
            263130836933693530167218012160000000d};
        /// <summary>
        /// Looks n! up rather than computing it. Entries above 20! go beyond the exact integer
        /// range of a double and are stored as the nearest double.
        /// </summary>
        private static double factorial(int n)
        {
            if (n < 0)
            {
                throw new Exception("n is less than 0");
            }
            if (n > 32)
            {
                throw new Exception("n is greater than 32");
            }
            return BezierCurve.FactorialLookup[n];
        }
        /// <summary>
        /// Binomial coefficient n choose i, e.g. Ni(4, 2) = 24 / (2 * 2) = 6. An i above n makes n
        /// - i negative, so factorial throws.
        /// </summary>
        private static double Ni(int n, int i)
        {
            double result;
            double nFactorial = BezierCurve.factorial(n);
            double iFactorial = BezierCurve.factorial(i);
            double restFactorial = BezierCurve.factorial(n - i);
            result = nFactorial / (iFactorial * restFactorial);
            return result;
        }
        private static double Bernstein(int n, int i, double t)
        {
            double result;
            double tPower;
            // Pins 0^0 to exactly 1, so the first basis at t = 0 and the last basis at t = 1 are
            // both 1. This makes the curve start on the first control point and end on the last.
            if (t == 0.0 && i == 0)
            {
                tPower = 1.0;
            }
            else
            {
                tPower = Math.Pow(t, (double)i);
            }
            double oneMinusTPower;
            if (n == i && t == 1.0)
            {
                oneMinusTPower = 1.0;
            }
            else
            {
                oneMinusTPower = Math.Pow(1.0 - t, (double)(n - i));
            }
            result = BezierCurve.Ni(n, i) * tPower * oneMinusTPower;
            return result;
        }
        /// <summary>
        /// b holds interleaved x, y pairs, and p needs room for 2 * cpts values. The step spreads
        /// samples from t = 0 to t = 1, e.g. cpts = 5 gives t = 0, 0.25, 0.5, 0.75 and 1.
        /// </summary>
        public static void Bezier2D(double[] b, int cpts, double[] p)
        {
            int pointCount = b.Length / 2;
            int outIndex = 0;
            double t = 0.0;
            double step = 1.0 / (double)(cpts - 1);
            for (int i = 0; i != cpts; i++)
            {
                // Repeated addition of step drifts, so a t within 5e-6 of 1 is snapped to exactly
                // 1 and the final sample lands on the last control point.
                if (1.0 - t < 5E-06)
                {
                    t = 1.0;
                }
                int inIndex = 0;
                p[outIndex] = 0.0;
                p[outIndex + 1] = 0.0;
                for (int j = 0; j != pointCount; j++)
                {
                    // With three control points at t = 0.5 the weights are 0.25, 0.5 and 0.25, so
                    // the middle point counts twice as much as each end.
                    double basis = BezierCurve.Bernstein(pointCount - 1, j, t);
                    p[outIndex] += basis * b[inIndex];
                    p[outIndex + 1] += basis * b[inIndex + 1];
                    inIndex += 2;
                }
                outIndex += 2;
                t += step;
            }
        }
        /// <summary>
        /// Samples the same way as the array overload but works on Vector2 points and allocates the
        /// result. Each weight is computed in double and narrowed to float before it is applied.
        /// </summary>
        public static Vector2[] Bezier2D(Vector2[] points, int numCurvePoints)
        {
            Vector2[] curve = new Vector2[numCurvePoints];
            for (int i = 0; i < numCurvePoints; i++)
            {
                curve[i] = default(Vector2);
            }
            int pointCount = points.Length;
            int outIndex = 0;
            double t = 0.0;
            double step = 1.0 / (double)(numCurvePoints - 1);
            for (int j = 0; j != numCurvePoints; j++)
            {
                if (1.0 - t < 5E-06)
                {
                    t = 1.0;
                }
                int inIndex = 0;
                curve[outIndex].x = 0f;
                curve[outIndex].y = 0f;
                for (int k = 0; k != pointCount; k++)
                {
                    float basis = (float)BezierCurve.Bernstein(pointCount - 1, k, t);
                    curve[outIndex].x += basis * points[inIndex].x;
                    curve[outIndex].y += basis * points[inIndex].y;
                    inIndex++;
                }
                outIndex++;
                t += step;
            }
            return curve;
        }
    }
}
