/*
 * Runs a timed boss section as a track controller. Load fetches each section model of the boss
 * theme, and StartBossBattle sets the timer and the start depth. Each frame, Update then lays
 * random sections up to the draw distance until the timer runs out. After that it lays a single
 * outro section and raises OnOutroTrackPlaced with the track's end. ExitBossBattle destroys every
 * laid node.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ResourceMan;

/// <summary>
/// The boss: lays its arena track ahead of Hugo for the battle time, then its outro track, whose
/// end is where the endless track picks up again.
/// </summary>
public class Scylla : SingletonMonoBehaviour<Scylla>, ITrackController
{
    public Transform m_Scylla;
    public AnimationManager m_ScyllaAnimationManager;
    public Transform m_ScyllaSub;
    /// <summary>
    /// Distance in front of Hugo's collision front at which the boss model is held each frame.
    /// </summary>
    public float m_DistanceAhead = 25f;
    /// <summary>
    /// While the timer runs, track is kept laid this far past Hugo.
    /// </summary>
    public float m_DrawDistance = 150f;
    /// <summary>
    /// Length of track ahead of Hugo that ResetLaneItems clears.
    /// </summary>
    public float m_ResetClearDistance = 40f;

    /// <summary>
    /// Carries the z of the outro section's end, with x and y at zero.
    /// </summary>
    public event Action<Vector3> OnOutroTrackPlaced;

    BossThemePackage m_ThemePackage;
    List<EndlessTrackNode> m_Nodes = new List<EndlessTrackNode>();
    bool m_InBattle;
    bool m_OutroPlaced;
    float m_BattleTimeLeft;
    float m_StartZ;

    public ITrackController TrackController
    {
        get
        {
            return this;
        }
    }

    public void ResetLaneItems()
    {
        float lZ = HugoController.Instance.GetHugoCollisionFront().z;
        for (int i = 0; i < m_Nodes.Count; ++i)
            m_Nodes[i].ClearLaneItems(lZ - 1f, lZ + m_ResetClearDistance);
    }

    public IEnumerator Load(BossThemePackage lThemePackage, DecorationLevel lDecorationLevel, YieldTimer lTimer, Action<float> lOnProgress)
    {
        m_ThemePackage = lThemePackage;
        EndlessTheme lTheme = lThemePackage.theme;
        if (lOnProgress != null)
            lOnProgress(0.5f);
        yield return null;

        for (int i = 0; i < lTheme.sections.Count; ++i)
            ResMan.Instance.LoadObjectWithContext<GameObject>(ThemeContext, lTheme.sections[i].model);
        if (lOnProgress != null)
            lOnProgress(1f);
    }

    Context ThemeContext
    {
        get
        {
            // Looked up on each use; the first use loads the theme's index if ResMan has not
            // loaded it yet.
            return ResMan.Instance.GetThemeContext(m_ThemePackage.themeName);
        }
    }

    public void StartBossBattle()
    {
        m_InBattle = true;
        m_OutroPlaced = false;
        // Battle length scales with outfit power: a 30 s theme with power 1.5 gives 45 s.
        m_BattleTimeLeft = m_ThemePackage.theme.duration * SingletonMonoBehaviour<OutfitPowerManager>.Instance.ScyllaPower();
        // The first section starts at this z, because NextZ falls back to m_StartZ while there are
        // no nodes.
        m_StartZ = HugoController.Instance.GetHugoCollisionFront().z;
        m_ScyllaSub.gameObject.SetActive(true);
        m_ScyllaAnimationManager.PlayAnimation("Chase", false);
        SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.Boss;
        Debug.Log("[Scylla] Battle started for " + m_BattleTimeLeft + " s");
    }

    public void ExitBossBattle()
    {
        m_InBattle = false;
        for (int i = 0; i < m_Nodes.Count; ++i)
            Destroy(m_Nodes[i].gameObject);
        // Emptying the list makes the next battle start laying from its own m_StartZ.
        m_Nodes.Clear();
        m_ScyllaSub.gameObject.SetActive(false);
        SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.Endless;
        Debug.Log("[Scylla] Battle over");
    }

    float NextZ
    {
        get
        {
            // Each new node begins where the last one ends, so the sections join end to end.
            return m_Nodes.Count > 0 ? m_Nodes[m_Nodes.Count - 1].EndZ : m_StartZ;
        }
    }

    EndlessTrackNode AddNode(EndlessTheme.Section lSection)
    {
        GameObject lModel = Instantiate(ResMan.Instance.LoadObjectWithContext<GameObject>(ThemeContext, lSection.model));
        EndlessTrackNode lNode = EndlessTrackNode.Create(HugoController.Instance.transform.parent, NextZ, lSection, lModel);
        lNode.themeContext = ThemeContext;
        m_Nodes.Add(lNode);
        return lNode;
    }

    void Update()
    {
        if (!m_InBattle)
            return;

        HugoController lHugo = HugoController.Instance;
        float lHugoZ = lHugo.GetHugoCollisionFront().z;
        // The timer uses scaled time, so it stops when the time scale is zero.
        m_BattleTimeLeft -= Time.deltaTime;

        if (m_BattleTimeLeft > 0f)
        {
            // This can add several nodes in one frame; at battle start it fills the whole 150
            // units ahead.
            while (NextZ < lHugoZ + m_DrawDistance)
                AddNode(m_ThemePackage.theme.PickSection(null));
        }
        else if (!m_OutroPlaced)
        {
            // Set first so that the outro is laid only once, even though Update keeps running
            // until ExitBossBattle.
            m_OutroPlaced = true;
            AddNode(m_ThemePackage.theme.FindSection(EndlessTheme.SectionType.Outro));
            // After AddNode, NextZ is the outro's end.
            if (OnOutroTrackPlaced != null)
                OnOutroTrackPlaced(new Vector3(0f, 0f, NextZ));
        }

        for (int i = 0; i < m_Nodes.Count; ++i)
        {
            // Only nodes that Hugo has reached check their lane items against him.
            if (m_Nodes[i].StartZ <= lHugoZ)
                m_Nodes[i].CheckLaneItems(lHugo);
        }

        Vector3 lOrigin = lHugo.TrackOrigin;
        // The boss keeps Hugo's track origin on x and y, and stays m_DistanceAhead in front of him
        // on z.
        m_Scylla.position = new Vector3(lOrigin.x, lOrigin.y, lHugoZ + m_DistanceAhead);
    }
}
