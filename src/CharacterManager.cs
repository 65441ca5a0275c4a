using System.Collections.Generic;
using FuzzNetClient.Store.Core;
using UnityEngine;

/// <summary>
/// Builds the player's character, outfit and trolley from the settings Outfit_Character (eAvatar
/// index), Outfit_Outfit and Outfit_Trolley (store item names), plus the store previews and the
/// popup window the character is shown in.
/// </summary>
public class CharacterManager : SingletonMonoBehaviour<CharacterManager>
{
    public class WindowDisplayData
    {
        public Vector2 FocalPoint;
        public float Scale;
        public float Rotation;
    }

    // Indexed by eAvatar; CharacterHandler.CharacterIndex matches these prefixes.
    internal static readonly string[] kCharacterNames = { "hugocharacter", "hugolinacharacter" };
    const string kDefaultTrolley = "default_cart";

    /// <summary>
    /// Inactive templates indexed by eAvatar; every character shown is a copy.
    /// </summary>
    public CharacterHandlerHugo[] m_Characters;
    public Trolley m_Trolley;
    public TwitchInfo m_Twitch;
    public AnimationCurve m_TrolleyHandleCurve;

    CharacterHandlerHugo m_Character;
    CharacterHandlerHugo m_OppositeCharacter;

    Transform m_WindowTarget;
    Quaternion m_TargetRotation;
    Vector3 m_TargetScale;

    public int CharacterIndex
    {
        get
        {
            if (m_Character != null)
            {
                return m_Character.CharacterIndex;
            }
            int lIndex;
            User.Instance.GetSetting("Outfit_Character", out lIndex);
            return lIndex;
        }
    }

    public eAvatar CharacterEnum { get { return (eAvatar)CharacterIndex; } }

    #region Loading

    public void ReloadCharacter()
    {
        if (m_Character != null)
        {
            Destroy(m_Character.gameObject);
            m_Character = null;
        }
        ResetCharacter();
    }

    /// <summary>
    /// Dresses the character as the settings say and registers the powers of what is worn.
    /// </summary>
    public void ResetCharacter()
    {
        int lIndex;
        User.Instance.GetSetting("Outfit_Character", out lIndex);
        eAvatar lAvatar = (eAvatar)lIndex;
        string lOutfit;
        if (!User.Instance.GetSetting("Outfit_Outfit", out lOutfit) || !lOutfit.StartsWith(kCharacterNames[lIndex]))
        {
            lOutfit = DefaultOutfit(lAvatar);
        }
        LoadCharacter(lAvatar, lOutfit, TrolleySetting());

        Dictionary<string, string> lWorn = new Dictionary<string, string>();
        lWorn.Add("Outfit", lOutfit);
        OutfitPowerManager.Instance.RegisterOutfit(lWorn);
        RefreshTrolley();

        if (m_Twitch.m_TwitchList != null && m_Twitch.m_TwitchList.Length > 0)
        {
            m_Character.End_Twitch();
            m_Character.m_AnimationManager.PlayAnimation(m_Twitch.m_IdleAnimation, false);
            m_Character.Begin_Twitch(m_Twitch);
        }
    }

    /// <summary>
    /// Shows the given look without touching the settings.
    /// </summary>
    public void LoadCharacter(eAvatar lAvatar, string lGear, string lSkateboard)
    {
        if (m_Character == null || m_Character.CharacterIndex != (int)lAvatar)
        {
            if (m_Character != null)
            {
                Destroy(m_Character.gameObject);
            }
            m_Character = CreateCharacter(lAvatar, CharacterHandlerHugo.CharacterType.Main, HugoController.Instance.m_CharacterAnchor);
        }
        m_Character.ChangeItem("Outfit", lGear);
        m_Trolley.gameObject.SetActive(true);
        m_Trolley._ChangeTrolley(lSkateboard);
    }

    /// <summary>
    /// Puts the settings' trolley back, with the trail of its owned upgrades.
    /// </summary>
    public void RefreshTrolley()
    {
        string lTrolley = TrolleySetting();
        m_Trolley._ChangeTrolley(lTrolley);
        OutfitPowerManager.Instance.RegisterSkateboard(lTrolley);
        GameObject lTrail = OutfitPowerManager.Instance.SkateboardTrail();
        if (lTrail != null)
        {
            m_Trolley.AttachTrolleyTrail(lTrail);
        }
        else
        {
            m_Trolley.RemoveTrolleyTrail();
        }
    }

    /// <summary>
    /// The character not being played, kept hidden in its default outfit. None picks the other one.
    /// </summary>
    public void InitOppositeCharacter(eAvatar lAvatar = eAvatar.None)
    {
        if (lAvatar == eAvatar.None)
        {
            lAvatar = CharacterEnum == eAvatar.Miderel ? eAvatar.Hugolina : eAvatar.Miderel;
        }
        if (m_OppositeCharacter != null)
        {
            Destroy(m_OppositeCharacter.gameObject);
        }
        m_OppositeCharacter = CreateCharacter(lAvatar, CharacterHandlerHugo.CharacterType.Opposite, transform);
        m_OppositeCharacter.ChangeItem("Outfit", DefaultOutfit(lAvatar));
        m_OppositeCharacter.gameObject.SetActive(false);
    }

    /// <summary>
    /// A store preview wearing the item; the caller places and destroys it.
    /// </summary>
    public CharacterHandlerHugo InitUICharacter(string lItemName)
    {
        eAvatar lAvatar = lItemName.StartsWith(kCharacterNames[(int)eAvatar.Hugolina]) ? eAvatar.Hugolina : eAvatar.Miderel;
        CharacterHandlerHugo lCharacter = CreateCharacter(lAvatar, CharacterHandlerHugo.CharacterType.UI, transform);
        lCharacter.ChangeItem("Outfit", lItemName);
        return lCharacter;
    }

    CharacterHandlerHugo CreateCharacter(eAvatar lAvatar, CharacterHandlerHugo.CharacterType lType, Transform lParent)
    {
        CharacterHandlerHugo lCharacter = Instantiate(m_Characters[(int)lAvatar]);
        // CharacterHandler destroys its materials with itself, so each copy gets its own.
        lCharacter.m_FaceMaterial = Instantiate(lCharacter.m_FaceMaterial);
        lCharacter.m_BodyMaterial = Instantiate(lCharacter.m_BodyMaterial);
        lCharacter.Init(kCharacterNames[(int)lAvatar], lType);
        Generic.ObjectAttach(lCharacter.transform, lParent);
        lCharacter.gameObject.SetActive(true);
        return lCharacter;
    }

    string TrolleySetting()
    {
        string lTrolley;
        if (!User.Instance.GetSetting("Outfit_Trolley", out lTrolley))
        {
            lTrolley = kDefaultTrolley;
        }
        return lTrolley;
    }

    static string DefaultOutfit(eAvatar lAvatar)
    {
        // The free outfit each character starts in, e.g. "hugocharacter_miderel_outfit".
        return kCharacterNames[(int)lAvatar] + "_" + lAvatar.ToString().ToLower() + "_outfit";
    }

    /// <summary>
    /// An item is hidden when one of its characters has no template in this build.
    /// </summary>
    public static bool CheckHidden(StoreItem lItem)
    {
        if (lItem == null)
        {
            return true;
        }
        CharacterHandlerHugo[] lTemplates = Instance.m_Characters;
        foreach (eAvatar lAvatar in lItem.GetCharacters())
        {
            if ((int)lAvatar >= lTemplates.Length || lTemplates[(int)lAvatar] == null)
            {
                return true;
            }
        }
        return false;
    }

    public int GetCharacterTokens(string lCharacter)
    {
        int lTokens;
        User.Instance.GetSetting("Tokens_" + lCharacter, out lTokens);
        return lTokens;
    }

    #endregion
    #region Display window

    /// <summary>
    /// Starts a window showing lTarget. The window's screen position only matters to a renderer; the
    /// target's rotation and scale come back when the window stops.
    /// </summary>
    public void SetupDisplayWindow(Vector2 lPosition, Transform lTarget)
    {
        StopDisplayWindow();
        m_WindowTarget = lTarget;
        m_TargetRotation = lTarget.localRotation;
        m_TargetScale = lTarget.localScale;
    }

    public void DisplayCharacterWindow(Vector2 lFocalPoint, float lScale, float lRotation)
    {
        SetupDisplayWindow(lFocalPoint, m_Character.transform);
        DisplayWindowPosition(lFocalPoint, lScale, lRotation);
    }

    public void DisplayWindowPosition(Vector2 lFocalPoint, float lScale, float lRotation)
    {
        if (m_WindowTarget == null)
        {
            return;
        }
        m_WindowTarget.localScale = m_TargetScale * lScale;
        m_WindowTarget.localRotation = Quaternion.Euler(0, lRotation, 0);
    }

    public void StopDisplayWindow()
    {
        if (m_WindowTarget != null)
        {
            m_WindowTarget.localRotation = m_TargetRotation;
            m_WindowTarget.localScale = m_TargetScale;
        }
        m_WindowTarget = null;
    }

    #endregion
    #region Face rendering

    /// <summary>
    /// The child named lName holding a face's UV layout, switched on while the face is drawn.
    /// </summary>
    public GameObject FindUVRefrence(string lName)
    {
        Transform lChild = transform.Find(lName);
        return lChild != null ? lChild.gameObject : null;
    }

    public void FaceRender(RenderTexture lTarget)
    {
        // The face camera would draw the UV reference into lTarget; the stand-in engine draws nothing,
        // and the chosen eye and mouth textures already sit on the segment materials.
    }

    public Texture2D LoadTextureResource(string lPath, Texture2D lDefault, bool lWarnIfMissing)
    {
        Texture2D lTexture = Resources.Load(lPath, typeof(Texture2D)) as Texture2D;
        if (lTexture == null)
        {
            if (lWarnIfMissing)
            {
                Debug.LogWarning("[CharacterManager] Missing texture " + lPath);
            }
            return lDefault;
        }
        return lTexture;
    }

    #endregion
}
