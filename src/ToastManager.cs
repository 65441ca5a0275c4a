using UnityEngine;

/// <summary>
/// Toasts are the children of this object; a shown toast is an active child.
/// </summary>
public class ToastManager : SingletonMonoBehaviour<ToastManager>
{
    public void ClearAllToasts()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }
}
