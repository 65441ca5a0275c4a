/*
 * A track section placed at a z position. It holds its pooled model and its own copies of the
 * section's obstacle and pickup items. It starts at the object's z and ends one section length
 * further on. The controller calls CheckLaneItems each frame once Hugo has entered the node, and
 * calls ClearLaneItems to hide the items in a z range.
 */
using UnityEngine;
using System.Collections.Generic;
using ResourceMan;

/// <summary>
/// One placed track section: its pooled model and its lane items (obstacles and letters).
/// </summary>
public class EndlessTrackNode : MonoBehaviour
{
    public const string kLow = "Low";
    public const string kHigh = "High";
    public const string kBlock = "Block";
    public const string kLetter = "LetterPickup";

    public class LaneItem
    {
        public string kind;
        public int lane;
        public float z;
        public Transform transform;
        /// <summary>
        /// Set once Hugo's front reaches the item, so each item is settled at most once.
        /// </summary>
        public bool passed;
    }

    public object userData;
    public GameObject trackInstance;
    public Context themeContext;
    public float length;
    public float speed;
    public List<LaneItem> laneItems = new List<LaneItem>();

    public float StartZ
    {
        get
        {
            return transform.position.z;
        }
    }

    public float EndZ
    {
        get
        {
            return transform.position.z + length;
        }
    }

    public static EndlessTrackNode Create(Transform lParent, float lZ, EndlessTheme.Section lSection, GameObject lModel)
    {
        EndlessTrackNode lNode = new GameObject(lSection.name).AddComponent<EndlessTrackNode>();
        lNode.transform.parent = lParent;
        Vector3 lOrigin = HugoController.Instance.TrackOrigin;
        // Only z comes from the caller; x and y follow Hugo's track origin.
        lNode.transform.position = new Vector3(lOrigin.x, lOrigin.y, lZ);
        lNode.length = lSection.length;
        lNode.speed = lSection.speed;
        lNode.trackInstance = lModel;
        lModel.transform.parent = lNode.transform;
        lModel.transform.localPosition = Vector3.zero;
        lModel.SetActive(true);
        lNode.AddLaneItems(lSection.items, HugoController.Instance.m_LaneWidth);
        return lNode;
    }

    void AddLaneItems(List<LaneItem> lTemplates, float lLaneWidth)
    {
        for (int i = 0; i < lTemplates.Count; ++i)
        {
            // Letter pickups are left out entirely once today's letters are complete.
            if (lTemplates[i].kind == kLetter && LetterPickupManager.Instance.TodayComplete)
                continue;

            LaneItem lItem = new LaneItem();
            lItem.kind = lTemplates[i].kind;
            lItem.lane = lTemplates[i].lane;
            lItem.z = lTemplates[i].z;
            lItem.transform = new GameObject(lItem.kind).transform;
            lItem.transform.parent = transform;
            // Example: lane 2 with lane width 1.5 puts the item at local x 3.
            lItem.transform.localPosition = new Vector3(lItem.lane * lLaneWidth, 0f, lItem.z);
            laneItems.Add(lItem);
        }
    }

    /// <summary>
    /// Settles each item Hugo's front has reached: pickups in his lane are collected, obstacles
    /// in his lane crash him unless he jumps a Low one or ducks under a High one.
    /// </summary>
    public void CheckLaneItems(HugoController lHugo)
    {
        float lLaneWidth = lHugo.m_LaneWidth;
        Vector3 lFront = lHugo.GetHugoCollisionFront();
        for (int i = 0; i < laneItems.Count; ++i)
        {
            LaneItem lItem = laneItems[i];
            // Skips items that are hidden (collected or cleared) and items still ahead of Hugo's
            // front.
            if (lItem.passed || !lItem.transform.gameObject.activeSelf || lItem.transform.position.z > lFront.z)
                continue;

            lItem.passed = true;
            // The item is already marked passed, so it has no effect if it lies more than one
            // frame's movement plus one unit behind the front, or at least half a lane to the
            // side. Example: with lane width 2, an item 1 unit to the side misses.
            if (lFront.z - lItem.transform.position.z > lHugo.CurrentVelocityDelta + 1f || Mathf.Abs(lItem.transform.position.x - lFront.x) >= lLaneWidth * 0.5f)
                continue;

            switch (lItem.kind)
            {
            case kLow:
                if (lHugo.OnGround)
                    lHugo.Crash();
                break;
            case kHigh:
                if (!lHugo.IsDucking)
                    lHugo.Crash();
                break;
            case kBlock:
                lHugo.Crash();
                break;
            default:
                lItem.transform.gameObject.SetActive(false);
                // Any other kind is parsed as an ePickups name, and a kind that is not one makes
                // Enum.Parse throw.
                SingletonMonoBehaviour<PickupManager>.Instance.Collect((ePickups)System.Enum.Parse(typeof(ePickups), lItem.kind));
                break;
            }
        }
    }

    public void ClearLaneItems(float lFromZ, float lToZ)
    {
        for (int i = 0; i < laneItems.Count; ++i)
        {
            float lZ = laneItems[i].transform.position.z;
            // The range includes both ends. Items are only hidden, so their passed flag stays as
            // it was.
            if (lZ >= lFromZ && lZ <= lToZ)
                laneItems[i].transform.gameObject.SetActive(false);
        }
    }
}
