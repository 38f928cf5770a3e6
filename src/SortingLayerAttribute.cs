/*
 * Marker attribute with no members, placed on the layerName field of SortingLayer.
 */
using UnityEngine;

class SortingLayerAttribute : PropertyAttribute
{}
