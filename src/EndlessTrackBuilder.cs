/*
 * Pools copies of section models in stacks keyed by theme and model name, so laying a section
 * reuses a hidden copy when one is free. Take pops from the pool or makes a new copy; Return hides
 * the model and pushes it back under the pool root. FillPools and InitialisePoolObjects are
 * coroutines that create models ahead of time and activate each one once. They yield a frame
 * whenever the YieldTimer reports that its budget is spent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ResourceMan;

/// <summary>
/// Keeps pools of section models per theme, so placing a section does not instantiate.
/// </summary>
public class EndlessTrackBuilder
{
    EndlessTrackController m_Controller;
    Transform m_PoolRoot;
    /// <summary>
    /// Keys come from PoolKey. Each model is named after its key, so Return can find the right pool
    /// from the object alone.
    /// </summary>
    Dictionary<string, Stack<GameObject>> m_Pools = new Dictionary<string, Stack<GameObject>>();

    public EndlessTrackBuilder(EndlessTrackController lController)
    {
        m_Controller = lController;
        m_PoolRoot = new GameObject("Pool").transform;
        m_PoolRoot.parent = lController.transform;
    }

    static string PoolKey(Context lContext, string lModel)
    {
        return lContext.theme + "/" + lModel;
    }

    GameObject CreateModel(Context lContext, string lModel)
    {
        GameObject lObject = UnityEngine.Object.Instantiate(ResMan.Instance.LoadObjectWithContext<GameObject>(lContext, lModel));
        // This name is what routes the model back in Return; renaming a model elsewhere would send
        // it to another pool.
        lObject.name = PoolKey(lContext, lModel);
        if (m_Controller.decorationLevel != DecorationLevel.Fantastic)
        {
            Transform lDecoration = lObject.transform.Find("Decoration");
            if (lDecoration != null)
                UnityEngine.Object.DestroyImmediate(lDecoration.gameObject);
        }
        lObject.transform.parent = m_PoolRoot;
        lObject.SetActive(false);
        return lObject;
    }

    Stack<GameObject> GetPool(string lKey)
    {
        Stack<GameObject> lPool;
        if (!m_Pools.TryGetValue(lKey, out lPool))
        {
            lPool = new Stack<GameObject>();
            m_Pools.Add(lKey, lPool);
        }
        return lPool;
    }

    public GameObject Take(Context lContext, string lModel)
    {
        Stack<GameObject> lPool = GetPool(PoolKey(lContext, lModel));
        // An empty pool creates a new model, so more copies than poolSizePerModel exist while that
        // many are on the track.
        return lPool.Count > 0 ? lPool.Pop() : CreateModel(lContext, lModel);
    }

    public void Return(GameObject lModel)
    {
        lModel.SetActive(false);
        lModel.transform.parent = m_PoolRoot;
        GetPool(lModel.name).Push(lModel);
    }

    public IEnumerator FillPools(int lThemeIndex, bool lRefreshObjects, YieldTimer lTimer, Action<float> lOnProgress)
    {
        // Sub-theme 0 is used only to reach the theme's context and sections; neither uses the
        // sub-theme index.
        EndlessThemeDescriptor lDescriptor = EndlessThemeDescriptor.CreateTheme(lThemeIndex, 0, false);
        Context lContext = lDescriptor.GetThemeContext(m_Controller.themePackage);
        List<EndlessTheme.Section> lSections = lDescriptor.GetTheme(m_Controller.themePackage).sections;
        int lPoolSize = m_Controller.data.poolSizePerModel;

        for (int i = 0; i < lSections.Count; ++i)
        {
            Stack<GameObject> lPool = GetPool(PoolKey(lContext, lSections[i].model));
            // Refreshing destroys only the idle pooled copies; models placed on the track stay.
            if (lRefreshObjects)
            {
                while (lPool.Count > 0)
                    UnityEngine.Object.Destroy(lPool.Pop());
            }

            // Fills each pool up to poolSizePerModel. Sections sharing a model share one pool, so
            // later sections find it already full.
            while (lPool.Count < lPoolSize)
            {
                lPool.Push(CreateModel(lContext, lSections[i].model));
                if (lTimer.OverBudget)
                {
                    yield return null;
                    lTimer.ResumedFromYield();
                }
            }
            if (lOnProgress != null)
                lOnProgress((i + 1) / (float)lSections.Count);
        }
    }

    /// <summary>
    /// Shows every pooled model once at lPosition (out of sight) so its first use costs nothing.
    /// fullAllocation fills the pools of every theme first.
    /// </summary>
    public IEnumerator InitialisePoolObjects(Vector3 lPosition, bool lFullAllocation, YieldTimer lTimer, Action<float> lOnProgress)
    {
        if (lFullAllocation)
        {
            for (int i = 0; i < m_Controller.themePackage.themeNames.Length; ++i)
            {
                IEnumerator lJob = FillPools(i, false, lTimer, null);
                // Runs each FillPools inline and passes its yields on, so the whole allocation
                // shares one timer.
                while (lJob.MoveNext())
                    yield return lJob.Current;
            }
        }

        List<GameObject> lModels = new List<GameObject>();
        // Only idle models in the pools are warmed; copies placed on the track at this moment are
        // not.
        foreach (Stack<GameObject> lPool in m_Pools.Values)
            lModels.AddRange(lPool);

        for (int i = 0; i < lModels.Count; ++i)
        {
            lModels[i].transform.position = lPosition;
            lModels[i].SetActive(true);
            lModels[i].SetActive(false);
            if (lOnProgress != null)
                lOnProgress((i + 1) / (float)lModels.Count);
            if (lTimer.OverBudget)
            {
                yield return null;
                lTimer.ResumedFromYield();
            }
        }
        if (lOnProgress != null)
            lOnProgress(1f);
    }
}
