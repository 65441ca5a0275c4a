/*
 * Static Unity helpers for reparenting, setting layers recursively and destroying children.
 */
using UnityEngine;

public static class Generic
{
    /// <summary>
    /// Parents lChild to lParent with an identity local transform.
    /// </summary>
    public static void ObjectAttach(Transform lChild, Transform lParent)
    {
        lChild.parent = lParent;
        lChild.localPosition = Vector3.zero;
        lChild.localRotation = Quaternion.identity;
        lChild.localScale = Vector3.one;
    }

    public static void ForceLayer(GameObject lObject, int lLayer)
    {
        lObject.layer = lLayer;
        // Recurses depth first, so every descendant gets lLayer, not only the direct children.
        for (int i = 0; i < lObject.transform.childCount; ++i)
        {
            ForceLayer(lObject.transform.GetChild(i).gameObject, lLayer);
        }
    }

    public static void DestroyChildren(Transform lParent)
    {
        // Object.Destroy takes effect at the end of the frame, so until then the children still
        // count in childCount and stay under lParent.
        for (int i = lParent.childCount - 1; i >= 0; --i)
        {
            Object.Destroy(lParent.GetChild(i).gameObject);
        }
    }

    public static void DestroyChildren(GameObject lParent)
    {
        DestroyChildren(lParent.transform);
    }
}
