// Stand-in for NGUI: lays its active children out in a row of fixed-width cells.
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public float cellWidth = 200f;

    public override void Reposition()
    {
        int lIndex = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform lChild = transform.GetChild(i);
            if (hideInactive && !lChild.gameObject.activeSelf)
            {
                continue;
            }
            lChild.localPosition = new Vector3(lIndex * cellWidth, 0f, lChild.localPosition.z);
            lIndex++;
        }
    }
}
