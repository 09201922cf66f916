using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How a burst of floating currency looks and where it goes. GameController fills in the
/// destination and parent it lacks, calls GenerateFloatingCurrency and animates the burst; the
/// callback runs once, when the last piece has arrived.
/// </summary>
public class FloatingCurrencyConfig
{
    private const string PREFAB_PATH = "Prefabs/FloatingCurrency/";
    private const int BASE_COUNT = 10;
    private const int MAX_COUNT = 60;
    private const float MAX_DELAY = 0.15f;

    public FloatingCurrency.FloatingCurrencyType type;
    public Vector3? startPosition;
    public Vector3? destination;
    public float desiredZ;
    // Scales the number of pieces: 1 gives ten, 2.5 twenty-five.
    public float relativeStrength = 1f;
    public float burstRadius = 1f;
    // Pieces sent off per frame.
    public int batchSize = 5;
    public List<Vector3> overrideBezierPoints;
    public Action callback;
    public Transform burstParent;

    public List<FloatingCurrency> currencyBurst = new List<FloatingCurrency>();

    public int EstimatedCount()
    {
        return Mathf.Clamp(Mathf.RoundToInt(BASE_COUNT * relativeStrength), 1, MAX_COUNT);
    }

    public void GenerateFloatingCurrency()
    {
        string poolName = PREFAB_PATH + type;
        if (!ObjectPool.instance.PoolExists(poolName))
        {
            ObjectPool.instance.CreatePool(poolName, poolName, 0);
        }

        currencyBurst.Clear();
        int count = EstimatedCount();
        int remaining = count;
        for (int i = 0; i < count; i++)
        {
            GameObject obj = ObjectPool.instance.Spawn(poolName);
            FloatingCurrency currency = obj.GetComponent<FloatingCurrency>();
            if (currency == null)
            {
                currency = obj.AddComponent<FloatingCurrency>();
            }
            if (burstParent != null)
            {
                obj.transform.SetParent(burstParent, false);
            }
            currency.currencyType = type;
            currency.z = desiredZ;
            float angle = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
            float radius = burstRadius * Mathf.Sqrt(UnityEngine.Random.Range(0f, 1f));
            currency.burstOffset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
            currency.delay = UnityEngine.Random.Range(0f, MAX_DELAY);
            currency.bezierPoints = overrideBezierPoints;
            currency.OnArrived = () =>
            {
                remaining--;
                if (remaining == 0 && callback != null)
                {
                    callback();
                }
            };
            currencyBurst.Add(currency);
        }
    }
}
