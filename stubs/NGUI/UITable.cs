// Stand-in for NGUI: stacks its children top to bottom, each row cellHeight tall plus padding.
using UnityEngine;

public class UITable : MonoBehaviour
{
    public float cellHeight = 100f;
    public float padding;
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

    public virtual void Reposition()
    {
        float lY = -padding;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform lChild = transform.GetChild(i);
            if (hideInactive && !lChild.gameObject.activeSelf)
            {
                continue;
            }
            lChild.localPosition = new Vector3(0f, lY, lChild.localPosition.z);
            lY -= cellHeight + 2f * padding;
        }
    }
}
