/*
 * Drives the cart visuals around Hugo. It swaps the cart model, loaded from Resources by name, and
 * spins wheel transforms by the distance moved. It places and fades a ground shadow, hides the
 * model when the chassis is scaled down, and runs the rotor blades. On high performance devices
 * only, it emits wheel sparks on landings, ducks and slams, and after random distances. Awake
 * needs the HugoController singleton to have RotorBlades and TrolleyFloor children. LateUpdate
 * runs floor, wheels, rotor, handle swing and hide check in that order. Wheels spin only after
 * _ChangeTrolley fills the wheel list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Trolley : MonoBehaviour
{
    Transform m_Transform;
    /// <summary>
    /// Direct children of the loaded model whose names contain "wheel". Null until the first
    /// _ChangeTrolley, which makes UpdateWheels do nothing.
    /// </summary>
    List<Transform> m_Wheels;

    /// <summary>
    /// Position at the previous wheel update, used to measure the distance moved each frame.
    /// </summary>
    Vector3 m_LastPosition;

    Vector3 m_FloorPosition;
    Transform m_TrolleyFloorTransform;
    Material m_ShadowMaterial;

    float m_WheelRadius = 0.5f;

    bool m_TrolleyHidden;

    /// <summary>
    /// Set before the model loads; the spark code skips the ufo_cart and magiccarpet_cart names.
    /// </summary>
    string m_CurrentTrolleyName = string.Empty;

    Transform m_TrolleyChassisTransform;
    Transform m_TrolleyHandleTransform;

    GameObject m_Trolley_HandleGO;
    GameObject m_Trolley_ChassisGO;
    GameObject m_Trolley_TrailGO;

    Vector3 m_FloorOffset;
    Vector3 m_UIFloorOffset;

    Transform m_RotorBlades;
    Transform m_Boosters;

    /// <summary>
    /// True while the cart is shown in menus. In this state the wheels spin at a fixed rate, the
    /// handle swings on a curve and the shadow uses the lower offset.
    /// </summary>
    bool m_UIState;

    /// <summary>
    /// Created only at the HIGH performance level; null elsewhere, which switches off all spark
    /// code. The order is LF, RF, LB, RB, so indices 2 and 3 are the back wheels.
    /// </summary>
    List<ParticleSystem> m_Sparks;
    /// <summary>
    /// Material instances for the current model, kept so they can be destroyed on each model
    /// change.
    /// </summary>
    List<Material> m_CartMaterials = new List<Material>();
    /// <summary>
    /// World units left before the next random spark; SparksDistance resets it to between 15 and
    /// 29.
    /// </summary>
    float               m_SparksDistance = 10;

    public void Awake()
    {
        m_TrolleyChassisTransform   = m_Transform = transform;
        m_TrolleyHandleTransform    = m_TrolleyChassisTransform.GetChild(0);
        m_RotorBlades               = SingletonMonoBehaviour<HugoController>.Instance.transform.Find("RotorBlades");
        m_Boosters                  = m_RotorBlades.Find("Booster");
        m_TrolleyFloorTransform     = SingletonMonoBehaviour<HugoController>.Instance.transform.Find("TrolleyFloor");
        m_ShadowMaterial            = m_TrolleyFloorTransform.FindChild("Shadow Trolley").GetComponent<Renderer>().material;

        if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.HIGH)
        {
            m_Sparks = new List<ParticleSystem>();
            m_Sparks.Add(m_TrolleyFloorTransform.FindChild("WheelSparks/SparksLF").GetComponent<ParticleSystem>());
            m_Sparks.Add(m_TrolleyFloorTransform.FindChild("WheelSparks/SparksRF").GetComponent<ParticleSystem>());
            m_Sparks.Add(m_TrolleyFloorTransform.FindChild("WheelSparks/SparksLB").GetComponent<ParticleSystem>());
            m_Sparks.Add(m_TrolleyFloorTransform.FindChild("WheelSparks/SparksRB").GetComponent<ParticleSystem>());

            // The callback is added only here, on high-end devices. OnDestroy removes it
            // regardless, which is a no-op when it was never added.
            SingletonMonoBehaviour<HugoController>.Instance.CharacterActionCallback += CharacterActionCallback;
        }

        m_FloorOffset       = Vector3.zero;
        // The shadow sits 0.7 below the cart outside Endless, and 0.9 below it in the UI state.
        m_FloorOffset.y     = -0.7f;

        m_UIFloorOffset     = m_FloorOffset;
        m_UIFloorOffset.y   -= 0.2f;
    }

    public void OnDestroy()
    {
        SingletonMonoBehaviour<HugoController>.Instance.CharacterActionCallback -= CharacterActionCallback;
    }

    void LateUpdate()
    {
        UpdateFloor();
        UpdateWheels();

        if (m_RotorBlades != null)
        {
            m_RotorBlades.position = SingletonMonoBehaviour<HugoController>.Instance.m_HugoTransform.position;
            m_RotorBlades.rotation = SingletonMonoBehaviour<HugoController>.Instance.m_HugoAnimationTransform.rotation;
        }

        if (m_UIState)
        {
            if (m_TrolleyHandleTransform == null)
            {
                // The handle angle is the curve value times 38 degrees, sampled at the time since
                // level load, so the swing follows the curve over time.
                m_Trolley_HandleGO.transform.localRotation = Quaternion.Euler(SingletonMonoBehaviour<CharacterManager>.Instance.m_TrolleyHandleCurve.Evaluate(Time.timeSinceLevelLoad) * 38, 0, 0);
            }
            else
            {
                m_TrolleyHandleTransform.localRotation = Quaternion.Euler(SingletonMonoBehaviour<CharacterManager>.Instance.m_TrolleyHandleCurve.Evaluate(Time.timeSinceLevelLoad) * 38, 0, 0);
            }
        }

        if (m_TrolleyChassisTransform != null)
        {
            // A scale under 0.1 means the cart is hidden. The handle and chassis are switched only
            // on a change, and m_TrolleyHidden records that they are off.
            if (m_TrolleyChassisTransform.localScale.x < 0.1f)
            {
                if (!m_TrolleyHidden && m_Trolley_HandleGO != null)
                {
                    m_Trolley_HandleGO.SetActive(false);
                    m_Trolley_ChassisGO.SetActive(false);
                    m_TrolleyHidden = true;
                }
            }
            else
            {
                if (m_TrolleyHidden && m_Trolley_HandleGO != null)
                {
                    m_Trolley_HandleGO.SetActive(true);
                    m_Trolley_ChassisGO.SetActive(true);
                    m_TrolleyHidden = false;
                }
            }
        }
    }

    public void UpdateWheels()
    {
        // A zero radius would divide by zero in the circumference, so it returns early, as in the
        // missing-wheel cases.
        if (m_Wheels == null || m_Wheels.Count == 0 || m_WheelRadius == 0)
        {
            return;
        }

        float lDistance = 0;
        float lCircumference = 0;
        float lDegrees = 0;

        if (m_UIState)
        {
            // A fixed 15 degrees per frame in menus, independent of movement.
            lDegrees = 15;
        }
        else
        {
            lDistance       = Vector3.Distance(m_LastPosition, m_Transform.position);
            lCircumference  = 2 * Mathf.PI * m_WheelRadius;
            // A radius of 0.5 gives a circumference of about 3.14, so moving 1 unit turns the
            // wheels about 114.6 degrees.
            lDegrees        = ((360 * lDistance) / lCircumference);

            Plane lPlane = new Plane(m_Transform.forward, m_Transform.position);

            if (m_Sparks != null && SingletonMonoBehaviour<HugoController>.Instance.OnGround)
            {
                // The countdown runs only while Hugo is on the ground. Once it goes below zero,
                // one random wheel sparks and a new distance is drawn.
                m_SparksDistance -= lDistance;
                if(m_SparksDistance < 0)
                {
                    RandomSpark();
                    SparksDistance();
                }
            }

            // The plane faces forward through the cart. If the old position lies on the same side
            // as a point one unit ahead, the cart moved backward, so the spin is reversed.
            if (lPlane.GetSide(m_LastPosition) == lPlane.GetSide(m_Transform.position + m_Transform.forward))
            {
                lDegrees = -lDegrees;
            }
        }

        Vector3 lRotation = Vector3.zero;
        for (int i = 0; i < m_Wheels.Count; i++)
        {
            if (m_Wheels[i] != null)
            {
                lRotation.x = lDegrees;
                m_Wheels[i].Rotate(lRotation);
            }
        }
        // Updated in the UI state too, so each measured distance always spans a single frame.
        m_LastPosition = m_Transform.position;
    }

    public void UpdateFloor()
    {
        if (m_ShadowMaterial != null)
        {
            Color lFadeColor = m_ShadowMaterial.color;
            if (m_Transform.localScale.x > 0.1f)
            {
                if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
                {
                    // The fade peaks when the cart is 0.5 from Hugo's floor point: 0.5 gives alpha
                    // 1, 1.0 gives 0.5, 1.5 or more gives 0, and 0 gives 0.5.
                    lFadeColor.a = 1f - Mathf.Clamp01(Mathf.Abs(Vector3.Distance(m_Transform.position, SingletonMonoBehaviour<HugoController>.Instance.FloorPosition) - 0.5f));
                    m_ShadowMaterial.color = lFadeColor;
                    // In Endless the shadow is placed, unrotated, on Hugo's floor point instead of
                    // at the cart offset.
                    m_TrolleyFloorTransform.position = SingletonMonoBehaviour<HugoController>.Instance.FloorPosition;
                    m_TrolleyFloorTransform.rotation = Quaternion.identity;
                }
                else
                {
                    lFadeColor.a = 0.7f;
                    m_ShadowMaterial.color = lFadeColor;
                    m_TrolleyFloorTransform.rotation = transform.rotation;
                    if (m_UIState)
                    {
                        m_TrolleyFloorTransform.position = transform.position + m_UIFloorOffset;
                    }
                    else
                    {
                        m_TrolleyFloorTransform.position = transform.position + m_FloorOffset;
                    }
                }
            }
            else
            {
                // A hidden cart, with scale 0.1 or less, casts no shadow.
                lFadeColor.a = 0f;
                m_ShadowMaterial.color = lFadeColor;
            }
        }
    }

    public void _ChangeTrolley(string lName)
    {
        // Does nothing when given the current name or when the chassis transform is missing, so
        // calling again with the same name keeps the model and its materials.
        if (m_TrolleyChassisTransform != null && m_CurrentTrolleyName != lName)
        {
            m_CurrentTrolleyName = lName;

            string lPath = string.Format("Trolley/{0}", lName);

            // The old handle, chassis and trail are destroyed only when a chassis exists; the
            // handle is a child found in the chassis model.
            if (m_Trolley_ChassisGO != null)
            {
                UnityEngine.Object.Destroy(m_Trolley_HandleGO);
                m_Trolley_HandleGO = null;
                UnityEngine.Object.Destroy(m_Trolley_ChassisGO);
                m_Trolley_ChassisGO = null;
                if (m_Trolley_TrailGO != null)
                {
                    UnityEngine.Object.Destroy(m_Trolley_TrailGO);
                    m_Trolley_TrailGO = null;
                }
            }
            foreach (Material lMaterial in m_CartMaterials)
            {
                UnityEngine.Object.Destroy(lMaterial);
            }
            m_CartMaterials.Clear();

            lName = "Trolleys/" + lName;

            // The model comes from Resources at Trolleys/<name>, and its texture from
            // Trolleys/<name>_col is set on every mesh renderer, including inactive ones.
            GameObject prefab = (GameObject)Resources.Load(lName);
            m_Trolley_ChassisGO = Instantiate(prefab);
            Generic.ObjectAttach(m_Trolley_ChassisGO.transform, m_TrolleyChassisTransform);
            Generic.ForceLayer(m_Trolley_ChassisGO, m_TrolleyChassisTransform.gameObject.layer);

            MeshRenderer[] mrs = m_Trolley_ChassisGO.GetComponentsInChildren<MeshRenderer>(true);
            Texture2D t = (Texture2D)Resources.Load(lName + "_col");
            foreach (MeshRenderer r in mrs)
            {
                // Reading r.material creates a per-renderer instance, which is why each one is
                // recorded for later destruction.
                r.material.mainTexture = t;
                m_CartMaterials.Add(r.material);
            }

            Transform lTrolleyTransform = m_Trolley_ChassisGO.transform;
            Transform lTransform = null;

            m_Wheels = new List<Transform>();

            for (int i = 0; i < lTrolleyTransform.childCount; i++)
            {
                lTransform = lTrolleyTransform.GetChild(i);
                if (lTransform != null)
                {
                    // Only direct children are checked. The wheel match is case-sensitive and the
                    // handle match is not, so a child matching both counts as a wheel.
                    if (lTransform.name.Contains("wheel"))
                    {
                        m_Wheels.Add(lTransform);
                    }
                    else if (lTransform.name.ToLower().Contains("handle"))
                    {
                        m_Trolley_HandleGO = lTransform.gameObject;
                    }
                }
            }

            if (m_Trolley_HandleGO != null && m_TrolleyHandleTransform != null)
            {
                Generic.ObjectAttach(m_Trolley_HandleGO.transform, m_TrolleyHandleTransform);
            }
            else if (m_Trolley_HandleGO != null)
            {
                // Without a handle anchor, the handle stays on the model at this fixed local
                // position.
                m_Trolley_HandleGO.transform.localPosition = new Vector3(0, 0.4039968f, 0.09796799f);
            }
        }
    }

    public void TrollCopterState(bool lState, bool lLarge)
    {
        if (lState)
        {
            m_RotorBlades.gameObject.SetActive(true);
            if (lLarge)
            {
                // The boosters show only for the large form.
                m_Boosters.gameObject.SetActive(true);
            }
            else
            {
                m_Boosters.gameObject.SetActive(false);
            }
            // BroadcastMessage calls Open on every component of the rotor object and its children.
            // Close, below, leaves the objects active; Reset deactivates them.
            m_RotorBlades.BroadcastMessage("Open");
        }
        else
        {
            m_RotorBlades.BroadcastMessage("Close");
        }
    }

    public void UIState(bool lState)
    {
        m_UIState = lState;
        if (m_UIState == false)
        {
            // Clears the menu swing so the handle is straight in play.
            m_TrolleyHandleTransform.localRotation = Quaternion.identity;
        }
    }

    public void ReturnHandle()
    {
    }

    public void Reset()
    {
        m_RotorBlades.gameObject.SetActive(false);
        m_Boosters.gameObject.SetActive(false);
    }


    void CharacterActionCallback(HugoController.eAction lAction)
    {
        // Spark reactions apply to every cart except ufo_cart and magiccarpet_cart, and only when
        // sparks exist.
        if (m_CurrentTrolleyName != "ufo_cart" && m_CurrentTrolleyName != "magiccarpet_cart")
        {
            if (m_Sparks != null)
            {
                switch (lAction)
                {
                    case HugoController.eAction.Jumnp: break;
                    case HugoController.eAction.DoubleJump: break;
                    case HugoController.eAction.Land:
                        // Land emits 5 sparks per wheel, Duck 3 from each back wheel, and Slam 15
                        // per wheel. Each resets the distance countdown, so the next random spark
                        // is at least 15 units away.
                        for (int i = 0; i < m_Sparks.Count; i++)
                        {
                            m_Sparks[i].Emit(5);
                        }
                        SparksDistance();
                        break;
                    case HugoController.eAction.Duck:
                        m_Sparks[2].Emit(3);
                        m_Sparks[3].Emit(3);
                        SparksDistance();
                        break;
                    case HugoController.eAction.Slam:
                        for (int i = 0; i < m_Sparks.Count; i++)
                        {
                            m_Sparks[i].Emit(15);
                        }
                        SparksDistance();
                        break;
                    case HugoController.eAction.LaneChange: break;
                    case HugoController.eAction.Glance: break;
                    case HugoController.eAction.Scream: break;
                    case HugoController.eAction.Death: break;
                    case HugoController.eAction.Revive: break;
                }
            }
        }
    }

    public void SparksDistance()
    {
        // Integer Range excludes the maximum, so the next random spark comes after 15 to 29 units.
        m_SparksDistance = UnityEngine.Random.Range(15, 30);
    }

    public void RandomSpark()
    {
        if (m_CurrentTrolleyName != "ufo_cart" && m_CurrentTrolleyName != "magiccarpet_cart")
        {
            // Picks any of the four wheels with equal chance; callers must have checked that
            // m_Sparks is not null.
            m_Sparks[UnityEngine.Random.Range(0, m_Sparks.Count)].Emit(3);
        }
    }

    public void AttachTrolleyTrail(GameObject lParticleSystem)
    {
        if (lParticleSystem != null)
        {
            RemoveTrolleyTrail();
            // Clones the given prefab and leaves the original untouched.
            m_Trolley_TrailGO = Instantiate(lParticleSystem.gameObject);
            Transform lTransform = m_Trolley_TrailGO.transform;

            // Hugo's emitter is the clone's own particle system, or else the first one found among
            // its children.
            SingletonMonoBehaviour<HugoController>.Instance.TrailEmitter = m_Trolley_TrailGO.GetComponent<ParticleSystem>();
            if (SingletonMonoBehaviour<HugoController>.Instance.TrailEmitter == null)
            {
                SingletonMonoBehaviour<HugoController>.Instance.TrailEmitter = m_Trolley_TrailGO.GetComponentInChildren<ParticleSystem>();
            }

            Generic.ObjectAttach(lTransform, SingletonMonoBehaviour<HugoController>.Instance.m_CharacterAnchor);
        }
    }

    public void RemoveTrolleyTrail()
    {
        if (m_Trolley_TrailGO != null)
        {
            UnityEngine.Object.Destroy(m_Trolley_TrailGO);
            m_Trolley_TrailGO = null;
            // Hugo's emitter is cleared only when a trail existed.
            SingletonMonoBehaviour<HugoController>.Instance.TrailEmitter = null;
        }
    }
}
