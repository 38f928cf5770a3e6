/*
 * Keeps the sorting layer and order of the Renderers on its GameObject in step with two serialized
 * fields, both in play mode and in the editor.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[ExecuteInEditMode]
public class SortingLayer : MonoBehaviour
{
    [SerializeField]
    [SortingLayerAttribute]
    private string layerName = "Default";

    [SerializeField]
    private int orderInLayer;

    private Renderer _renderer;

    public string LayerName
    {
        get
        {
            return layerName;
        }
        set
        {
            layerName = value;
            // Applies the value to every Renderer on this GameObject, not just the first one.
            foreach(Renderer r in GetComponents<Renderer>())
            {
                r.sortingLayerName = layerName;
            }
        }
    }

    public int OrderInLayer
    {
        get
        {
            return orderInLayer;
        }
        set
        {
            orderInLayer = value;
            foreach(Renderer r in GetComponents<Renderer>())
            {
                r.sortingOrder = orderInLayer;
            }
        }
    }

	void Awake()
    {
        // Pushes the serialized values through the setters so the renderers match the inspector on
        // load; OnValidate does the same after each inspector edit.
        LayerName = layerName;
        OrderInLayer = orderInLayer;
    }

	void OnValidate()
    {
        LayerName = layerName;
        OrderInLayer = orderInLayer;
    }
}
