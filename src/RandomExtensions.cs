/*
 * Random helpers built on Unity's generator: normal-distribution samples, a bell-shaped value
 * around a range, and cubic and quadratic Bezier points.
 */
using System;
using UnityEngine;

public static class RandomExtensions {

    /// <summary>
    /// Uses the Marsaglia polar method. It draws points in the square [-1,1]² until one falls
    /// inside the unit circle, then scales u by sqrt(-2 ln S / S) to get a standard normal sample
    /// with mean 0 and deviation 1. The second sample, from v, is discarded.
    /// </summary>
    public static float NextGaussianDouble()
    {
        float u, v, S;

        do
        {
            u = 2f * UnityEngine.Random.value - 1f;
            v = 2f * UnityEngine.Random.value - 1f;
            S = u * u + v * v;
        }
        while (S >= 1f);

        float fac = Mathf.Sqrt(-2f * Mathf.Log(S) / S);
        return u * fac;
    }

    public static float NormalizedValue(float min, float max)
    {
        float median = (min + max) / 2f;
        // The deviation is a third of the half-width, so about 99.7% of results land within
        // [min,max], but nothing clamps them. For example, min 0 and max 10 give mean 5 and
        // deviation 5/3.
        float deviation = (max - median) / 3f;

        float val = NextGaussianDouble() * deviation + median;
        return val;
    }

    public static Vector3 BezierCubic(Vector3 start, Vector3 end, Vector3 ctrlS, Vector3 ctrlE, float t)
    {
        // This is the cubic Bernstein form in nested multiplication. At t=0 it returns start and
        // at t=1 it returns end; the control points shape the curve in between.
        return (((-start + 3 * (ctrlS - ctrlE) + end) * t + (3 * (start + ctrlE) - 6 * ctrlS)) * t + 3 * (ctrlS - start)) * t + start;
    }

    public static Vector3 BezierQuad(Vector3 start, Vector3 end, Vector3 ctrl, float t)
    {
        return (1 - t) * (1 - t) * start + 2 * t * (1 - t) * ctrl + t * t * end;
    }
}
