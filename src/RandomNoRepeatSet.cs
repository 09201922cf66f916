/*
 * Draws random indices in [0,maxValue) that avoid both the last noRepeatCount results and any
 * extra exclusions. It keeps the recent results in a first-in, first-out queue. The constructor
 * requires maxValue to be greater than noRepeatCount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomNoRepeatSet
{
    #region Properties

    /// <summary>
    /// Returns a copy of the queue, oldest value first.
    /// </summary>
    public int[] lastValues { get { return _lastValues.ToArray(); } }
    public int maxValue { get; private set; }
    public int noRepeatCount { get; private set; }

    #endregion

    #region Fields

    Queue<int> _lastValues;

    #endregion

    #region Constructors

    public RandomNoRepeatSet(int maxValue, int noRepeatCount)
    {
        if (noRepeatCount >= maxValue)
        {
            throw new ArgumentException("Must have at least " + (noRepeatCount + 1) + " values in order to not repeat any of the last " + noRepeatCount);
        }

        _lastValues = new Queue<int>(noRepeatCount);
        this.maxValue = maxValue;
        this.noRepeatCount = noRepeatCount;
    }

    #endregion

    #region Public Methods

    public int GetNextValue()
    {
        return GetNextValueExcluding(null);
    }

    public int GetNextValueExcluding(List<int> exclusions)
    {
        // Make a copy of the last values
        List<int> lastValues = new List<int>();
        lastValues.AddRange(_lastValues);

        // Add the ones we want to exclude
        if (exclusions != null)
        {
            for (int i = 0; i < exclusions.Count; i++)
            {
                if (!lastValues.Contains(exclusions[i]))
                {
                    lastValues.Add(exclusions[i]);
                }
            }
        }

        // Sort
        lastValues.Sort();

        // Calculate the range
        int range = maxValue - lastValues.Count;

        if (range <= 0)
        {
            throw new ArgumentException("Must have at least " + (lastValues.Count + 1) + " values in order to not repeat any of the last " + lastValues.Count);
        }

        // Get our random value
        int randomValue = UnityEngine.Random.Range(0, range);
        for (int i = 0; i < lastValues.Count; i++)
        {
            if (randomValue >= lastValues[i])
            {
                randomValue++;
            }
        }

        // Remove an element if we are at maximum capacity
        if (_lastValues.Count >= noRepeatCount && _lastValues.Count > 0)
        {
            _lastValues.Dequeue();
        }

        // Add the value to the queue
        _lastValues.Enqueue(randomValue);

        return randomValue;
    }

    public void SetLastValues(List<int> values)
    {
        // Cap to some reasonable size
        int count = Mathf.Min(values.Count, noRepeatCount);
        _lastValues.Clear();
        for (int i = values.Count - count; i < values.Count; i++)
        {
            _lastValues.Enqueue(values[i]);
        }
    }

    #endregion
}
