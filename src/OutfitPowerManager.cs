/*
 * Turns owned outfit pieces and skateboard upgrades into gameplay power modifiers. The inspector
 * lists act as catalogs. RegisterOutfit and RegisterSkateboard clear and rebuild per-type
 * dictionaries from the items the user owns, and the query methods read those dictionaries to
 * return multipliers, values or particle prefabs. Awake creates the dictionaries, so registration
 * and queries must come after it. A power type absent from the current set yields a neutral
 * result: 1, 0, false or null.
 */
using UnityEngine;
using System.Collections.Generic;

public class OutfitPowerManager : SingletonMonoBehaviour<OutfitPowerManager>
{
    [System.Serializable]
    public class OutfitPower
    {
        public eOutfitPower m_PowerType;
        public int          m_Value;
        public string       m_Name = string.Empty;

        /// <summary>
        /// Copies type and value into a fresh object so RegisterOutfit can sum into it without
        /// changing the catalog entry; the copy's name stays empty.
        /// </summary>
        public OutfitPower(OutfitPower lPower)
        {
            this.m_PowerType = lPower.m_PowerType;
            this.m_Value     = lPower.m_Value;
        }

        public OutfitPower(string lName)
        {
            this.m_Name = lName;
        }
    }

    [System.Serializable]
    public class SkateboardPower
    {
        public eSkateboardPower m_PowerType;
        public int              m_Value;
        public float            m_ValueFloat;
        public int              m_Upgrade;
        public GameObject       m_Particles;
        public string           m_Name = string.Empty;

        /// <summary>
        /// Copies every field except the name.
        /// </summary>
        public SkateboardPower(SkateboardPower lPower)
        {
            this.m_PowerType  = lPower.m_PowerType;
            this.m_Value      = lPower.m_Value;
            this.m_ValueFloat = lPower.m_ValueFloat;
            this.m_Upgrade    = lPower.m_Upgrade;
            this.m_Particles  = lPower.m_Particles;
        }

        public SkateboardPower(string lName, int lUpgrade)
        {
            this.m_Name    = lName;
            this.m_Upgrade = lUpgrade;
        }
    }

    public List<OutfitPower>    m_OutfitPowers;
    public List<SkateboardPower> m_SkateboardPowers;

    /// <summary>
    /// Keyed by power type, so it holds at most one entry per type; RegisterOutfit folds duplicates
    /// into that entry.
    /// </summary>
    Dictionary<eOutfitPower, OutfitPower> m_CurrentPowers;
    /// <summary>
    /// Holds the catalog entries themselves, not copies, unlike the outfit dictionary.
    /// </summary>
    Dictionary<eSkateboardPower, SkateboardPower> m_CurrentSkateboardPower;

    HUDEndlessPage m_HUDEndlessPage;

    public override void Awake()
    {
        base.Awake();
        m_CurrentPowers = new Dictionary<eOutfitPower, OutfitPower>();
        m_CurrentSkateboardPower = new Dictionary<eSkateboardPower, SkateboardPower>();
    }

    // Use this for initialization
    public void Start()
    {
        m_HUDEndlessPage = SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage;
    }

    public OutfitPower GetPower(string lName)
    {
        // Empty names return null before the scan. This also keeps unnamed catalog entries, whose
        // name defaults to empty, from matching. Otherwise the first entry with that exact name
        // wins.
        if (!string.IsNullOrEmpty(lName))
        {
            for (int i = 0; i < m_OutfitPowers.Count; i++)
            {
                if (m_OutfitPowers[i].m_Name == lName)
                {
                    return m_OutfitPowers[i];
                }
            }
        }

        return null;
    }

    public void RegisterOutfit(Dictionary<string, string> lOutfit)
    {
        // Each call replaces the previous outfit's powers completely.
        m_CurrentPowers.Clear();

        OutfitPower lPower = null;
        // We have to check each of the parts
        foreach (KeyValuePair<string, string> item in lOutfit)
        {
            // Keys are slot names and values are item names; only the Headgear slot has its name
            // changed before the checks.
            string lName = item.Value;
            if (item.Key == "Headgear")
            {
                // A Headgear item named Cap is checked and looked up as Cap_Upgrade1.
                lName += "_Upgrade1";
            }

            // Pieces that are not purchased, or that have no catalog entry, add nothing.
            if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lName))
            {
                lPower = GetPower(lName);
                if (lPower != null)
                {
                    if (!m_CurrentPowers.ContainsKey(lPower.m_PowerType))
                    {
                        m_CurrentPowers.Add(lPower.m_PowerType, new OutfitPower(lPower));
                    }
                    else
                    {
                        // Pieces sharing a power type add up: MagnetTimer values of 10 and 15 give
                        // 25.
                        m_CurrentPowers[lPower.m_PowerType].m_Value += lPower.m_Value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps a pickup to its timer power; pickups without a mapping, or powers not owned, give 1.
    /// </summary>
    public float PickupPower(ePickups lPickup)
    {
        eOutfitPower lEOutfitPower = eOutfitPower.None;
        switch (lPickup)
        {
            case ePickups.Magnet:           lEOutfitPower = eOutfitPower.MagnetTimer;           break;
            case ePickups.DoubleJump:       lEOutfitPower = eOutfitPower.DoubleJumpTimer;       break;
            case ePickups.ScoreMultiplier:  lEOutfitPower = eOutfitPower.ScoreMultiplierTimer;  break;
            case ePickups.Trollcopter:      lEOutfitPower = eOutfitPower.WingSuitTimer;         break;
            default:                        lEOutfitPower = eOutfitPower.None;                  break;
        }
        if (lEOutfitPower != eOutfitPower.None && m_CurrentPowers.ContainsKey(lEOutfitPower))
        {
            // m_Value is a percentage bonus: 25 gives 0.25 + 1 = 1.25.
            return (m_CurrentPowers[lEOutfitPower].m_Value * 0.01f) + 1f;
        }
        return 1f;
    }

    public void DistancePower()
    {
        if (m_CurrentPowers.ContainsKey(eOutfitPower.PointsDistance))
        {
        }
    }

    public void DuckJunmpPower()
    {
        if (m_CurrentPowers.ContainsKey(eOutfitPower.PointsDuckJump))
        {
        }
    }

    public float ManualPower()
    {
        if (m_CurrentPowers.ContainsKey(eOutfitPower.ManualTimer))
        {
            return (m_CurrentPowers[eOutfitPower.ManualTimer].m_Value * 0.01f) + 1f;
        }
        return 1f;
    }

    public float ScyllaPower()
    {
        if (m_CurrentPowers.ContainsKey(eOutfitPower.ScyllaTimer))
        {
            // Here the percentage shortens the time instead: 20 gives 1 - 0.2 = 0.8, and a value
            // above 100 would give a negative factor.
            return 1f - (m_CurrentPowers[eOutfitPower.ScyllaTimer].m_Value * 0.01f);
        }

        return 1f;
    }

    public float SkateboardCooldownPower()
    {
        if (m_CurrentPowers.ContainsKey(eOutfitPower.SkateboardCooldownTimer))
        {
            // Same reduction as ScyllaPower: a value of 30 gives 0.7.
            return 1f - (m_CurrentPowers[eOutfitPower.SkateboardCooldownTimer].m_Value * 0.01f);
        }

        return 1f;
    }

    public SkateboardPower GetSkateboardPower(string lName)
    {
        if (!string.IsNullOrEmpty(lName))
        {
            for (int i = 0; i < m_SkateboardPowers.Count; i++)
            {
                if (m_SkateboardPowers[i].m_Name == lName)
                {
                    return m_SkateboardPowers[i];
                }
            }
        }

        return null;
    }

    // Returns true if we have 2 or more powers
    public bool RegisterSkateboard(string lName)
    {
        m_CurrentSkateboardPower.Clear();

        string lPowerName = string.Empty;
        SkateboardPower lSkateboardPower = null;
        int lCount = 0;

        // Checks upgrade tiers 0, 1 and 2 in order; for a board named Foo they are Foo_Upgrade0 to
        // Foo_Upgrade2.
        for (int i = 0; i < 3; i++)
        {
            lPowerName = string.Format("{0}_Upgrade{1}", lName, i.ToString());
            FuzzNetClient.Store.Core.StoreItem lItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Skateboard", lPowerName);

            if (lItem != null)
            {
                // A tier counts as owned when it was bought by item id or when its store item has
                // no costs.
                if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lItem.ItemId) || lItem.Costs.Length == 0)
                {
                    lSkateboardPower = GetSkateboardPower(lPowerName);
                    if (lSkateboardPower != null)
                    {
                        lCount++;
                        // Dictionary.Add throws if two owned tiers share a power type.
                        m_CurrentSkateboardPower.Add(lSkateboardPower.m_PowerType, lSkateboardPower);
                    }
                }
            }
        }

        if (lCount > 1)
        {
            return true;
        }

        return false;
    }

    public GameObject SkateboardTrail()
    {
        if (m_CurrentSkateboardPower.ContainsKey(eSkateboardPower.TrailEffect))
        {
            // Returns the catalog prefab reference, or null when no trail tier is owned.
            return m_CurrentSkateboardPower[eSkateboardPower.TrailEffect].m_Particles;
        }

        return null;
    }

    public bool SkateboardPowerActive(eSkateboardPower lType)
    {
        return m_CurrentSkateboardPower.ContainsKey(lType);
    }

    public int SkateboardPowerValue(eSkateboardPower lType)
    {
        // Returns 0 when the type is not active, so callers cannot tell a missing power from a
        // zero value.
        if (m_CurrentSkateboardPower.Count > 0 && m_CurrentSkateboardPower.ContainsKey(lType))
        {
            return m_CurrentSkateboardPower[lType].m_Value;
        }

        return 0;
    }
}
