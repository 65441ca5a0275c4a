// Stand-in for the Unity engine: assets from the Resources folder beside the binaries, and WWW downloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public sealed class Resources
    {
        private static readonly string[] s_Extensions = { ".prefab", ".txt", ".json", ".png" };
        private static Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        private static Dictionary<string, Type> s_ComponentTypes = new Dictionary<string, Type>();

        internal static void ClearCache()
        {
            s_Cache.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (string lExtension in s_Extensions)
            {
                string lFile = Path.Combine(AppContext.BaseDirectory, "Resources", path + lExtension);
                Object lAsset;
                if (!s_Cache.TryGetValue(lFile, out lAsset) || Object.IsNull(lAsset))
                {
                    if (!File.Exists(lFile))
                    {
                        continue;
                    }
                    lAsset = LoadFile(lFile, lExtension);
                    lAsset.name = Path.GetFileName(path);
                    s_Cache[lFile] = lAsset;
                }
                if (systemTypeInstance.IsInstanceOfType(lAsset))
                {
                    return lAsset;
                }
            }
            return null;
        }

        private static Object LoadFile(string lFile, string lExtension)
        {
            switch (lExtension)
            {
                case ".prefab":
                    return LoadPrefab(lFile);
                case ".png":
                    // The image file is not read. Unity gives a texture holding the decoded
                    // picture.
                    return new Texture2D();
                default:
                    return new TextAsset(File.ReadAllBytes(lFile));
            }
        }

        // Each line: a child path from the root ("" or "." for the root), then optionally ": ComponentType, OtherType".
        private static GameObject LoadPrefab(string lFile)
        {
            GameObject lRoot = new GameObject(Path.GetFileNameWithoutExtension(lFile), false);
            foreach (string lLine in File.ReadAllLines(lFile))
            {
                string lText = lLine.Trim();
                if (lText.Length == 0 || lText.StartsWith("#"))
                {
                    continue;
                }
                int lColon = lText.IndexOf(':');
                string lPath = (lColon < 0 ? lText : lText.Substring(0, lColon)).Trim();
                GameObject lObject = lRoot;
                foreach (string lPart in lPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (lPart == ".")
                    {
                        continue;
                    }
                    Transform lChild = lObject.transform.Find(lPart);
                    if (lChild == null)
                    {
                        lChild = new GameObject(lPart, false).transform;
                        lChild.SetParent(lObject.transform, false);
                    }
                    lObject = lChild.gameObject;
                }
                if (lColon < 0)
                {
                    continue;
                }
                foreach (string lTypeName in lText.Substring(lColon + 1).Split(','))
                {
                    Type lType = ComponentType(lTypeName.Trim());
                    if (lType == null)
                    {
                        Debug.LogError("Prefab " + lFile + ": unknown component type '" + lTypeName.Trim() + "'");
                    }
                    else
                    {
                        lObject.AddComponent(lType);
                    }
                }
            }
            return lRoot;
        }

        private static Type ComponentType(string lName)
        {
            Type lFound;
            if (s_ComponentTypes.TryGetValue(lName, out lFound))
            {
                return lFound;
            }
            foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] lTypes;
                try
                {
                    lTypes = lAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    lTypes = e.Types;
                }
                foreach (Type lType in lTypes)
                {
                    if (lType != null && (lType.FullName == lName || lType.Name == lName) && !lType.IsAbstract && typeof(Component).IsAssignableFrom(lType))
                    {
                        lFound = lType;
                    }
                }
            }
            if (lFound != null)
            {
                s_ComponentTypes[lName] = lFound;
            }
            return lFound;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> lPair in new List<KeyValuePair<string, Object>>(s_Cache))
            {
                if (ReferenceEquals(lPair.Value, assetToUnload))
                {
                    s_Cache.Remove(lPair.Key);
                }
            }
        }

        /// <summary>
        /// Nothing is unloaded and the cache keeps every asset. Unity frees assets that are no
        /// longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }

    public class TextAsset : Object
    {
        private byte[] m_Bytes;

        internal TextAsset(byte[] lBytes)
        {
            m_Bytes = lBytes;
        }

        public string text
        {
            get { return new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true).ReadToEnd(); }
        }
    }

    // http(s) fails (no network here); file:// URLs and plain paths succeed if the file exists. Done one frame after creation.
    public sealed class WWW : IDisposable
    {
        private int m_DoneFrame;
        private string m_Error;

        public WWW(string url)
        {
            m_DoneFrame = Time.frameCount + 1;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                m_Error = "unreachable (stand-in)";
                return;
            }
            string lPath = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
            if (!File.Exists(lPath))
            {
                m_Error = "Couldn't open file " + lPath;
            }
        }

        public bool isDone
        {
            get { return Time.frameCount >= m_DoneFrame; }
        }

        public string error
        {
            get { return isDone ? m_Error : null; }
        }

        // Images are not decoded: the texture stays the blank it is.
        public void LoadImageIntoTexture(Texture2D texture)
        {
        }

        public void Dispose()
        {
        }
    }
}
