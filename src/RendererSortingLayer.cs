/*
 * On start, copies the sorting order and sorting layer name set on this component onto the
 * object's Renderer, if it has one.
 */
using UnityEngine;

public class RendererSortingLayer : MonoBehaviour {
    public int SortLayer;
    public string SortingLayerName;

    private void Start()
    {
        Renderer r = this.gameObject.GetComponent<Renderer>();
        if (r != null)
        {
            r.sortingOrder = SortLayer;
            r.sortingLayerName = SortingLayerName;
        }

    }
}
