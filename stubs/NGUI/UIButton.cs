// Stand-in for NGUI: a button runs its onClick delegates when tapped (OnClick).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    public void OnClick()
    {
        if (!enabled)
        {
            return;
        }
        UIButton lPrevious = current;
        current = this;
        EventDelegate.Execute(onClick);
        current = lPrevious;
    }
}
