/*
 * Each frame in the Endless or Boss state, asks EndlessState for sections until the last node
 * reaches the draw distance ahead of Hugo. It returns nodes far enough behind him to the builder's
 * pools, tracks which node he is on, and checks lane items on nodes he has entered. Nodes are laid
 * end to end from m_StartZ. Create sets the data, the builder and both state objects, and Build
 * must run before any node is added because it sets the theme package.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Lays the endless track ahead of Hugo section by section, recycles what he has passed and
/// settles the lane items he reaches.
/// </summary>
public class EndlessTrackController : MonoBehaviour, ITrackController
{
    public EndlessTrackNode currentNode;
    public EndlessState endlessState;
    public BossExitState bossExitState;
    public EndlessTrackBuilder builder;

    EndlessTrackControllerData m_Data;
    EndlessThemePackage m_ThemePackage;
    DecorationLevel m_DecorationLevel;
    List<EndlessTrackNode> m_Nodes = new List<EndlessTrackNode>();
    /// <summary>
    /// Z where the first node goes while the list is empty; ContinueFrom sets it.
    /// </summary>
    float m_StartZ;
    /// <summary>
    /// Taken in Start; Reset moves the track back here.
    /// </summary>
    Vector3 m_HomePosition;

    public EndlessTrackControllerData data
    {
        get
        {
            return m_Data;
        }
    }

    public EndlessThemePackage themePackage
    {
        get
        {
            return m_ThemePackage;
        }
    }

    public DecorationLevel decorationLevel
    {
        get
        {
            return m_DecorationLevel;
        }
    }

    public bool HasNodes
    {
        get
        {
            return m_Nodes.Count > 0;
        }
    }

    public EndlessTrackNode LastNode
    {
        get
        {
            return m_Nodes.Count > 0 ? m_Nodes[m_Nodes.Count - 1] : null;
        }
    }

    /// <summary>
    /// The track lives beside Hugo, under the same root, so a scene shift moves both.
    /// </summary>
    public static EndlessTrackController Create(EndlessTrackControllerData lData)
    {
        GameObject lObject = new GameObject("EndlessTrackController");
        lObject.transform.parent = HugoController.Instance.transform.parent;
        EndlessTrackController lController = lObject.AddComponent<EndlessTrackController>();
        lController.m_Data = lData;
        lController.builder = new EndlessTrackBuilder(lController);
        lController.endlessState = new EndlessState(lController);
        lController.bossExitState = new BossExitState(lController);
        return lController;
    }

    public IEnumerator Build(EndlessThemePackage lPackage, DecorationLevel lDecorationLevel, YieldTimer lTimer, Action<float> lOnProgress)
    {
        m_ThemePackage = lPackage;
        m_DecorationLevel = lDecorationLevel;
        // Loads every theme now, yielding a frame after each, so no parsing waits until a theme's
        // first section is needed.
        for (int i = 0; i < lPackage.themeNames.Length; ++i)
        {
            lPackage.GetTheme(i);
            if (lOnProgress != null)
                lOnProgress((i + 1) / (float)lPackage.themeNames.Length);
            yield return null;
        }
    }

    public IEnumerator UpdatePoolsForTheme(int lThemeIndex, bool lRefreshObjects, YieldTimer lTimer, Action<float> lOnProgress)
    {
        return builder.FillPools(lThemeIndex, lRefreshObjects, lTimer, lOnProgress);
    }

    public float GetHugoTargetVelocity()
    {
        if (currentNode == null)
            return 0f;
        // Example: velocityGainPerKm 5 at Distance 2000 gives a gain of 10, so a section speed of
        // 20 targets 30, with maxVelocity 35 as the cap.
        float lGain = m_Data.velocityGainPerKm * HugoController.Instance.Distance / 1000f;
        return Mathf.Min(currentNode.speed + lGain, m_Data.maxVelocity);
    }

    void Start()
    {
        m_HomePosition = transform.position;
    }

    /// <summary>
    /// Empties the track and moves it back to where it was built, in case the scene was shifted.
    /// </summary>
    public void Reset()
    {
        transform.position = m_HomePosition;
        ContinueFrom(m_HomePosition.z);
    }

    /// <summary>
    /// Clears the obstacles just ahead of Hugo, so a revived run does not crash again at once.
    /// </summary>
    public void ResetLaneItems()
    {
        float lZ = HugoController.Instance.GetHugoCollisionFront().z;
        for (int i = 0; i < m_Nodes.Count; ++i)
            m_Nodes[i].ClearLaneItems(lZ - 1f, lZ + m_Data.resetClearDistance);
    }

    public void ContinueFrom(float lZ)
    {
        // Each node's model goes back to its pool before the node object is destroyed.
        for (int i = 0; i < m_Nodes.Count; ++i)
            RemoveNode(m_Nodes[i]);
        m_Nodes.Clear();
        currentNode = null;
        m_StartZ = lZ;
        endlessState.Reset();
        // Both state objects are reset, which drops queued sections and the distance counted
        // towards the boss.
        bossExitState.Reset();
    }

    public EndlessTrackNode AddNode(EndlessThemeDescriptor lDescriptor, EndlessTheme.Section lSection)
    {
        ResourceMan.Context lContext = lDescriptor.GetThemeContext(m_ThemePackage);
        // Each node starts where the previous one ends, or at m_StartZ if it is the first.
        EndlessTrackNode lNode = EndlessTrackNode.Create(transform, LastNode != null ? LastNode.EndZ : m_StartZ, lSection, builder.Take(lContext, lSection.model));
        EndlessTrackNodeData lNodeData = new EndlessTrackNodeData();
        lNodeData.themeDescriptor = lDescriptor;
        lNode.userData = lNodeData;
        lNode.themeContext = lContext;
        m_Nodes.Add(lNode);
        if (currentNode == null)
            currentNode = lNode;
        return lNode;
    }

    void RemoveNode(EndlessTrackNode lNode)
    {
        builder.Return(lNode.trackInstance);
        Destroy(lNode.gameObject);
    }

    void Update()
    {
        GameController.State lState = GameController.Instance.state;
        if (lState != GameController.State.Endless && lState != GameController.State.Boss)
            return;

        HugoController lHugo = HugoController.Instance;
        float lHugoZ = lHugo.GetHugoCollisionFront().z;
        float lDrawEnd = lHugoZ + SingletonMonoBehaviour<EffectsManager>.Instance.GetMaxDrawDistance();
        // If Hugo has run past the whole track, the track is rebuilt from his position and the
        // current theme restarts with its new-theme sections.
        if (LastNode != null && LastNode.EndZ < lHugoZ)
        {
            ContinueFrom(lHugoZ);
            endlessState.ContinueTheme(endlessState.currentTheme);
        }
        // Every AddNextTrack call lays a node, so this loop moves LastNode forward until it covers
        // the draw distance.
        while (LastNode == null || LastNode.EndZ < lDrawEnd)
            endlessState.AddNextTrack();

        // At least one node is kept, so LastNode never becomes null here.
        while (m_Nodes.Count > 1 && m_Nodes[0].EndZ < lHugoZ - m_Data.recycleDistance)
        {
            RemoveNode(m_Nodes[0]);
            m_Nodes.RemoveAt(0);
        }

        for (int i = 0; i < m_Nodes.Count; ++i)
        {
            if (m_Nodes[i].StartZ <= lHugoZ && m_Nodes[i].EndZ > lHugoZ)
                currentNode = m_Nodes[i];
            // Lane items are checked on every node Hugo has entered, not only the current one, so
            // items on a node he has just left are still settled.
            if (m_Nodes[i].StartZ <= lHugoZ)
                m_Nodes[i].CheckLaneItems(lHugo);
        }

        endlessState.Update(lHugo);
        bossExitState.Update(lHugoZ);
    }
}
