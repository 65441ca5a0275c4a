/*
 * Fills in and animates a single mission card. Init copies a mission's text, progress, point
 * balls, sprite, rarity colour and skip action into the card's widgets, and leaves the card fully
 * transparent. After that the caller controls how the card looks through the tweens, Darken,
 * SetAlpha and SetPosition. The mission passed to Init is kept for MissionData and GetGem, so Init
 * must run before GetGem. GetPointBall and GetGem return objects that effects can jump to, and
 * SetCardOnTop and SetDepth change which parts show and the draw order when cards are stacked.
 */
using UnityEngine;
using System.Collections.Generic;
using Generics;

/// <summary>
/// Single card to display information about a mission
/// </summary>
public class MissionCard : MonoBehaviour 
{
    [Header("-= Core Card =-")]
    [SerializeField]
    TweenAlpha      m_AlphaTween  = null;
	[SerializeField]
	TweenPosition   m_PositionTween = null;

    [SerializeField]
    UIWidget        m_CardBase = null;
    [SerializeField]
    UISprite        m_CardColourSprite = null;
    [SerializeField]
    Color           m_NormalColour;
    [SerializeField]
    Color           m_RareColour;
    
    // =========================================================================
    [Header("-= Other =-")]
    [SerializeField]
    UILabel         m_GoalLabel        = null;
    [SerializeField]
    UILabel         m_ProgressLabel    = null;
    [SerializeField]
    UISprite        m_Sprite           = null;
    [SerializeField]
    UIGrid          m_BallGrid         = null;
    [SerializeField]
	ClippedProgressBar m_ProgressBar   = null;
    [SerializeField]
    GameObject      m_DepthSafeComplete = null;
    [SerializeField]
    UIButton        m_SkipButton        = null;
    [SerializeField]
    UISprite        m_Darken            = null;

    // =========================================================================
    [Header("-= Corner =-")]
    [SerializeField]
    GameObject      m_RareCorner       = null;

    // =========================================================================
    private Mission m_Mission;

    public Mission MissionData { get { return m_Mission; } }

    // -------------------------------------------------------------------------
    public void Init( Mission lMissionData, EventDelegate lSkipDelegate, bool lShowAsComplete = false )
    {
        // Kept for MissionData and GetGem; GetGem reads its type, so calling GetGem before Init
        // throws a NullReferenceException.
        m_Mission = lMissionData;

        m_GoalLabel.text = lMissionData.GetMissionText();
        if(lShowAsComplete)
        {
            // When shown as complete, the scaled target goes on both sides of the label (for
            // example "20/20") and the bar is full, whatever the current counter is.
            m_ProgressLabel.text = string.Format("{0}/{1}", lMissionData.GetScaledTarget(), lMissionData.GetScaledTarget());
            m_ProgressBar.SetValue(1, 0);
        }
        else
        {
            // Only the label floors the counter, so a counter of 7.6 against a target of 20 shows
            // "7/20", while the bar gets the unfloored counter divided by the target.
            m_ProgressLabel.text = string.Format("{0}/{1}", Mathf.FloorToInt(lMissionData.CurrentCounter), lMissionData.GetScaledTarget());
            m_ProgressBar.SetValue( lMissionData.CurrentCounter / lMissionData.GetScaledTarget(), 0 );
        }

        // Remove the extra balls from the grid
        while(m_BallGrid.transform.childCount > lMissionData.GetPoints())
        {
            Transform ball = m_BallGrid.transform.GetChild(0);
            // The loop only ends if ObjectAttach takes the ball out of the grid, because
            // deactivating a child does not lower childCount; GetChild(0) then finds the next
            // ball.
            Generic.ObjectAttach(ball, transform);
            ball.gameObject.SetActive(false);
        }
        // Lays out the remaining balls again so the removed ones leave no gaps.
        m_BallGrid.Reposition();

        // The sprite is only updated while the UI singleton exists; otherwise it keeps whatever it
        // showed before.
        if(SingletonMonoBehaviour<UI>.Instance != null)
        {
            SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Sprite, lMissionData.GetSpriteName());
        };

        m_CardColourSprite.color = m_NormalColour;

        // Rare missions get the rare colour and the corner gem that GetGem returns; every other
        // type gets the normal colour with the corner hidden.
        if(lMissionData.m_MissionType == Mission.EMissionType.Rare)
        {
            m_CardColourSprite.color = m_RareColour;
            m_RareCorner.SetActive(true);
        }
        else
        {
            m_CardColourSprite.color = m_NormalColour;
            m_RareCorner.SetActive(false);
        }

        // Skip button
        if(lShowAsComplete)
        {
            m_SkipButton.gameObject.SetActive(false);
        }
        else
        {
            // Without a delegate the button is hidden, but its onClick list is still replaced with
            // a one-element list.
            m_SkipButton.gameObject.SetActive(lSkipDelegate != null);
            m_SkipButton.onClick = new List<EventDelegate>{lSkipDelegate};
        }

        // Init leaves the card undarkened but at zero alpha, so it stays invisible until
        // TweenAlpha or SetAlpha raises m_CardBase's alpha.
        Darken(0);
        m_CardBase.alpha = 0;
    }

    public void SetCardOnTop(bool lOnTop)
    {
        // Only the card on top keeps its skip button clickable and shows its progress bar and goal
        // label.
        m_SkipButton.enabled = lOnTop;
        m_ProgressBar.gameObject.SetActive(lOnTop);
        m_GoalLabel.gameObject.SetActive(lOnTop);
    }

    // -------------------------------------------------------------------------
    // Tweening
    // -------------------------------------------------------------------------
    public Vector3 GetCardPos() { return m_CardBase.transform.localPosition; }
    public void Darken(float lValue) { m_Darken.alpha = lValue; }

    public void TweenPosition(Vector3 lFrom, Vector3 lTo, float lDelay = 0, EventDelegate lOnComplete = null)
    { 
        m_PositionTween.from = lFrom;
        m_PositionTween.to = lTo;
        m_PositionTween.delay = lDelay;
        // A null callback clears onFinished, so the callback from an earlier tween does not fire
        // again when this one ends.
        m_PositionTween.onFinished = ( lOnComplete == null ? null : new List<EventDelegate>{lOnComplete} );
        
        // Resetting before playing makes every call restart from lFrom, even if the tween has
        // already played.
        m_PositionTween.ResetToBeginning();
        m_PositionTween.PlayForward();
    }

    public void TweenAlpha(float lFrom, float lTo, float lDelay = 0, EventDelegate lOnComplete = null)
    {
        // Any negative lFrom means "start from the current alpha", so TweenAlpha(-1, 0) fades out
        // from wherever the card is now, without a jump.
        if(lFrom < 0)
        {
            lFrom = m_CardBase.alpha;
        }

        m_AlphaTween.from = lFrom;
        m_AlphaTween.to = lTo;
        m_AlphaTween.delay = lDelay;
        m_AlphaTween.onFinished = new List<EventDelegate>{ lOnComplete };
        
        m_AlphaTween.ResetToBeginning();
        m_AlphaTween.PlayForward();
    }

    public void SetPosition(Vector3 lPosition)
    {
        m_CardBase.transform.localPosition = lPosition;
    }

    public void SetAlpha(float lAlpha)
    {
        m_CardBase.alpha = lAlpha;
    }

    // -------------------------------------------------------------------------
    // Effects
    // -------------------------------------------------------------------------

    /// <summary>
    /// Get the ball that needs to be jumped to
    /// We iterate the entire list incase there are null elements
    /// Return null if there is no ball
    /// </summary>
    public GameObject GetPointBall()
    {
        // Returns the "Anchor" child of the first ball in grid order whose anchor is active itself
        // (activeSelf ignores the parents); balls without such a child are skipped.
        for(int i = 0; i < m_BallGrid.transform.childCount; ++i)
        {
            Transform ball = m_BallGrid.transform.GetChild(i);
            Transform fx = ball.transform.FindChild("Anchor");
            if(fx != null && fx.gameObject.activeSelf)
                return fx.gameObject;
        }

        return null;
    }

    public GameObject GetGem()
    {
        // Only rare missions have a gem to hand out, and that gem is the corner object Init turned
        // on.
        if(m_Mission.m_MissionType == Mission.EMissionType.Rare)
        {
            return m_RareCorner;
        }

        return null;
    }

    // -------------------------------------------------------------------------
    public void SetDepth(int lDepth)
    {
        // The card's panel takes lDepth and its bar lDepth + 1, so the bar draws above the card;
        // cards need depths at least 2 apart so that one card's bar does not share a depth with
        // the next card's panel.
        this.GetComponent<UIPanel>().depth = lDepth;
        m_ProgressBar.SetDepth( lDepth + 1 );
    }
}
