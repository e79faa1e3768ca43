/*
 * Static helpers for game math: three-value sorting, small median networks, index sorting, easing
 * curves, plane/rect/bounds geometry, a seeded pseudo-random generator, and ray tests against a
 * plane, a sphere and an axis-aligned box. The methods do not depend on each other's state; the
 * only value carried between calls is the uint seed the caller owns and passes by ref to
 * NextFloat. Every easing method takes (time, from, to, duration) and treats `to` as the amount
 * added to `from`, so it reaches from + to when time equals duration. Each OutIn variant runs the
 * Out curve over the first half and the In curve over the second, each covering to / 2. The ray
 * tests return a nullable RaycastHit and give null on a miss.
 */
using System;

using TorvaRio.UniMath;

namespace TorvaRio.Math
{
    public static class AllafenMath
    {
        public static void Swap(ref float a, ref float b) { float tmp = a; a = b; b = tmp; }
        public static void Sort(ref float a, ref float b) { if (a > b) { float tmp = a; a = b; b = tmp; } }
        /// <summary>
        /// Three compare-and-swap steps: the first two move the largest value into c, and the last
        /// orders a and b. Example (3, 2, 1) becomes (2, 3, 1), then (2, 1, 3), then (1, 2, 3).
        /// </summary>
        public static void Sort(ref float a, ref float b, ref float c) { Sort(ref a,ref  b); Sort(ref b, ref c); Sort(ref a, ref b); }

        public static float Median(float a, float b, float c)
        {
            // Example (5, 1, 3): Min(5, 1) = 1, Max(5, 1) = 5, Min(5, 3) = 3, and Max(1, 3) = 3 is
            // the median. No swaps are needed.
            return Mathf.Max(Mathf.Min(a, b), Mathf.Min(Mathf.Max(a, b), c));
        }

        public static float Median(float a, float b, float c, float d)
        {
            // After these four compare-swaps, a holds the minimum and d the maximum. b and c are
            // the two middle values, in either order, so their mean is the even-count median.
            Sort(ref a, ref b); Sort(ref c, ref d); Sort(ref a, ref c); Sort(ref b, ref d);
            return (b + c) * 0.5f;
        }

        public static float Median(float a, float b, float c, float d, float e)
        {
            // After these swaps a <= d and b <= e. Max(a, b) and Min(d, e) are then the two middle
            // values of those four. Their median with c is the median of all five, because one
            // value below it and one above it have been removed.
            Sort(ref a, ref d); Sort(ref b, ref e);
            return Median(Mathf.Max(a, b), c, Mathf.Min(d, e));
        }

        public static float Median(float a, float b, float c, float d, float e, float f, float g)
        {
            // With each triple sorted, the smallest and largest of the six values other than d are
            // Min(a, e) and Max(c, g), and both are dropped. The five values that remain,
            // including d, have the same median as all seven.
            Sort(ref a, ref b, ref c); Sort(ref e, ref f, ref g);
            return Median(Mathf.Min(b, f), Mathf.Min(c, g), d, Mathf.Max(a, e), Mathf.Max(b, f));
        }

        // Sorting Helpers
        public static int[] CreateSortedIndex<T>(T[] items, Func<T, int> func)
        {
            // Sorts positions, not items. The result lists indices of `items` in ascending order
            // of func(item), and `items` itself is left unchanged. Array.Sort does not preserve
            // the order of items with equal keys.
            var sorted_index = new int[items.Length];
            for (int i = 0; i < sorted_index.Length; i++) sorted_index[i] = i;
            Array.Sort(sorted_index, (x, y) => func(items[x]) - func(items[y]));

            return sorted_index;
        }

        /// <summary>
        /// Insertion sort over indices. Items with equal keys keep their original relative order,
        /// which Array.Sort does not promise. It takes quadratic time and calls func again on every
        /// comparison.
        /// </summary>
        public static int[] CreateSortedIndexStable<T>(T[] items, Func<T, int> func)
        {
            var sorted_index = new int[items.Length];
            for (int i = 0; i < sorted_index.Length; i++) sorted_index[i] = i;

            for (int i = 1; i < items.Length; i++)
            {
                int item = sorted_index[i];
                int lid = func(items[item]);
                int j = i;
                // The strict `>` stops at an equal key, so an index is never moved ahead of an
                // earlier index that has the same key.
                while (j > 0 && func(items[sorted_index[j - 1]]) > lid)
                {
                    sorted_index[j] = sorted_index[j - 1];
                    j--;
                }
                sorted_index[j] = item;
            }

            return sorted_index;
        }
        
        /// <summary>
        /// Values of t outside 0..t0 extrapolate beyond a..b. Example: Lerp(10, 20, 5, 10) = 10 +
        /// 0.5 * 10 = 15.
        /// </summary>
        public static float Lerp(float a, float b, float t, float t0)
        {
            // t from 0..t0, and outputs from a..b
            return a + (t / t0) * (b - a);
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t, float t0)
        {
            // Vector form of the float Lerp above, with t scaled by t0 in the same way.
            return a + (b - a) * (t / t0);
        }

        public static float EaseLinear(float time, float from, float to, float duration)
        {
            // Example: time 1 of duration 2, from 10, to 4 gives 4 * 1 / 2 + 10 = 12.
            return (to * time / duration + from);
        }

        public static float EaseExpoOut(float time, float from, float to, float duration)
        {
            // The special case at the end gives exactly from + to. The formula on its own stops at
            // to * (1 - 2^-10) + from.
            return (time == duration) ? from + to : to * (-(float) System.Math.Pow(2, -10d * time / duration) + 1) + from;
        }

        public static float EaseExpoIn(float time, float from, float to, float duration)
        {
            // At time 0 the formula would give from + to * 2^-10, so that case returns from
            // exactly.
            return (time == 0) ? from : to * (float) System.Math.Pow(2, 10d * (time / duration - 1d)) + from;
        }

        public static float EaseExpoInOut(float time, float from, float to, float duration)
        {
            if (time == 0)
            {
                return from;
            }
            else if (time == duration)
            {
                return from + to;
            }
            else if ((time = time / (duration / 2)) < 1)
            {
                return to / 2 * (float) System.Math.Pow(2, 10d * (time - 1d)) + from;
            }

            // The pre-decrement moves the second half back to 0..1, and the result rises from from
            // + to/2 to from + to.
            return to / 2 * (-(float)System.Math.Pow(2, -10d * --time) + 2) + from;
        }

        public static float EaseExpoOutIn(float time, float from, float to, float duration)
        {
            // Time is doubled so each half plays a full curve. Example with duration 1 at time
            // 0.75: EaseExpoIn runs at 0.5 from from + to/2 over the second half of the change.
            return (time < duration / 2)
                ? EaseExpoOut(time * 2, from, to / 2, duration)
                : EaseExpoIn((time * 2) - duration, (from + to / 2), to / 2, duration);
        }

        public static float EaseCircOut(float time, float from, float to, float duration)
        {
            // Time is reassigned to time/duration - 1, which runs from -1 to 0. sqrt(1 - x²)
            // therefore climbs from 0 to 1 along a quarter circle.
            return to * (float) System.Math.Sqrt(1 - (time = time / duration - 1) * time) + from;
        }

        public static float EaseCircIn(float time, float from, float to, float duration)
        {
            // The quarter circle is mirrored: 1 - sqrt(1 - x²) runs from 0 to 1 with slope rising
            // toward the end.
            return -to * ((float) System.Math.Sqrt(1 - (time = time / duration) * time) - 1) + from;
        }

        public static float EaseCircInOut(float time, float from, float to, float duration)
        {
            // As in the other InOut methods, time is rescaled to 0..2 and values below 1 take the
            // first half.
            if ((time = time / (duration / 2)) < 1)
            {
                return -to / 2 * ((float)System.Math.Sqrt(1 - time * time) - 1) + from;
            }
            else
            {
                // `time -= 2` moves the second half to -2..0 of the rescaled scale, so the
                // mirrored circle ends at from + to.
                return to / 2 * ((float)System.Math.Sqrt(1 - (time -= 2) * time) + 1) + from;
            }
        }

        public static float EaseCircOutIn(float time, float from, float to, float duration)
        {
            return (time < duration / 2)
                ? EaseCircOut(time * 2, from, to / 2, duration)
                : EaseCircIn((time * 2) - duration, from + to / 2, to / 2, duration);
        }

        public static float EaseQuadOut(float time, float from, float to, float duration)
        {
            // With x = time/duration, -x(x - 2) = 2x - x², which is 0 at x = 0 and 1 at x = 1 with
            // zero slope at the end.
            return -to * (time /= duration) * (time - 2) + from;
        }

        public static float EaseQuadIn(float time, float from, float to, float duration)
        {
            // x² at x = time/duration. Example: halfway gives from + to/4.
            return to * (time /= duration) * time + from;
        }

        public static float EaseQuadInOut(float time, float from, float to, float duration)
        {
            if ((time = time / (duration / 2)) < 1)
            {
                return to / 2 * time * time + from;
            }
            else
            {
                // After the pre-decrement x runs 0..1, and -(x(x - 2) - 1)/2 runs from 1/2 to 1,
                // so the total rises from from + to/2 to from + to.
                return -to / 2 * ((--time) * (time - 2) - 1) + from;
            }
        }

        public static float EaseQuadOutIn(float time, float from, float to, float duration)
        {
            return (time < duration / 2) 
                ? EaseQuadOut(time * 2, from, to / 2, duration) 
                : EaseQuadIn((time * 2) - duration, from + to / 2, to / 2, duration);
        }

        public static float EaseSineOut(float time, float from, float to, float duration)
        {
            // Quarter sine wave: sin(0) = 0 at the start and sin(π/2) = 1 at time = duration.
            return to * (float) System.Math.Sin(time / duration * (System.Math.PI / 2)) + from;
        }

        public static float EaseSineIn(float time, float from, float to, float duration)
        {
            // At time 0, cos = 1 cancels the `+ to`; at the end cos(π/2) = 0 leaves from + to.
            return -to * (float) System.Math.Cos(time / duration * (System.Math.PI / 2)) + to + from;
        }

        public static float EaseSineInOut(float time, float from, float to, float duration)
        {
            if ((time = time / (duration / 2)) < 1)
            {
                return -to / 2 * ((float) System.Math.Cos(System.Math.PI * time / 2) - 1) + from;
            }
            // Sine plus to/2 keeps the second half rising from from+to/2 up to from+to.
            return (to / 2 * (float) System.Math.Sin(System.Math.PI * (--time) / 2)) + to / 2 + from;
        }

        public static float EaseSineOutIn(float time, float from, float to, float duration)
        {
            return (time < duration / 2) 
                ? EaseSineOut(time * 2, from, to / 2, duration)
                : EaseSineIn((time * 2) - duration, from + to / 2, to / 2, duration);
        }

        public static float EaseCubicOut(float time, float from, float to, float duration)
        {
            // With x = time/duration - 1 running -1..0, x³ + 1 runs 0..1.
            return to * ((time = time / duration - 1) * time * time + 1) + from;
        }

        public static float EaseCubicIn(float time, float from, float to, float duration)
        {
            return to * (time /= duration) * time * time + from;
        }

        public static float EaseCubicInOut(float time, float from, float to, float duration)
        {
            // In the first half, x³ on the rescaled time reaches 1 at the midpoint, giving from +
            // to/2.
            if ((time = time / (duration / 2)) < 1)
            {
                return to / 2 * time * time * time + from;
            }
            else
            {
                // The second half shifts time to -1..0; x³ + 2 then runs 1..2, and times to/2
                // reaches from + to.
                return to / 2 * ((time -= 2) * time * time + 2) + from;
            }
        }

        public static float CubicEaseOutIn(float time, float from, float to, float duration)
        {
            // Same half-and-half composition as the other OutIn methods, using the cubic curves.
            return (time < duration / 2)
                ? EaseCubicOut(time * 2, from, to / 2, duration)
                : EaseCubicIn((time * 2) - duration, from + to / 2, to / 2, duration);
        }

        public static float EaseQuartOut(float time, float from, float to, float duration)
        {
            // With x running -1..0, -(x⁴ - 1) runs 0..1.
            return -to * ((time = time / duration - 1) * time * time * time - 1) + from;
        }

        public static float EaseQuartIn(float time, float from, float to, float duration)
        {
            // x⁴ at x = time/duration.
            return to * (time /= duration) * time * time * time + from;
        }

        public static float EaseQuartInOut(float time, float from, float to, float duration)
        {
            // Quartic version of the InOut split: the first half ends at from + to/2, and the
            // second half shifts time by 2 and uses -(x⁴ - 2) to finish at from + to.
            if ((time = time / (duration / 2)) < 1)
            {
                return to / 2 * time * time * time * time + from;
            }
            else
            {
                return -to / 2 * ((time -= 2) * time * time * time - 2) + from;
            }
        }

        public static float EaseQuartOutIn(float time, float from, float to, float duration)
        {
            // Written with if/else, but it behaves like the ternary OutIn methods.
            if (time < duration / 2)
                return EaseQuartOut(time * 2, from, to / 2, duration);
            else
                return EaseQuartIn((time * 2) - duration, from + to / 2, to / 2, duration);
        }

        public static float EaseQuintOut(float time, float from, float to, float duration)
        {
            // With x running -1..0, x⁵ + 1 runs 0..1.
            return to * ((time = time / duration - 1) * time * time * time * time + 1) + from;
        }

        public static float EaseQuintIn(float time, float from, float to, float duration)
        {
            // x⁵ at x = time/duration.
            return to * (time /= duration) * time * time * time * time + from;
        }

        public static float EaseQuintInOut(float time, float from, float to, float duration)
        {
            // As for the cubic case: the first half reaches from + to/2, and x⁵ + 2 on time
            // shifted by 2 finishes at from + to.
            if ((time = time / (duration / 2)) < 1)
            {
                return to / 2 * time * time * time * time * time + from;
            }
            else
            {
                return to / 2 * ((time -= 2) * time * time * time * time + 2) + from;
            }
        }

        public static float EaseQuintOutIn(float time, float from, float to, float duration)
        {
            return (time < duration / 2)
                ? EaseQuintOut(time * 2, from, to / 2, duration)
                : EaseQuintIn((time * 2) - duration, from + to / 2, to / 2, duration);
        }

        public static float EaseElasticOut(float time, float from, float to, float duration)
        {
            // Time is normalised to 0..1 here. The end case returns from + to exactly, because the
            // decaying oscillation only approaches it.
            if ((time = time / duration) == 1)
            {
                return from + to;
            }
            // p is the oscillation period in time units and s a quarter-period phase shift. The
            // sine argument multiplies the normalised time back by duration so that both are on
            // the same scale.
            var p = duration * 0.3f;
            var s = p/4;
            return (to * (float) System.Math.Pow(2, -10d * time) * (float) System.Math.Sin((time * duration - s) * (2 * (float)System.Math.PI) / p) + to + from);
        }

        public static float EaseElasticIn(float time, float from, float to, float duration)
        {
            if ((time = time / duration) == 1)
            {
                return from + to;
            }
            var p = duration * 0.3f;
            var s = p / 4;
            // The pre-decrement turns the normalised time into -1..0, so 2^(10t) grows toward the
            // end and the wave overshoots just before finishing. The same shifted time also feeds
            // the sine.
            return -(to * (float)System.Math.Pow(2, 10d * --time) * (float)System.Math.Sin((time * duration - s) * (2 * (float)System.Math.PI) / p)) + from;
        }

        public static float EaseElasticInOut(float time, float from, float to, float duration)
        {
            // Time is rescaled to 0..2, and exactly 2 ends on from + to.
            if ((time = time / (duration / 2)) == 2)
            {
                return from + to;
            }
            // This variant uses a longer period of 0.45 * duration.
            var p = duration * (0.3f * 1.5f);
            var s = p / 4;

            if (time < 1)
            {
                // First half: growing oscillation at half amplitude, ending near from.
                return -0.5f * (to * (float)System.Math.Pow(2, 10d * --time) * (float)System.Math.Sin((time * duration - s) * (2 * (float)System.Math.PI) / p)) + from;
            }
            // Second half: decaying oscillation at half amplitude around from + to.
            return to * (float)System.Math.Pow(2, -10d * --time) * (float)System.Math.Sin((time * duration - s) * (2 * (float)System.Math.PI) / p) * 0.5f + to + from;
        }

        public static float EaseElasticOutIn(float time, float from, float to, float duration)
        {
            return (time < duration / 2)
                ? EaseElasticOut(time * 2, from, to / 2, duration)
                : EaseElasticIn((time * 2) - duration, from + to / 2, to / 2, duration);
        }

        public static float EaseBounceOut(float time, float from, float to, float duration)
        {
            // Four parabolic arcs, with breakpoints at 1, 2 and 2.5 over 2.75 of the normalised
            // time. Since 7.5625 = 2.75², the first arc reaches exactly from + to at its
            // breakpoint.
            if ((time = time / duration) < (1 / 2.75f))
            {
                return to * (7.5625f * time * time) + from;
            } 
            else if (time < 2 / 2.75f)
            {
                // Each later arc is centred inside its segment. Its bottom sits at 0.75, 0.9375 or
                // 0.984375 of the change, so each bounce is lower than the one before.
                return to * (7.5625f * (time -= 1.5f / 2.75f) * time + 0.75f) + from;
            }
            else if (time < 2.5f / 2.75f)
            {
                return to * (7.5625f * (time -= (2.25f / 2.75f)) * time + 0.9375f) + from;
            }
            // Example at time = duration: 1 - 2.625/2.75 ≈ 0.04545, and 7.5625 * 0.04545² =
            // 0.015625. Adding 0.984375 gives exactly 1, so the result is from + to.
            return to * (7.5625f * (time -= (2.625f / 2.75f)) * time + 0.984375f) + from;
        }

        public static float EaseBounceIn(float time, float from, float to, float duration)
        {
            // Bounce-in is bounce-out played backwards in time and flipped in value. It is
            // evaluated with from 0, and from is added at the end.
            return to - EaseBounceOut(duration - time, 0, to, duration) + from;
        }

        public static float EaseBounceInOut(float time, float from, float to, float duration)
        {
            // Each half uses the full change with from 0 and is then scaled by 0.5. The second
            // half is lifted by to/2, so the halves meet at from + to/2.
            return (time < duration / 2)
                ? EaseBounceIn(time * 2, 0, to, duration) * 0.5f + from
                : EaseBounceOut(time * 2 - duration, 0, to, duration) * 0.5f + to * 0.5f + from;
        }

        public static float EaseBounceOutIn(float time, float from, float to, float duration)
        {
            return (time < duration / 2)
                ? EaseBounceOut(time * 2, from, to / 2, duration)
                : EaseBounceIn((time * 2) - duration, from + to / 2, to / 2, duration);
        }

        public static float EaseBackOut(float time, float from, float to, float duration)
        {
            // s sets how far the curve overshoots past from + to before it settles.
            var s = 1.70158f;
            return to * ((time = time / duration - 1) * time * ((s + 1) * time + s) + 1) + from;
        }

        public static float EaseBackIn(float time, float from, float to, float duration)
        {
            var s = 1.70158f;
            // The (s + 1)x - s factor is negative while x < s/(s + 1), so the value first dips
            // below from and then rises to from + to.
            return to * (time /= duration) * time * ((s + 1) * time - s) + from;
        }

        public static float EaseBackInOut(float time, float from, float to, float duration)
        {
            var s = 1.70158f;
            if ((time = time / (duration / 2)) < 1)
            {
                // s is multiplied by 1.525 inside the expression to give a stronger overshoot for
                // InOut. Only one branch runs per call, so it is scaled once.
                return to / 2 * (time * time * (((s *= (1.525f)) + 1) * time - s)) + from;
            }
            return to / 2 * ((time -= 2) * time * (((s *= (1.525f)) + 1) * time + s) + 2) + from;
        }

        public static float EaseBackOutIn(float time, float from, float to, float duration)
        {
            return (time < duration / 2) 
                ? EaseBackOut(time * 2, from, to / 2, duration)
                : EaseBackIn((time * 2) - duration, from + to / 2, to / 2, duration);
        }


        public static Vector3 ProjectVectorToPlane(Vector3 vector, Vector3 planeNormal)
        {
            // Removes the component of vector along the normal. Dividing by sqrMagnitude means
            // planeNormal need not have unit length.
            return vector - Vector3.Dot(planeNormal, vector) / planeNormal.sqrMagnitude * planeNormal;
        }

        public static Vector2 Slerp(Vector2 a, Vector2 b, float t)
        {
            var a_mag = a.magnitude;
            var b_mag = b.magnitude;
            // dot is the cosine of the angle between a and b, and alpha is that angle.
            var dot = Vector2.Dot(a, b) / (a_mag * b_mag);
            var sin = Mathf.Sqrt(1 - dot * dot);
            var alpha = Mathf.Acos(dot);
            // Directions are interpolated on the circle with the sin((1 - t)α)/sin α and
            // sin(tα)/sin α weights. The length is interpolated linearly between |a| and |b|
            // through Lerp with t0 = 1.
            return (a / a_mag * Mathf.Sin((1 - t) * alpha) / sin + b / b_mag * Mathf.Sin(t * alpha) / sin) * AllafenMath.Lerp(a_mag,b_mag,t,1);
        }

        public static Vector2 RotateVector(Vector2 v, float amountAngles)
        {
            // Angle is in degrees and turns counter-clockwise. Example: (1, 0) turned by 90 gives
            // about (0, 1).
            float rad = amountAngles / 180 * 3.14159f;
            float cos = Mathf.Cos(rad);
            float sin = Mathf.Sin(rad);
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }

        public static bool IntersectionTestRects(Rect r1, Rect r2)
        {
            // Comparisons are inclusive, so rects that only share an edge count as intersecting.
            return r1.xMin <= r2.xMax && r2.xMin <= r1.xMax && r1.yMin <= r2.yMax && r2.yMin <= r1.yMax;
        }

        public static bool IntersectionGetRects(Rect r0, Rect r1, out Rect result)
        {
            float l = Mathf.Max(r0.x, r1.x);
            float d = Mathf.Max(r0.y, r1.y);
            float r = Mathf.Min(r0.x + r0.width, r1.x + r1.width);
            float u = Mathf.Min(r0.y + r0.height, r1.y + r1.height);
            // The overlap spans the larger of the mins to the smaller of the maxes on each axis.
            // Touching rects pass with zero width or height and return true; on a miss, result is
            // set to an all-zero rect.
            if (r < l || u < d)
            {
                result = new Rect(0, 0, 0, 0);
                return false;
            }
            else
            {
                result = new Rect(l, d, r - l, u - d);
                return true;
            }
        }

        /// <summary>
        /// Returns the clamped position along segment AB as a 0..1 fraction, not a point. Example:
        /// A = (0,0,0), B = (10,0,0), P = (5,3,0) gives 0.5; P = (15,0,0) gives 1.
        /// </summary>
        public static float ClosestPointToLine(Vector3 A, Vector3 B, Vector3 P)
        {
            var AB = B - A;
            var AP = P - A;
            var dot = Vector3.Dot(AP, AB) / Vector3.Dot(AB, AB);
            dot = Mathf.Min(dot, 1);
            dot = Mathf.Max(dot, 0);

            return dot;
        }

        public static Vector2 ClosestPointToRect(Rect rect, Vector2 point)
        {
            // bounds on the maximum and minimum values
            return VectorExt.Min(VectorExt.Max(point, new Vector2(rect.xMin, rect.yMin)), new Vector2(rect.xMax, rect.yMax));
        }

        public static Vector3 ClosestPointToBounds(Bounds b, Vector3 point)
        {
            // Clamps each axis of the point into the box; an inside point is returned unchanged.
            return VectorExt.Max(VectorExt.Min(point, b.max), b.min);
        }

        public static float DistBoundsPoint(Bounds b, Vector3 p)
        {
            return Mathf.Sqrt(DistBoundsPointSq(b, p));
        }

        /// <summary>
        /// Private extension method; gives 0 for points inside the bounds. Outside points are
        /// clamped to the box and the squared gap is returned, which DistBoundsPoint turns into a
        /// distance.
        /// </summary>
        static float DistBoundsPointSq(this Bounds b, Vector3 p)
        {
            if (b.Contains(p)) return 0;
            Vector3 a = p;
            a = VectorExt.Max(a, b.center - b.extents);
            a = VectorExt.Min(a, b.center + b.extents);
            return (a - p).sqrMagnitude;
        }

      
        
        public static float DistLinePoint(Vector2 A, Vector2 B, Vector2 P)
        {
          
            // https://www.gamedev.net/forums/topic/614681-finding-closest-point-on-a-line/
            var AB = B - A;
            var AP = P - A;
            var dot = Vector2.Dot(AP, AB) / Vector2.Dot(AB, AB);
            dot = Mathf.Min(dot, 1);
            dot = Mathf.Max(dot, 0);
            // C is the nearest point on the segment, so the result is the distance to the segment
            // and not to the infinite line. Past either end it is the distance to that end.
            Vector2 C = A + (B - A) * dot;

            return (P - C).magnitude;
        }

        /// <summary>
        /// Gives 0 for points inside the rect, because ClosestPointToRect returns them unchanged.
        /// </summary>
        public static float DistRectPoint(Rect rect, Vector2 point)
        {
            // https://stackoverflow.com/questions/5254838/calculating-distance-between-a-point-and-a-rectangular-box-nearest-point
            return (point - ClosestPointToRect(rect, point)).magnitude;
        }

        // pseudo-random number generator 
        // %return: float pseudo-random number n,  0.0<=n<1.0
        public static float NextFloat(ref uint seed)
        {
            // In C#, `*` binds before `&`, and `&` before `^`. This line therefore XORs into the
            // high 16 bits a product taken from the low 16 bits. Uint multiplication wraps.
            seed = seed ^ (seed & 0xffff) * 608135816 & 0xffff0000;
            // This line folds a product taken from the high 16 bits back into the low 16 bits. The
            // updated seed is written back to the caller.
            seed = seed ^ (seed >> 16) * 2242054355 >> 16 & 0xffff;
            // Scales the full uint range into the unit interval.
            return (float)seed * 2.3283064e-10f;
        }

        public static float NextFloat(ref uint seed, float min, float max)
        {
            // Maps the unit value linearly onto min..max; each call also advances the caller's
            // seed.
            return NextFloat(ref seed) * (max - min) + min;
        }

        public static RaycastHit? RaycastPlane(Ray ray, Vector3 planePosition, Vector3 planeNormal)
        {
            // Solves for the ray parameter where it meets the plane. A negative value means the
            // plane is behind the origin, and null is returned.
            float rayLength = Vector3.Dot(planePosition - ray.origin, planeNormal) / Vector3.Dot(ray.direction, planeNormal);
            if (rayLength >= 0)
            {
                // direction may not have unit length, so the parameter is multiplied by its
                // magnitude to get a true distance.
                return new RaycastHit()
                {
                    distance = rayLength * ray.direction.magnitude,
                    point = ray.origin + ray.direction * rayLength,
                    normal = planeNormal
                };
            }
            else
            {
                return null;
            }
        }
    
        public static RaycastHit? RaycastSphere(Ray ray, Vector3 spherePosition, float sphereRadius, bool hitOutside, bool hitInside)
        {
            // With both flags off no hit can be reported, so the intersection is never computed.
            if (!hitOutside && !hitInside)
                return null;

            // The coefficients of |origin + t*direction - centre|² = r², a quadratic in t. A
            // negative discriminant means the ray's line misses the sphere.
            float a = ray.direction.sqrMagnitude;
            float b = 2 * Vector3.Dot(ray.origin - spherePosition, ray.direction);
            float c = (spherePosition - ray.origin).sqrMagnitude - (sphereRadius * sphereRadius);
            float discriminant = b * b - 4 * a * c;
            if (discriminant >= 0)
            {
                float d = Mathf.Sqrt(discriminant);
                // Since a > 0 and d >= 0, t0 <= t1: t0 is the entry point and t1 the exit point
                // along the ray.
                float t0 = -(b + d) / (2 * a);
                float t1 = (d - b) / (2 * a);

                // Both roots behind the origin: the sphere lies entirely behind the ray.
                if (t0 < 0 && t1 < 0)
                {
                    return null;
                }
                else if (t0 < 0 && t1 > 0)
                {
                    if (hitInside)
                    {
                        float rayDistance = t1 * ray.direction.magnitude;
                        Vector3 point = ray.origin + ray.direction * t1;
                        Vector3 normal = (point - spherePosition).normalized;
                        return new RaycastHit() { distance = rayDistance, point = point, normal = normal };
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (t0 > 0 && t1 > 0)
                {
                    if (hitOutside)
                    {
                        float rayDistance = t0 * ray.direction.magnitude;
                        Vector3 point = ray.origin + ray.direction * t0;
                        Vector3 normal = (point - spherePosition).normalized;
                        return new RaycastHit() { distance = rayDistance, point = point, normal = normal };
                    }
                    else if (hitInside)
                    {
                        float rayDistance = t1 * ray.direction.magnitude;
                        Vector3 point = ray.origin + ray.direction * t1;
                        Vector3 normal = (point - spherePosition).normalized;
                        return new RaycastHit() { distance = rayDistance, point = point, normal = normal };
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // Roots exactly at zero, such as an origin lying on the surface, end up here.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public static RaycastHit? RaycastBounds(Ray ray, Bounds bounds, bool hitOutside, bool hitInside)
        {
            // An origin inside the box cannot produce an outside hit. When both flags are on for
            // an outside origin, only faces hit from outside are tested.
            if (hitOutside && bounds.Contains(ray.origin))
                hitOutside = false;
            else if (hitOutside && hitInside)
                hitInside = false;

            Vector3? rayHit = null;
            Vector3? rayHitNormal = null;
            bool rayHitSomething = false;

            {
                // The point where the ray meets the plane of the +z face, given in that face's x
                // and y.
                Vector2 crossPos = VectorExt._xy(ray.origin) + VectorExt._xy(ray.direction) * (bounds.max.z - ray.origin.z) / ray.direction.z;

                // Three checks follow: the face plane must lie ahead of the origin, the ray must
                // travel toward the face from the allowed side (inward for outside hits, outward
                // for inside hits), and the crossing must fall within the face rectangle.
                if ((bounds.max.z - ray.origin.z) * ray.direction.z >= 0)
                if (hitOutside && ray.direction.z < 0 || hitInside && ray.direction.z > 0)
                    if (VectorExt.IsInRect(crossPos, new Rect(bounds.min.x, bounds.min.y, bounds.size.x, bounds.size.y)))
                    {
                        rayHit = new Vector3(crossPos.x, crossPos.y, bounds.max.z);
                        rayHitNormal = new Vector3(0, 0, 1);
                    }
            }

            if (!rayHitSomething)
            {
                // The same three checks for the -z face, with the direction signs reversed.
                Vector2 crossPos = VectorExt._xy(ray.origin) + VectorExt._xy(ray.direction) * (bounds.min.z - ray.origin.z) / ray.direction.z;

                if ((bounds.min.z - ray.origin.z) * ray.direction.z >= 0)
                if (hitOutside && ray.direction.z > 0 || hitInside && ray.direction.z < 0)
                    if (VectorExt.IsInRect(crossPos, new Rect(bounds.min.x, bounds.min.y, bounds.size.x, bounds.size.y)))
                    {
                        rayHit = new Vector3(crossPos.x, crossPos.y, bounds.min.z);
                        rayHitNormal = new Vector3(0, 0, -1);
                    }
            }

            if (!rayHitSomething)
            {
                // Faces normal to y: the crossing is expressed in x and z and checked against the
                // box's x/z rectangle.
                Vector2 crossPos = VectorExt._xz(ray.origin) + VectorExt._xz(ray.direction) * (bounds.max.y - ray.origin.y) / ray.direction.y;

                if ((bounds.max.y - ray.origin.y) * ray.direction.y >= 0)
                if (hitOutside && ray.direction.y < 0 || hitInside && ray.direction.y > 0)
                    if (VectorExt.IsInRect(crossPos, new Rect(bounds.min.x, bounds.min.z, bounds.size.x, bounds.size.z)))
                    {
                        rayHit = new Vector3(crossPos.x, bounds.max.y, crossPos.y);
                        rayHitNormal = new Vector3(0, 1, 0);
                    }
            }

            if (!rayHitSomething)
            {
                Vector2 crossPos = VectorExt._xz(ray.origin) + VectorExt._xz(ray.direction) * (bounds.min.y - ray.origin.y) / ray.direction.y;

                if ((bounds.min.y - ray.origin.y) * ray.direction.y >= 0)
                if (hitOutside && ray.direction.y > 0 || hitInside && ray.direction.y < 0)
                    if (VectorExt.IsInRect(crossPos, new Rect(bounds.min.x, bounds.min.z, bounds.size.x, bounds.size.z)))
                    {
                        rayHit = new Vector3(crossPos.x, bounds.min.y, crossPos.y);
                        rayHitNormal = new Vector3(0, -1, 0);
                    }
            }

            if (!rayHitSomething)
            {
                // Faces normal to x use the y and z coordinates of the crossing.
                Vector2 crossPos = VectorExt._yz(ray.origin) + VectorExt._yz(ray.direction) * (bounds.max.x - ray.origin.x) / ray.direction.x;

                if ((bounds.max.x - ray.origin.x) * ray.direction.x >= 0)
                if (hitOutside && ray.direction.x < 0 || hitInside && ray.direction.x > 0)
                    if (VectorExt.IsInRect(crossPos, new Rect(bounds.min.y, bounds.min.z, bounds.size.y, bounds.size.z)))
                    {
                        rayHit = new Vector3(bounds.max.x, crossPos.x, crossPos.y);
                        rayHitNormal = new Vector3(1, 0, 0);
                    }
            }

            if (!rayHitSomething)
            {
                Vector2 crossPos = VectorExt._yz(ray.origin) + VectorExt._yz(ray.direction) * (bounds.min.x - ray.origin.x) / ray.direction.x;

                if ((bounds.min.x - ray.origin.x) * ray.direction.x >= 0)
                if (hitOutside && ray.direction.x > 0 || hitInside && ray.direction.x < 0)
                    if (VectorExt.IsInRect(crossPos, new Rect(bounds.min.y, bounds.min.z, bounds.size.y, bounds.size.z)))
                    {
                        rayHit = new Vector3(bounds.min.x, crossPos.x, crossPos.y);
                        rayHitNormal = new Vector3(-1, 0, 0);
                    }
            }

            // The distance is measured from the origin to the chosen point and does not depend on
            // the length of direction.
            if (rayHit.HasValue && rayHitNormal.HasValue)
            {
                var rayHitValue = new RaycastHit()
                {
                    point = rayHit.Value,
                    normal = rayHitNormal.Value,
                    distance = (rayHit.Value - ray.origin).magnitude
                };

                return rayHitValue;
            }
            else
            {
                return null;
            }
        }
    }

}
