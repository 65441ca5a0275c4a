// Stand-in for NGUI: lays its active children out in fixed-size cells.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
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
        int lIndex = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform lChild = transform.GetChild(i);
            if (hideInactive && !lChild.gameObject.activeSelf)
            {
                continue;
            }
            float lZ = lChild.localPosition.z;
            lChild.localPosition = (arrangement == Arrangement.Horizontal)
                ? new Vector3(lIndex * cellWidth, 0f, lZ)
                : new Vector3(0f, -lIndex * cellHeight, lZ);
            lIndex++;
        }
    }
}
