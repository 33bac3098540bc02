/*
 * Applies a sorting layer name and sorting order to an assigned MeshRenderer, both at startup and
 * whenever Set is called.
 */
using UnityEngine;

public class SortingLayerAndOrderSetter : MonoBehaviour
{
    [SerializeField] private MeshRenderer mesh;
    [SerializeField] private string sortingLayerName;
    [SerializeField] private int sortingOrder;

    private void Awake()
    {
        // Awake applies the inspector values; a later call to Set replaces them.
        Set(sortingLayerName, sortingOrder);
    }

    public void Set(string _sortingLayerName, int _sortingOrder)
    {
        mesh.sortingLayerName = _sortingLayerName;
        mesh.sortingOrder = _sortingOrder;
    }
}
