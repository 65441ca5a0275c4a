/*
 * Extends the face handler with a role (main, opposite or UI) that decides whether the character
 * plays sounds. Init sets the role, and only the main role looks up the floor and subscribes to
 * the controller's action callback, which maps each action to its audio pool. Each LateUpdate
 * first does work for the current game state (footsteps in the Boss state, shadow following in the
 * main menu) and then runs the base face update.
 */
using UnityEngine;

public class CharacterHandlerHugo : CharacterHandler
{
	public enum CharacterType
	{
		Main,
		Opposite,
		UI
	}

	public bool Opposite { get { return m_CharacterType == CharacterType.Opposite; } }
	
	[Header("- Footsteps -")]
	public float m_FoostepThreshold;
	public AudioPoolRandomClip m_FootSound;
	public Transform m_LeftFootBoneTransform;
	public Transform m_RightFootBoneTransform;

	[Header("~ Audio ~")]
	public AudioPoolRandomClip m_AudioJump;
	public AudioPoolRandomClip m_AudioLand;
	public AudioPoolRandomClip m_AudioSlam;
	public AudioPoolRandomClip m_AudioDuck;
	public AudioPoolRandomClip m_AudioDoubleJump;
	public AudioPoolRandomClip m_AudioLaneSwap;
	public AudioPoolRandomClip m_AudioGlance;
	public AudioPoolRandomClip m_AudioScream;
	public AudioPoolRandomClip m_AudioDeath;

	/// <summary>
	/// Defaults to UI, so a handler that is never given Init plays no footsteps or action sounds.
	/// </summary>
	private	CharacterType		m_CharacterType	= CharacterType.UI;
	private bool				m_LeftFootDown;
	private bool				m_RightFootDown;

	private Transform	 		m_Floor;

	public void Init(string lCharacterName, CharacterType lCharacterType)
	{
		CharacterName = lCharacterName;
		m_CharacterType = lCharacterType;
		if (m_CharacterType == CharacterType.Main)
		{
			m_Floor = HugoController.Instance.transform.FindChild("Floor");
			HugoController.Instance.CharacterActionCallback += CharacterActionCallback;
		}
	}

	/// <summary>
	/// Unsubscribes whatever the role is; removing a handler that was never added leaves the event
	/// unchanged.
	/// </summary>
	public override void OnDestroy()
	{
		HugoController.Instance.CharacterActionCallback -= CharacterActionCallback;
		base.OnDestroy();
	}

	public override void LateUpdate()
	{
		switch (GameController.Instance.state)
		{
		case GameController.State.Boss:
			DoFootsteps();
			break;
		case GameController.State.MainMenu:
			// Moves the floor object under the shadow bone on x and z, keeping the y that
			// ResetShadow set.
			if (m_ShadowBoneTransform != null)
			{
				m_ShadowPos.x = m_ShadowBoneTransform.position.x;
				m_ShadowPos.z = m_ShadowBoneTransform.position.z;
				HugoController.Instance.m_FloorTransform.position = m_ShadowPos;
			}
			break;
		}
		base.LateUpdate();
	}

	/********************
	 * Footsteps
	 ********************/

	private void DoFootsteps()
	{
		// Each foot plays one step sound when it first drops below the threshold height above the
		// floor. It re-arms only after rising back above that height, so a foot resting on the
		// ground plays once.
		if (m_CharacterType == CharacterType.Main && m_LeftFootBoneTransform != null && m_RightFootBoneTransform != null && m_Floor != null)
		{
			if (m_LeftFootBoneTransform.position.y - m_Floor.position.y < m_FoostepThreshold)
			{
				if (m_LeftFootDown == false)
				{
					m_LeftFootDown = true;
					m_FootSound.PlayClip();
				}
			}
			else
				m_LeftFootDown = false;

			if (m_RightFootBoneTransform.position.y - m_Floor.position.y < m_FoostepThreshold)
			{
				if (m_RightFootDown == false)
				{
					m_RightFootDown = true;
					m_FootSound.PlayClip();
				}
			}
			else
				m_RightFootDown = false;
		}
	}

	void CharacterActionCallback(HugoController.eAction lAction)
	{
		if (m_CharacterType == CharacterType.Main)
		{
			switch (lAction)
			{
			case HugoController.eAction.Jumnp:
				m_AudioJump.PlayClip();
				break;
			case HugoController.eAction.DoubleJump:
				m_AudioDoubleJump.PlayClip();
				break;
			case HugoController.eAction.Land:
				m_AudioLand.PlayClip();
				break;
			case HugoController.eAction.Duck:
				m_AudioDuck.PlayClip();
				break;
			case HugoController.eAction.Slam:
				m_AudioSlam.PlayClip();
				break;
			case HugoController.eAction.LaneChange:
				m_AudioLaneSwap.PlayClip();
				break;
			case HugoController.eAction.Glance:
				m_AudioGlance.PlayClip();
				break;
			case HugoController.eAction.Scream:
				m_AudioScream.PlayClip();
				break;
			case HugoController.eAction.Death:
				m_AudioDeath.PlayClip();
				break;
			case HugoController.eAction.Revive:
				break;
			}
		}
	}
}
