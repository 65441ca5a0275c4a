/*
 * Keeps window display data and uses it to drive the shared CharacterManager and HugoController to
 * show a character in a popup. Setup loads avatar, gear and skateboard, places the display window,
 * starts SkateboardIn at time 1.0 and queues BoardCycle after it. ResetCharacter returns
 * everything to the front-end state.
 */
using UnityEngine;
using System;

// A helper class to contain the details of a character, such as their Avatar, Gear, etc
[Serializable]
public class PopupCharacterHandler
{
    public CharacterManager.WindowDisplayData displayData;

    public void SetupCharacterForPopup (CharacterManager.WindowDisplayData lDisplayData, eAvatar lAvatar, string lGear, string lHeadgear, string lSkateboard)
    {
        // Null data keeps whatever display data was set before.
        if (lDisplayData != null)
        {
            displayData = lDisplayData;
        }
        SingletonMonoBehaviour<CharacterManager>.Instance.LoadCharacter(lAvatar, lGear, lSkateboard);
        UpdateCharacterPosition();
        // Trigger an animation state
        SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationInstant ("SkateboardIn", true);
        SingletonMonoBehaviour<HugoController>.Instance.GetAnimationState ("SkateboardIn").time = 1.0f;
        SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationQueued ("BoardCycle");
    }

    public void UpdateCharacterPosition ()
    {
        // Without display data the character window is not positioned.
        if (displayData == null)
            return;

        SingletonMonoBehaviour<CharacterManager>.Instance.DisplayCharacterWindow (displayData.FocalPoint, displayData.Scale, displayData.Rotation);
    }
    
    public void ResetCharacter ()
    {
        SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationInstant ("FrontEnd", true);
        SingletonMonoBehaviour<CharacterManager>.Instance.StopDisplayWindow ();
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetCharacter ();
        SingletonMonoBehaviour<CharacterManager>.Instance.RefreshTrolley();
        SingletonMonoBehaviour<UI>.Instance.FrontendCharacterUpdate();
    }
}
