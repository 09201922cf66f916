/*
 * Copies an inspector-chosen sorting layer and order onto the object's MeshRenderer once in Awake;
 * inspector changes made after that take effect only on the next Awake.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class MeshRendererSortingLayer : MonoBehaviour
{

    [SerializeField, SortingLayer]
    private int _sortingLayerID;

    [SerializeField]
    private int _sortingOrder;

    private void Awake()
    {
        MeshRenderer mr = GetComponent<MeshRenderer>();

        mr.sortingLayerID = _sortingLayerID;
        mr.sortingOrder = _sortingOrder;
    }
}
