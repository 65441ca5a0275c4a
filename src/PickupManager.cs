/*
 * Collect sends letters to LetterPickupManager and coins to the HUD count. Any other pickup gets a
 * countdown timer, and IsActive is true while that timer lasts. Update counts every timer down by
 * frame time and drops the ones that reach zero.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collected pickups: letters go to the daily word, timed ones stay active for their duration
/// (lengthened by the worn outfit's powers).
/// </summary>
public class PickupManager : SingletonMonoBehaviour<PickupManager>
{
    public float m_PickupDuration = 10f;

    Dictionary<ePickups, float> m_Active = new Dictionary<ePickups, float>();

    public void Collect(ePickups lPickup)
    {
        Debug.Log("[PickupManager] Collected " + lPickup);
        if (lPickup == ePickups.LetterPickup)
            LetterPickupManager.Instance.CollectLetter();
        else if (lPickup == ePickups.Coin)
            ++HUDEndlessPage.Instance.Coins;
        else
            m_Active[lPickup] = m_PickupDuration * SingletonMonoBehaviour<OutfitPowerManager>.Instance.PickupPower(lPickup);
    }

    public bool IsActive(ePickups lPickup)
    {
        return m_Active.ContainsKey(lPickup);
    }

    public void ClearPickups()
    {
        m_Active.Clear();
    }

    void Update()
    {
        if (m_Active.Count == 0)
            return;

        // The keys are copied first, because changing the dictionary while enumerating its Keys
        // throws.
        List<ePickups> lPickups = new List<ePickups>(m_Active.Keys);
        for (int i = 0; i < lPickups.Count; ++i)
        {
            m_Active[lPickups[i]] -= Time.deltaTime;
            if (m_Active[lPickups[i]] <= 0f)
                m_Active.Remove(lPickups[i]);
        }
    }
}
