/*
 * Builds one card per mission under this object and keeps them in a list whose order is the stack
 * order, with index 0 on top. _Layout sets each card's visibility, darkening, depth and position
 * from its index. Init lays the cards out at once, while PopTop animates them after removing the
 * top card. The popped card is destroyed, and OnCardSlideComplete raised, only when its fade ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stack of mission cards: the top card is in front, the others sit behind it, darkened.
/// PopTop fades the top card out and slides the rest up.
/// </summary>
public class MissionGroupDisplay : MonoBehaviour
{
    public event Action OnCardSlideComplete;

    [SerializeField]
    MissionCard m_CardTemplate = null;
    [SerializeField]
    Vector3 m_CardOffset = new Vector3(0f, -20f, 0f);
    [SerializeField]
    float m_DarkenStep = 0.2f;
    [SerializeField]
    int m_BaseDepth = 10;

    List<MissionCard> m_Cards = new List<MissionCard>();
    /// <summary>
    /// Cards at this index or beyond are deactivated. A new limit takes effect at the next Init or
    /// PopTop.
    /// </summary>
    int m_VisibleLimit = int.MaxValue;

    public MissionCard TopCard
    {
        get { return m_Cards.Count > 0 ? m_Cards[0] : null; }
    }

    public void SetVisibleLimit(int lLimit)
    {
        m_VisibleLimit = lLimit;
    }

    /// <summary>
    /// Builds one card per mission. lFadeIn fades the cards in one after another, otherwise they
    /// show at once.
    /// </summary>
    public void Init(Mission[] lMissions, bool lFadeIn, bool lShowAsComplete)
    {
        m_Cards.Clear();
        for (int i = 0; i < lMissions.Length; ++i)
        {
            MissionCard lCard = Instantiate(m_CardTemplate);
            lCard.name = lMissions[i].m_Name;
            Generic.ObjectAttach(lCard.transform, transform);
            lCard.gameObject.SetActive(true);
            lCard.Init(lMissions[i], null, lShowAsComplete);
            if (lFadeIn)
            {
                // Staggered by 0.1 s per card: the third card (i = 2) starts after 0.2 s.
                lCard.TweenAlpha(0f, 1f, i * 0.1f, null);
            }
            else
            {
                lCard.SetAlpha(1f);
            }
            m_Cards.Add(lCard);
        }
        _Layout(false);
    }

    public void PopTop()
    {
        if (m_Cards.Count == 0)
        {
            return;
        }

        MissionCard lTop = m_Cards[0];
        // The card is removed before the fade, so the layout below already treats the next card as
        // the top.
        m_Cards.RemoveAt(0);
        lTop.TweenAlpha(-1f, 0f, 0f, new EventDelegate(delegate()
            {
                Destroy(lTop.gameObject);
                if (OnCardSlideComplete != null)
                {
                    OnCardSlideComplete();
                }
            }));
        _Layout(true);
    }

    void _Layout(bool lAnimate)
    {
        for (int i = 0; i < m_Cards.Count; ++i)
        {
            MissionCard lCard = m_Cards[i];
            lCard.gameObject.SetActive(i < m_VisibleLimit);
            lCard.SetCardOnTop(i == 0);
            lCard.Darken(i * m_DarkenStep);
            // Depth falls with index so front cards draw over the ones behind. With the defaults,
            // three cards get depths 16, 14 and 12, darkening 0, 0.2 and 0.4, and offsets 0, -20
            // and -40.
            lCard.SetDepth(m_BaseDepth + (m_Cards.Count - i) * 2);
            if (lAnimate)
            {
                lCard.TweenPosition(lCard.GetCardPos(), m_CardOffset * i);
            }
            else
            {
                lCard.SetPosition(m_CardOffset * i);
            }
        }
    }
}
