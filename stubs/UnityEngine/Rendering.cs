// Stand-in for the Unity engine: renderers, materials, shaders, textures, cameras, particles, audio, bodies (no output).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public sealed class Texture2D : Texture
    {
        internal Texture2D()
        {
        }

        /// <summary>
        /// Ignores all its arguments and allocates no pixels, unlike Unity, which makes a texture
        /// of that size and format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
        }

        /// <summary>
        /// Always reports success without allocating anything. Unity returns false when the texture
        /// cannot be created.
        /// </summary>
        public bool Create()
        {
            return true;
        }

        public void DiscardContents()
        {
        }
    }

    public class Material : Object
    {
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetColor(string name, Color color)
        {
            m_Colors[name] = color;
        }

        public Color GetColor(string name)
        {
            Color lColor;
            return m_Colors.TryGetValue(name, out lColor) ? lColor : Color.white;
        }

        public void SetTexture(string name, Texture value)
        {
            m_Textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture lTexture;
            return m_Textures.TryGetValue(name, out lTexture) ? lTexture : null;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Colors = new Dictionary<string, Color>(mat.m_Colors);
            m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
        }
    }

    public sealed class Shader : Object
    {
        private static Dictionary<string, int> s_IDs = new Dictionary<string, int>();
        private static Dictionary<string, object> s_Globals = new Dictionary<string, object>();
        private static HashSet<string> s_Keywords = new HashSet<string>();

        internal static void ResetGlobals()
        {
            s_Globals.Clear();
            s_Keywords.Clear();
        }

        public static int PropertyToID(string name)
        {
            int lID;
            if (!s_IDs.TryGetValue(name, out lID))
            {
                lID = s_IDs.Count;
                s_IDs[name] = lID;
            }
            return lID;
        }

        private static string NameOf(int lID)
        {
            foreach (KeyValuePair<string, int> lPair in s_IDs)
            {
                if (lPair.Value == lID)
                {
                    return lPair.Key;
                }
            }
            return "#" + lID;
        }

        private static T GetGlobal<T>(string lName)
        {
            object lValue;
            return s_Globals.TryGetValue(lName, out lValue) && lValue is T ? (T)lValue : default(T);
        }

        public static void SetGlobalFloat(string name, float value) { s_Globals[name] = value; }
        public static void SetGlobalFloat(int nameID, float value) { s_Globals[NameOf(nameID)] = value; }
        public static void SetGlobalColor(string name, Color value) { s_Globals[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals[name] = value; }
        public static float GetGlobalFloat(string name) { return GetGlobal<float>(name); }
        public static bool IsKeywordEnabled(string keyword) { return s_Keywords.Contains(keyword); }
        public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
    }

    public sealed class ShaderVariantCollection : Object
    {
        /// <summary>
        /// Empty here, whereas Unity compiles the collection's shader variants.
        /// </summary>
        public void WarmUp()
        {
        }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials;
        // Not copied by Instantiate, so that a copy makes its own instances too.
        [NonSerialized]
        private bool m_Instanced;

        public Material material
        {
            get { return materials[0]; }
            set { materials = new Material[] { value }; }
        }

        // As in Unity, reading them gives this renderer its own copies of the materials it was given.
        public Material[] materials
        {
            get
            {
                if (m_Materials == null || m_Materials.Length == 0)
                {
                    m_Materials = new Material[] { new Material() };
                }
                if (!m_Instanced)
                {
                    m_Instanced = true;
                    for (int i = 0; i < m_Materials.Length; i++)
                    {
                        m_Materials[i] = m_Materials[i] == null ? null : new Material(m_Materials[i]);
                    }
                }
                return m_Materials;
            }
            set
            {
                m_Materials = value;
                m_Instanced = false;
            }
        }

        /// <summary>
        /// Here this is only whether the object is active. In Unity it is true only while some
        /// camera renders the renderer.
        /// </summary>
        public bool isVisible
        {
            get { return gameObject.activeInHierarchy; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        // A character's mesh has two material slots, body and face; there is no mesh here to give them.
        public SkinnedMeshRenderer()
        {
            materials = new Material[] { new Material(), new Material() };
        }

        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; }
    }

    public class Camera : Behaviour
    {
        private float m_FieldOfView = 60f;

        public float depth { get; set; }

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
        }

        private List<Particle> m_Particles = new List<Particle>();
        private float m_StartSpeed = 5f;

        public float startSpeed
        {
            get { return m_StartSpeed; }
            set { m_StartSpeed = value; }
        }

        public ParticleSystemSimulationSpace simulationSpace { get; set; }

        /// <summary>
        /// Neither Play nor Stop does anything here. Unity starts or halts emission and simulation.
        /// </summary>
        public void Play()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Every particle gets the same position, and none ever moves or expires. Unity spreads,
        /// simulates and ages emitted particles and does not log them.
        /// </summary>
        public void Emit(int count)
        {
            Debug.Log("Particles: " + name + " emitted " + count);
            Particle lParticle = new Particle();
            lParticle.position = simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
            for (int i = 0; i < count; i++)
            {
                m_Particles.Add(lParticle);
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int lCount = Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, lCount);
            return lCount;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles = new List<Particle>(particles);
            m_Particles.RemoveRange(size, m_Particles.Count - size);
        }
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>
        /// Plays no sound, unlike Unity.
        /// </summary>
        public void Play()
        {
        }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        /// <summary>
        /// Moves the transform at once. Unity applies the move during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }
    }

    public sealed class BoxCollider2D : Behaviour
    {
    }

    public sealed class AnimationState
    {
        public float time { get; set; }
    }
}
