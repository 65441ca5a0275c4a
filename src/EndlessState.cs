/*
 * Chooses the track sections that EndlessTrackController lays ahead of Hugo. Sections picked by
 * criteria wait in m_Pending and are laid first. After that, AddNextTrack lays random Normal
 * sections of the current theme until sectionsPerTheme is reached, then lays a transition and
 * moves to the next theme in the package. Update runs each frame in the Endless state: it adds up
 * Hugo's movement to start a boss every bossInterval and marks the tutorial complete once he
 * passes its last node.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Decides which section comes next: the starting sections, the tutorial, random sections of the
/// current theme, a transition into the next theme after sectionsPerTheme, and when the boss
/// comes.
/// </summary>
public class EndlessState
{
    public enum DebugStartMode
    {
        Default,
        Boss,
        Transition
    }

    public enum StartMode
    {
        Standard,
        Tutorial
    }

    [Serializable]
    public class DebugStartData
    {
        public int themeIndex;
        public int subThemeIndex;
    }

    /// <summary>
    /// Static, so the theme reached outlives any EndlessState instance; it is set on every theme
    /// switch in AddNextTrack.
    /// </summary>
    static EndlessThemeDescriptor s_SavedTheme;

    EndlessTrackController m_Controller;
    Queue<EndlessTheme.Section> m_Pending = new Queue<EndlessTheme.Section>();
    /// <summary>
    /// Random sections laid since the current theme began; reaching sectionsPerTheme makes the next
    /// pick a transition.
    /// </summary>
    int m_SectionsInTheme;
    float m_DistanceSinceBoss;
    /// <summary>
    /// Last node of the tutorial sections; it is non-null while the tutorial runs, and during that
    /// time no boss can start.
    /// </summary>
    EndlessTrackNode m_TutorialEndNode;

    public EndlessThemeDescriptor currentTheme { get; private set; }

    public EndlessState(EndlessTrackController lController)
    {
        m_Controller = lController;
    }

    public static void SaveTheme(EndlessThemeDescriptor lTheme)
    {
        s_SavedTheme = lTheme;
    }

    public static bool TryGetSavedTheme(out EndlessThemeDescriptor lTheme)
    {
        lTheme = s_SavedTheme;
        return lTheme != null;
    }

    EndlessTheme Theme
    {
        get
        {
            return currentTheme.GetTheme(m_Controller.themePackage);
        }
    }

    /// <summary>
    /// currentTheme is kept, so after the controller clears the track, ContinueTheme can re-queue
    /// the same theme.
    /// </summary>
    public void Reset()
    {
        m_Pending.Clear();
        m_SectionsInTheme = 0;
        m_DistanceSinceBoss = 0f;
        m_TutorialEndNode = null;
    }

    /// <summary>
    /// Makes lTheme current; on an empty track this lays the theme's start line.
    /// </summary>
    public void PushState(EndlessThemeDescriptor lTheme)
    {
        currentTheme = lTheme;
        m_SectionsInTheme = 0;
        // Only the first node of an empty track gets the start section; if nodes already exist,
        // this only changes the theme.
        if (!m_Controller.HasNodes)
            m_Controller.AddNode(lTheme, Theme.FindSection(EndlessTheme.SectionType.Start));
    }

    public void ContinueTheme(EndlessThemeDescriptor lTheme)
    {
        currentTheme = lTheme;
        m_SectionsInTheme = 0;
        QueueCriteria(GameController.Instance.newThemeStartTrackCriteria);
    }

    /// <summary>
    /// Each of the count picks is independent, so the same section can be queued more than once.
    /// </summary>
    void QueueCriteria(EndlessTrackCriteriaData lCriteria)
    {
        for (int i = 0; i < lCriteria.count; ++i)
            m_Pending.Enqueue(Theme.PickSection(lCriteria));
    }

    public void AddStartingTracks(StartMode lMode)
    {
        QueueCriteria(GameController.Instance.startTrackCriteria);
        // Lays the queued sections now instead of waiting for the controller's Update.
        while (m_Pending.Count > 0)
            AddNextTrack();

        if (lMode == StartMode.Tutorial)
        {
            string[] lSections = GameController.Instance.tutorialTrackList.sections;
            for (int i = 0; i < lSections.Length; ++i)
                m_TutorialEndNode = m_Controller.AddNode(currentTheme, Theme.FindSection(lSections[i]));
        }
    }

    public void AddStartingTracksDebug(DebugStartData lData, DebugStartMode lMode)
    {
        currentTheme = EndlessThemeDescriptor.CreateTheme(lData.themeIndex, lData.subThemeIndex, false);
        AddStartingTracks(StartMode.Standard);
        // Boss mode primes the distance so a boss can start on the first eligible Update.
        // Transition mode makes the next AddNextTrack lay a transition.
        if (lMode == DebugStartMode.Boss)
            m_DistanceSinceBoss = m_Controller.data.bossInterval;
        else if (lMode == DebugStartMode.Transition)
            m_SectionsInTheme = m_Controller.data.sectionsPerTheme;
    }

    public void AddNextTrack()
    {
        if (m_Pending.Count > 0)
        {
            m_Controller.AddNode(currentTheme, m_Pending.Dequeue());
        }
        else if (m_SectionsInTheme >= m_Controller.data.sectionsPerTheme)
        {
            EndlessThemeDescriptor lTransition = EndlessThemeDescriptor.CreateTheme(currentTheme.themeIndex, currentTheme.subThemeIndex, true);
            m_Controller.AddNode(lTransition, Theme.FindSection(EndlessTheme.SectionType.Transition));

            // Wraps round the package: with two theme names and themeIndex 1, the next theme is (1
            // + 1) % 2 = 0.
            int lNextTheme = (currentTheme.themeIndex + 1) % m_Controller.themePackage.themeNames.Length;
            EndlessTheme lTheme = m_Controller.themePackage.GetTheme(lNextTheme);
            EndlessThemeDescriptor lDescriptor = EndlessThemeDescriptor.CreateTheme(lNextTheme, UnityEngine.Random.Range(0, lTheme.subThemes.Length), false);
            SaveTheme(lDescriptor);
            ContinueTheme(lDescriptor);
            lDescriptor.GetSubTheme(m_Controller.themePackage).PresentTextureReplacements();
        }
        else
        {
            // Null criteria lets any Normal section of the theme be picked.
            m_Controller.AddNode(currentTheme, Theme.PickSection(null));
            ++m_SectionsInTheme;
        }
    }

    public void Update(HugoController lHugo)
    {
        if (GameController.Instance.state != GameController.State.Endless)
            return;

        if (m_TutorialEndNode != null && lHugo.GetHugoCollisionFront().z > m_TutorialEndNode.EndZ)
        {
            m_TutorialEndNode = null;
            GameController.Instance.tutorialComplete = true;
        }

        m_DistanceSinceBoss += lHugo.CurrentVelocityDelta;
        EndlessTrackNodeData lNodeData = m_Controller.currentNode == null ? null : (EndlessTrackNodeData)m_Controller.currentNode.userData;
        // No boss starts during the tutorial, on a transition node or when there is no current
        // node. The distance keeps adding up meanwhile, so the boss comes at the first eligible
        // frame.
        if (m_DistanceSinceBoss >= m_Controller.data.bossInterval && m_TutorialEndNode == null && lNodeData != null && !lNodeData.themeDescriptor.isTransition)
        {
            m_DistanceSinceBoss = 0f;
            GameController.Instance.StartBoss();
        }
    }
}
