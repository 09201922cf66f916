using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A small card showing a fighter a package can give, with a shard mark when it gives shards.
/// </summary>
public class CardPreview : MonoBehaviour
{
    public Image wrestlerImage;
    public Image shardImage;
}
