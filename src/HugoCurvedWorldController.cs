/*
 * Pushes curved-world shader globals: a second fog, a camera bend offset, a wind vector, a fog
 * gradient texture, a gradient scale driven by camera height, and a high-quality shader keyword.
 * Start resolves the bend property ID before the first push. Then, in play mode only, it waits for
 * the performance detector to choose the quality flag. Each LateUpdate mirrors that flag into the
 * global keyword and writes the per-frame values.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class HugoCurvedWorldController : VacuumShaders.CurvedWorld.CurvedWorld_GlobalController
{
    /// <summary>
    /// Casts the base class singleton to this type; the cast throws if that instance is some other
    /// controller type.
    /// </summary>
    public new static HugoCurvedWorldController @get { get { return (HugoCurvedWorldController)VacuumShaders.CurvedWorld.CurvedWorld_GlobalController.get; } }

    /// <summary>
    /// The four fog values reach shaders only through UpdateShaderValues, so edits after Start need
    /// another call to it.
    /// </summary>
    [HideInInspector]
    public Color _Fog_2_Color_GLOBAL;
    [HideInInspector]
    public float _Fog_2_Density_GLOBAL;
    [HideInInspector]
    public float _Fog_2_Start_GLOBAL;
    [HideInInspector]
    public float _Fog_2_End_GLOBAL;

    [SerializeField]
    public float _V_CW_Camera_Bend_Offset_GLOBAL2;
    /// <summary>
    /// Zero until LoadIDs runs in Start, so UpdateShaderValues must not run before then.
    /// </summary>
    int V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID;
    /// <summary>
    /// Last bend offset sent from LateUpdate. It starts at zero, so a zero offset is pushed by
    /// Start's UpdateShaderValues rather than here.
    /// </summary>
    float _V_CW_Camera_Bend_Offset_current2;


    public Texture2D FogGradientTexture;
    [Range(-1, 1)]
    public float FogGradientOffset;
    public float FogGradientOffsetCameraYScale;

    [SerializeField]
    private CameraController p_MainCamera;

    [HideInInspector]
    public Vector3 WindDisplacement = Vector3.zero;

    public void UpdateShaderValues()
    {
        Shader.SetGlobalColor("HCW_FOG2_COLOR", _Fog_2_Color_GLOBAL);
        Shader.SetGlobalFloat("HCW_FOG2_DENSITY", _Fog_2_Density_GLOBAL);
        Shader.SetGlobalFloat("HCW_FOG2_START", _Fog_2_Start_GLOBAL);
        Shader.SetGlobalFloat("HCW_FOG2_END", _Fog_2_End_GLOBAL);

        Shader.SetGlobalFloat(V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID, _V_CW_Camera_Bend_Offset_GLOBAL2);
    }

    private void Start()
    {
        LoadIDs();

        UpdateShaderValues();

        // Low quality is the default until detection completes. The isPlaying check keeps the
        // detector hook out of edit mode, where ExecuteInEditMode also runs Start.
        HighQualityShader = false;
        if (Application.isPlaying)
        {
            SingletonMonoBehaviour<PerformanceDetector>.Instance.onDetectionComplete += () =>
            {
                HighQualityShader = !highQualityThreshold.IsBelowThreshold();

                // Registers a labelled toggle whose callback is MoonBugToggleHighQuality; the id
                // is kept so the toggle can be replaced later.
                toggleId_CurvedWorldHighQuality = MoonBug.AddToggle(-1, "HiQual Shader: " + (HighQualityShader ? "On" : "Off"), HighQualityShader, MoonBugToggleHighQuality);
            };
        }
    }

    public void LateUpdate()
    {
        // Writes the global only when the value has changed since the last write.
        if (_V_CW_Camera_Bend_Offset_GLOBAL2 != _V_CW_Camera_Bend_Offset_current2)
        {
            _V_CW_Camera_Bend_Offset_current2 = _V_CW_Camera_Bend_Offset_GLOBAL2;
            Shader.SetGlobalFloat(V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID, _V_CW_Camera_Bend_Offset_current2);
        }

        // The keyword is global state, so it is compared first and changed only when it differs
        // from the flag.
        if (HighQualityShader != Shader.IsKeywordEnabled("V_CW_HIGH_QUALITY"))
        {
            if (HighQualityShader)
            {
                Shader.EnableKeyword("V_CW_HIGH_QUALITY");
            }
            else
            {
                Shader.DisableKeyword("V_CW_HIGH_QUALITY");
            }
        }

        Vector3 localDisplacement = Quaternion.Inverse(p_MainCamera.mainCamera.transform.rotation) * WindDisplacement;

        Shader.SetGlobalVector("WindDisplacement", WindDisplacement);
        Shader.SetGlobalTexture("CW_GLOBAL_FOGGRADIENT_TEXTURE", FogGradientTexture);

        // Example: min 5, max 20, camera at y 12.5 gives (12.5 - 5) / (20 - 5) = 0.5. After
        // clamping, the scale is the lerp of 0.5 to 1, which is 0.75.
        camHeightT = (p_MainCamera.mainCamera.transform.position.y - camMinHeight) / (camMaxHeight - camMinHeight);

        // camMaxHeight must differ from camMinHeight, or the height fraction above divides by
        // zero.
        fogGradientScale = Mathf.Lerp(fogGradientMin, fogGradientMax, Mathf.Clamp01(camHeightT));

        Shader.SetGlobalFloat("CW_GLOBAL_FOGGRADIENT_SCALE", fogGradientScale);
    }

    int toggleId_CurvedWorldHighQuality = -1;

    private void MoonBugToggleHighQuality(bool pEnabled)
    {
        HighQualityShader = pEnabled;

        // Removes the old toggle and adds a new one so the label shows the new state; -1 means no
        // toggle exists yet.
        if (toggleId_CurvedWorldHighQuality != -1)
            MoonBug.RemoveToggle(toggleId_CurvedWorldHighQuality);
        toggleId_CurvedWorldHighQuality = MoonBug.AddToggle(-1, "HiQual Shader: " + (HighQualityShader ? "On" : "Off"), HighQualityShader, MoonBugToggleHighQuality);
    }

    private void LoadIDs()
    {
        V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID = Shader.PropertyToID("_V_CW_Camera_Bend_Offset_GLOBAL2");
    }

    // Optimization for high memory/slow GPU platforms
    public bool HighQualityShader;
    [SerializeField]
    private PerformanceThresholdData highQualityThreshold;

    public const bool SkyGradientEnabled = true;

    [SerializeField]
    private float camHeightT;
    public float camMinHeight = 5;
    public float camMaxHeight = 20;
    public float fogGradientMin = 0.5f;
    public float fogGradientMax = 1f;
    [SerializeField]
    private float fogGradientScale;
}
