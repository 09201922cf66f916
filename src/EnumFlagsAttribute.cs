/*
 * Holds no data; it only tags a field so Unity can match it to a property drawer for this type.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
    #region Public Methods

    public EnumFlagsAttribute()
    {
    }

    #endregion
}
