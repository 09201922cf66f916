using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One coin (or gem, token…) of a currency burst: it pops out from where it was placed to its
/// burst offset, then flies to the destination along a curve and goes back to its pool.
/// </summary>
public class FloatingCurrency : MonoBehaviour
{
    public enum FloatingCurrencyType
    {
        Cash,
        Gold,
        EventToken,
        PerkPoint,
        Shard
    }

    private const float BURST_DURATION = 0.25f;
    private const float FLY_DURATION = 0.55f;

    public FloatingCurrencyType currencyType;
    // Set by the burst that made it: where it pops to, how long it waits first, the curve's
    // control points (none: a straight line) and the depth it travels at.
    public Vector3 burstOffset;
    public float delay;
    public List<Vector3> bezierPoints;
    public float z;

    // Set by the burst; called once on arrival.
    public Action OnArrived;

    public void Animate(Vector3 destination)
    {
        StartCoroutine(AnimateRoutine(destination));
    }

    private IEnumerator AnimateRoutine(Vector3 destination)
    {
        Vector3 start = transform.position;
        start.z = z;
        destination.z = z;
        transform.position = start;
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        Vector3 burst = start + burstOffset;
        for (float t = 0f; t < BURST_DURATION; t += Time.deltaTime)
        {
            float k = t / BURST_DURATION;
            transform.position = Vector3.Lerp(start, burst, 1f - (1f - k) * (1f - k));
            yield return null;
        }

        var points = new List<Vector3> { burst };
        if (bezierPoints != null)
        {
            points.AddRange(bezierPoints);
        }
        points.Add(destination);
        for (float t = 0f; t < FLY_DURATION; t += Time.deltaTime)
        {
            // Eases in, so it speeds up toward the counter.
            float k = t / FLY_DURATION;
            transform.position = Bezier(points, k * k);
            yield return null;
        }
        transform.position = destination;

        Action arrived = OnArrived;
        OnArrived = null;
        if (arrived != null)
        {
            arrived();
        }
        ObjectPool.instance.Recycle(gameObject);
    }

    // De Casteljau: a point at t on the curve through the first and last points, pulled by the
    // ones between.
    private static Vector3 Bezier(List<Vector3> points, float t)
    {
        var work = new List<Vector3>(points);
        for (int n = work.Count - 1; n > 0; n--)
        {
            for (int i = 0; i < n; i++)
            {
                work[i] = Vector3.Lerp(work[i], work[i + 1], t);
            }
        }
        return work[0];
    }
}
