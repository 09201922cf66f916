using UnityEngine;

public static class Layers
{
    //the values are hardcoded because Unity's own LayerMask.NameToLayer goes through every physics layer
    public const int DEFAULT = 0;
    public const int TRANSPARENT_FX = 1;
    public const int IGNORE_RAYCAST = 2;
    public const int WATER = 4;
    public const int UI = 5;

    //pass layers you want to check for, then use this in a raycast as layerMask parameter
    public static int onlyIncluding(params int[] layers)
    {
        // Each layer index sets one bit: layers 0 and 5 give 1 | 32 = 33.
        int bitMask = 0;
        for(int i = 0; i < layers.Length; i++)
        {
            // Indices must stay within 0 to 31; the shift count is masked to five bits, so 32 sets
            // bit 0 again.
            bitMask |= (1 << layers[i]);
        }
        return bitMask;
    }

    //pass layers to be ignored
    public static int everythingBut(params int[] layers)
    {
        // Inverting the included bits gives a mask of every other layer; with no layers passed it
        // is all bits set.
        return ~onlyIncluding(layers);
    }
}
