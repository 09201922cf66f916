/*
 * Produces random indices in [0,maxValue) that never equal the previous result. It keeps the
 * following value computed in advance so callers can peek at it. Both lastValue and _nextValue use
 * -1 to mean nothing has been drawn yet.
 */
using System;
using UnityEngine;

public class RandomNoRepeat
{
    #region Properties

    public int lastValue { get; private set; }
    public int maxValue { get; private set; }

    #endregion

    #region Fields

    int _nextValue;

    #endregion

    #region Constructors

    public RandomNoRepeat(int maxValue)
    {
        _nextValue = -1;
        lastValue = -1;
        this.maxValue = maxValue;
    }

    #endregion

    #region Public Methods

    public void Reset()
    {
        // Only lastValue is cleared; a pending _nextValue stays and is returned by the next
        // GetNextValue.
        lastValue = -1;
    }

    public int GetNextValue()
    {
        // If we only have 1 range in value then the value will never change so return 0;
        if (maxValue == 1)
        {
            // With a single possible value this returns 0 and leaves lastValue and _nextValue
            // untouched.
            return 0;
        }

        // If the next value has not been calculated yet then calculate it
        if (_nextValue == -1)
        {
            _nextValue = CalculateNextValue();
        }

        // Use next value and calculate the one after it
        lastValue = _nextValue;
        _nextValue = CalculateNextValue();

        return lastValue;
    }

    public int PeekNextValue()
    {
        // This recomputes when the pending value matches lastValue, as happens after SetLastValue
        // was given that value.
        if (_nextValue == -1 || _nextValue == lastValue)
        {
            _nextValue = CalculateNextValue();
        }

        return _nextValue;
    }

    public void SetLastValue(int value)
    {
        // -1 is accepted so the history can be cleared.
        if (value < -1 || value >= maxValue)
        {
            throw new ArgumentException("Value must be between -1 and " + maxValue);
        }

        lastValue = value;
    }

    public void SetNextValue(int value)
    {
        if (value < -1 || value >= maxValue)
        {
            throw new ArgumentException("Value must be between -1 and " + maxValue);
        }

        _nextValue = value;
    }

    #endregion

    #region Private Methods

    int CalculateNextValue()
    {
        int range;

        if (lastValue == -1)
        {
            range = maxValue;

        }
        else
        {
            range = (maxValue) - 1;
        }

        // The draw covers one slot fewer than maxValue, and results at or above lastValue shift up
        // by one to skip it. For example, with maxValue 5 and lastValue 2, draws 0 to 3 map to 0,
        // 1, 3 and 4.
        int retVal = UnityEngine.Random.Range(0, range);

        if (lastValue != -1 && retVal >= lastValue)
        {
            retVal++;
        }

        return retVal;
    }

    #endregion
}
