// Stand-in for NGUI: base of UIGrid and UITable; lays its children out at Start and when repositionNow is set.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
    public bool hideInactive = true;
    public bool repositionNow;

    protected void Start()
    {
        Reposition();
    }

    protected void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    public abstract void Reposition();
}
