/*
 * Animates a character's face by drawing a base face plus chosen eye and mouth textures into a
 * render texture that the face material shows. In each LateUpdate, DetectFaceChange reads the
 * wanted indices from the face bone's local scale and a random blink timer, and raises
 * m_RenderAvatar when they change. RenderAvatar then redraws once and clears the flag. Start must
 * create the render texture before the first LateUpdate, and Awake resolves the bones that
 * ChangeItem binds swapped clothing to. Begin_Twitch and End_Twitch run an Invoke loop of random
 * twitch animations that reschedules itself.
 */
using UnityEngine;

[System.Serializable]
public class TwitchInfo
{
	public float m_MinTime;
	public float m_MaxTime;
	public string[] m_TwitchList;
	public string m_IdleAnimation = string.Empty;

	public float RandomTime()
	{
		return Random.Range(m_MinTime, m_MaxTime);
	}
}

public class CharacterHandler : MonoBehaviour
{
	public Transform HeadBoneTransform { get { return m_HeadBoneTransform;	} }

	public string CharacterName { get { return m_Name; } set { m_Name = value; } }

	/// <summary>
	/// Prefixes are tested in order: the second prefix gives 1, while the first prefix, any other
	/// name and an empty name all give 0.
	/// </summary>
	public int CharacterIndex 
	{
		get
		{
			if (m_Name.StartsWith("hugocharacter"))
				return 0;
			if (m_Name.StartsWith("hugolinacharacter"))
				return 1;
			return 0;
		}
	}

	public AnimationManager CharacterAnimationManager { get { return m_AnimationManager; } set { m_AnimationManager = value; } }

	public Texture2D m_Face;
	public Texture2D[] m_EyeTexture;
	public Texture2D[] m_MouthTexture;

	public float m_EyesBlinkMin;
	public float m_EyesBlinkMax;
	public float m_EyesOpenMin;
	public float m_EyesOpenMax;

	public string m_UVRefrenceName = string.Empty;
	public SkinnedMeshRenderer m_SkinnedMeshRenderer;
	[Header("- Bone Transforms -")]
	public Transform m_ShadowBoneTransform;
	public Transform m_FaceBoneTransform;
	public Transform m_HeadBoneTransform;
	public Transform m_MeshTransform;
	public Transform m_RootBoneTransform;

	[Header("- Materials -")]
	public Material m_FaceMaterial;
	public Material m_BodyMaterial;
	public Material[] m_SegmentMaterial;
	[Header("- Animation -")]
	public AnimationManager m_AnimationManager;

	public ShuffleBag<string> m_OutfitTwitchAnimations;

	/// <summary>
	/// Pending eye and mouth indices hold -1 when nothing is pending; the Old values keep the last
	/// applied index, and the Current values are what RenderAvatar draws.
	/// </summary>
	private int m_MouthIndex = -1;
	private int m_OldMouthIndex = -1;
	private int m_CurrentMouthIndex;
	private int m_EyeIndex = -1;
	private int m_OldEyeIndex = -1;
	private int m_CurrentEyeIndex;
	private bool m_Blink;
	private float m_BlinkTimer;
	private bool m_RenderAvatar;
	private bool m_StoreRenderAvatar;
	private bool m_FaceChangeEnabled  = true;
	private RenderTexture m_RenderTexture;
	private GameObject m_UVRefrence;
	private GameObject m_ClothingObject;
	private Vector3 m_OldFaceBoneScale = Vector3.zero;
	private Transform[] m_BoneList = null;

	private string m_Name = string.Empty;
	private TwitchInfo m_CurrentTwitch;

	#region Hide / Show

	/// <summary>
	/// Runs only when an OutfitItem is present. It maps each of that item's bone names to the first
	/// transform with that name under the root bone, leaving null where none matches. Without an
	/// OutfitItem, m_BoneList stays null, and ChangeItem assigns it to clothing meshes as it is.
	/// </summary>
	public virtual void Awake()
	{
		var lOutfitItem = GetComponent<OutfitItem>();
		if (lOutfitItem != null)
		{
			var lTransformList = m_RootBoneTransform.GetComponentsInChildren<Transform>();
			m_BoneList = new Transform[lOutfitItem.bones.Length];
			for (int i = 0; i < m_BoneList.Length; i++)
			{
				for (int k = 0; k < lTransformList.Length; k++)
				{
					if (lTransformList[k].name == lOutfitItem.bones[i])
					{
						m_BoneList[i] = lTransformList[k];
						break;
					}
				}
			}
		}
	}

	public virtual void Start()
	{
		switch (PerformanceDetector.Instance.performanceLevel)
		{
		case PerformanceDetector.PerformanceLevel.HIGH:
			m_RenderTexture = new RenderTexture(512, 512, 16);
			break;
		case PerformanceDetector.PerformanceLevel.MEDIUM:
			m_RenderTexture = new RenderTexture(512, 512, 16);				 
			break;
		case PerformanceDetector.PerformanceLevel.LOW:
			m_RenderTexture = new RenderTexture(256, 256, 16);
			break;
		case PerformanceDetector.PerformanceLevel.UNKNOWN:
			m_RenderTexture = new RenderTexture(512, 512, 16);
			break;
		default:
			break;
		}

		m_RenderTexture.Create();
		m_RenderTexture.name = "Avatar Render Texture";

		m_FaceMaterial.mainTexture = m_RenderTexture;

		// A scale of ten on each axis makes the first DetectFaceChange see a change on y and z, so
		// the starting indices come from the bone.
		m_OldFaceBoneScale = Vector3.one * 10.0f;
		DetectFaceChange();
		m_RenderAvatar = true;

		m_Blink = false;
		m_BlinkTimer = Random.Range(m_EyesOpenMin, m_EyesOpenMax);
		m_OldMouthIndex = 0;

		ResetShadow();

		m_UVRefrence = CharacterManager.Instance.FindUVRefrence(m_UVRefrenceName);

		m_AnimationManager.PreLoadAnimation();
				
		if (m_SkinnedMeshRenderer != null)
		{
			m_SkinnedMeshRenderer.materials[0].CopyPropertiesFromMaterial(m_BodyMaterial);
			m_SkinnedMeshRenderer.materials[1].CopyPropertiesFromMaterial(m_FaceMaterial);
		}
	}

	/// <summary>
	/// Runs after animation has posed the bone this frame. Face reads, and with them the blink
	/// timer, pause while the face bone is inactive or the mesh is off-screen.
	/// </summary>
	public virtual void LateUpdate()
	{
		if (m_FaceBoneTransform.gameObject.activeInHierarchy)
		{
			if (m_SkinnedMeshRenderer != null && m_SkinnedMeshRenderer.isVisible == true)
				DetectFaceChange();
		}

		if (m_RenderAvatar || m_StoreRenderAvatar)
		{
			RenderAvatar();
			if (m_StoreRenderAvatar)
			{
				m_StoreRenderAvatar = false;
				StoreRenderTexture();
			}
		}
	}

	public virtual void OnDestroy()
	{
		Destroy(m_FaceMaterial);
		Destroy(m_BodyMaterial);
		Destroy(m_RenderTexture);
	}
	#endregion
	#region Unity Callbacks

	public virtual void OnApplicationFocus(bool lState)
	{
		if (lState == true)
			m_RenderAvatar = true;
	}

	public virtual void OnApplicationPause(bool lState)
	{
		if (lState == true)
			m_RenderAvatar = true;
	}
	#endregion
	#region Face Animation

	/// <summary>
	/// The blink timer alternates between two states. A blink forces eye index 0 for a random blink
	/// length, and opening restores the last eye index unless one is pending. The wanted indices
	/// come from the bone's local scale: z for eyes, y for mouth.
	/// </summary>
	public virtual void DetectFaceChange()
	{
		if (m_FaceBoneTransform != null)
		{
			m_BlinkTimer -= Time.deltaTime;
			if (m_BlinkTimer <= 0.0f)
			{
				m_Blink = !m_Blink;
				if (m_Blink)
				{
					m_BlinkTimer = Random.Range(m_EyesBlinkMin, m_EyesBlinkMax);
					if (m_CurrentEyeIndex != 0)
					{
						m_CurrentEyeIndex = 0;
						m_RenderAvatar = true;
					}
				}
				else
				{
					m_BlinkTimer = Random.Range(m_EyesOpenMin, m_EyesOpenMax);
					if (m_EyeIndex < 0)
						m_EyeIndex = m_OldEyeIndex;
				}
			}

			// A z change of 0.01 or more only records a pending index; z = 0.3 gives round(3) - 1
			// = 2, clamped to the eye textures. The index is applied, with a redraw if it differs,
			// on a later call once z holds steady (the scale is stored at the end of each call)
			// and the eyes are open.
			if (Mathf.Abs(m_OldFaceBoneScale.z - m_FaceBoneTransform.localScale.z) >= 0.01f)
				m_EyeIndex = Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(m_FaceBoneTransform.localScale.z * 10.0f)) - 1, 0, m_EyeTexture.Length - 1);
			else if (m_Blink == false && m_EyeIndex >= 0)
			{
				m_EyeIndex = Mathf.Clamp(m_EyeIndex, 0, m_EyeTexture.Length - 1);
				if (m_CurrentEyeIndex != m_EyeIndex)
					m_RenderAvatar = true;
				m_CurrentEyeIndex = m_OldEyeIndex = m_EyeIndex;
				m_EyeIndex = -1;
			}

			// The mouth follows the same rule on y but does not wait for blinks.
			if (Mathf.Abs(m_OldFaceBoneScale.y - m_FaceBoneTransform.localScale.y) >= 0.01f )
				m_MouthIndex	= Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(m_FaceBoneTransform.localScale.y	 * 10.0f)) - 1, 0, m_MouthTexture.Length - 1);
			else if (m_MouthIndex >= 0)
			{
				m_MouthIndex = Mathf.Clamp(m_MouthIndex, 0, m_MouthTexture.Length - 1);
				if (m_CurrentMouthIndex != m_MouthIndex)
					m_RenderAvatar = true;
				m_CurrentMouthIndex = m_OldMouthIndex = m_MouthIndex;
				m_MouthIndex = -1;
			}

			m_OldFaceBoneScale = m_FaceBoneTransform.localScale;
		}	
	}

	/// <summary>
	/// Beyond clearing the flag and discarding the old contents, this does nothing unless Start
	/// found a UV reference object. That object is active only while the character manager renders
	/// it into the texture, after segment materials 3, 1 and 2 receive the face, eye and mouth
	/// textures.
	/// </summary>
	public void RenderAvatar()
	{
		m_RenderAvatar = false;
		m_RenderTexture.DiscardContents();

		if (m_UVRefrence != null)
		{
			m_SegmentMaterial[3].mainTexture = m_Face;
			m_SegmentMaterial[1].mainTexture = m_EyeTexture[m_CurrentEyeIndex];
			m_SegmentMaterial[2].mainTexture = m_MouthTexture[m_CurrentMouthIndex];
			m_UVRefrence.SetActive(true);
			CharacterManager.Instance.FaceRender(m_RenderTexture);
			m_UVRefrence.SetActive(false);
		}
	}

	/// <summary>
	/// Queues eye index 1 and mouth index 0, opens the eyes and restarts the blink timer at one
	/// second. The next DetectFaceChange that sees a steady scale applies them.
	/// </summary>
	public void ResetFace()
	{
		m_BlinkTimer = 1f;
		m_Blink = false;
		m_OldEyeIndex = m_EyeIndex = 1;
		m_OldMouthIndex = m_MouthIndex = 0;
		m_RenderAvatar = true;
	}

	private void StoreRenderTexture()
	{

	}

	private void ChangeFace(Vector3 lScale)
	{
		m_EyeIndex = Mathf.Clamp(Mathf.RoundToInt(lScale.z * 10.0f) - 1, 0, m_EyeTexture.Length - 1);
		m_MouthIndex = Mathf.Clamp(Mathf.RoundToInt(lScale.y * 10.0f) - 1, 0, m_MouthTexture.Length - 1);

		m_OldFaceBoneScale = lScale;
	}
	#endregion
	#region Features

	public void ResetShadow()
	{
		HugoController.Instance.m_FloorTransform.gameObject.SetActive(true);
		HugoController.Instance.m_FloorTransform.rotation = Quaternion.identity;
		m_ShadowPos = HugoController.Instance.m_HugoTransform.position;
	}

	public void CharacterAdditiveColour(Color lColor)
	{
		m_BodyMaterial.SetColor("_FFAddativeColor", lColor);
		m_FaceMaterial.SetColor("_FFAddativeColor", lColor);
	}

	/// <summary>
	/// Does nothing when an item with the same name is already attached. Otherwise it unloads the
	/// old body texture and destroys the current renderer's material instances and the old item. It
	/// then loads the prefab from Characters/name/category/item, with category and item
	/// lower-cased, and requests its texture from the same path with _col appended.
	/// </summary>
	public void ChangeItem(string lCategory, string lName)
	{
		if (m_ClothingObject == null || m_ClothingObject.name != lName)
		{
			if (m_ClothingObject != null)
			{
				Resources.UnloadAsset(m_BodyMaterial.mainTexture);
				foreach (Material lMaterial in m_SkinnedMeshRenderer.materials)
				{
					Destroy(lMaterial);
				}
				Destroy(m_ClothingObject);
			}

			string lTextureName = string.Format("Characters/{0}/{1}/{2}", m_Name, lCategory.ToLower(), lName.ToLower());

			Texture2D lTexture = CharacterManager.Instance.LoadTextureResource(lTextureName + "_col", null, true);

			Debug.Log("ChangeItem - " + lTextureName);

			GameObject lClothingPrefab = Resources.Load(lTextureName,typeof(GameObject)) as GameObject;

			if (lClothingPrefab != null)
			{
				m_BodyMaterial.mainTexture = lTexture;
			    GameObject lClothingInstance = Instantiate(lClothingPrefab);
				lClothingInstance.name = lName;

				m_ClothingObject = lClothingInstance;

				Generic.ObjectAttach( lClothingInstance.transform, m_MeshTransform);
				Generic.ForceLayer(lClothingInstance,m_MeshTransform.gameObject.layer);

				SkinnedMeshRenderer[] lMeshArray = lClothingInstance.GetComponentsInChildren<SkinnedMeshRenderer>();

				if (lMeshArray != null)
				{
					m_SkinnedMeshRenderer = lMeshArray[0];
					m_SkinnedMeshRenderer.materials[0].CopyPropertiesFromMaterial(m_BodyMaterial);
					m_SkinnedMeshRenderer.materials[1].CopyPropertiesFromMaterial(m_FaceMaterial);

					// Binds every skinned mesh of the new item to this character's root bone and
					// to the bone array built in Awake, so the clothing deforms with the
					// character's skeleton.
					for (int i = 0; i < lMeshArray.Length; i++)
					{
						lMeshArray[i].rootBone = m_RootBoneTransform;
						lMeshArray[i].bones = m_BoneList;
					}
				}
			}
		}
	}

	/// <summary>
	/// Each call schedules one more TwitchInvoke; End_Twitch cancels all of them.
	/// </summary>
	public void Begin_Twitch(TwitchInfo lTwitchInfo)
	{
		m_CurrentTwitch = lTwitchInfo;
		m_OutfitTwitchAnimations = new ShuffleBag<string>(m_CurrentTwitch.m_TwitchList);
		Invoke("TwitchInvoke", m_CurrentTwitch.RandomTime());															
	}

	public void End_Twitch()
	{
		CancelInvoke("TwitchInvoke");
		m_OutfitTwitchAnimations = null;
		m_CurrentTwitch = null;
	}

	/// <summary>
	/// Twitches only while the idle animation is playing, then queues idle and waits for the twitch
	/// length plus a random delay. Otherwise it retries after a random delay. The loop stops once
	/// End_Twitch clears m_CurrentTwitch.
	/// </summary>
	private void TwitchInvoke()
	{
		if (m_CurrentTwitch != null)
		{
			if(m_AnimationManager.IsPlaying(m_CurrentTwitch.m_IdleAnimation))
			{
				string lAnimationName = m_OutfitTwitchAnimations.Next();
				m_AnimationManager.PlayAnimation(lAnimationName, false);
				m_AnimationManager.PlayAnimationQueued(m_CurrentTwitch.m_IdleAnimation);
				Invoke("TwitchInvoke", HugoController.Instance.AnimationTime(lAnimationName) + m_CurrentTwitch.RandomTime());
			}
			else
				Invoke("TwitchInvoke", m_CurrentTwitch.RandomTime());
		}
	}
	#endregion
	
	protected Vector3 m_ShadowPos = Vector3.zero;
}
