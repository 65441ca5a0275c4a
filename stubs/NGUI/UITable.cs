// Stand-in for NGUI: stacks its children top to bottom, each row cellHeight tall.
using UnityEngine;

public class UITable : UIWidgetContainer
{
    public float cellHeight = 100f;

    public override void Reposition()
    {
        float lY = 0f;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform lChild = transform.GetChild(i);
            if (hideInactive && !lChild.gameObject.activeSelf)
            {
                continue;
            }
            lChild.localPosition = new Vector3(0f, lY, lChild.localPosition.z);
            lY -= cellHeight;
        }
    }
}
