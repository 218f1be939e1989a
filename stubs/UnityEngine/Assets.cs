// Stand-in for the Unity engine, not Unity: Resources, asset bundles and the assets and components
// this project uses. Nothing is drawn, heard or simulated; each keeps the values it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Serves Resources, asset bundles and some engine assets from plain files. Resources.Load maps
    /// a path to a file in Engine.ResourcesFolder, building a GameObject tree for a .prefab and a
    /// TextAsset for any other file, and LoadAll filters those results by type. AssetBundle reads a
    /// whole zip into memory by entry name. Shader, Material, AudioSource and Physics only store
    /// the values they are given and return them.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Reads from Engine.ResourcesFolder the file whose name, less its last extension, is the
        /// path. A .prefab file gives a GameObject outside the scene, any other a TextAsset.
        /// </summary>
        public static Object Load(string path)
        {
            string full = Path.Combine(Engine.ResourcesFolder, path);
            string folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder)) return null;
            foreach (string file in Directory.GetFiles(folder))
            {
                if (Path.GetFileNameWithoutExtension(file) != Path.GetFileName(full)) continue;
                if (Path.GetExtension(file) == ".prefab") return LoadPrefab(file);
                TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = Path.GetFileName(full);
                return asset;
            }
            return null;
        }

        /// <summary>
        /// The assets of a type in a folder. MoonSharp looks for its Lua scripts with it.
        /// </summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> assets = new List<Object>();
            string folder = Path.Combine(Engine.ResourcesFolder, path);
            if (!Directory.Exists(folder)) return assets.ToArray();
            foreach (string file in Directory.GetFiles(folder))
            {
                Object asset = Load(Path.Combine(path, Path.GetFileNameWithoutExtension(file)));
                if (systemTypeInstance.IsInstanceOfType(asset)) assets.Add(asset);
            }
            return assets.ToArray();
        }

        /// <summary>
        /// The stand-in has nothing to free.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        /// <summary>
        /// A prefab's text form: one line per object, the root first. Each line holds the object's
        /// path under the root, " (inactive)" when it starts inactive, then ':' and the full names
        /// of its component types.
        /// </summary>
        static GameObject LoadPrefab(string file)
        {
            GameObject root = null;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length == 0) continue;
                string[] halves = line.Split(new char[] { ':' }, 2);
                string path = halves[0].Trim();
                bool inactive = path.EndsWith("(inactive)");
                path = path.Replace("(inactive)", string.Empty).Trim();
                int slash = path.LastIndexOf('/');
                GameObject go = new GameObject(path.Substring(slash + 1), false);
                if (root == null)
                {
                    root = go;
                }
                else
                {
                    Transform parent = slash < 0 ? root.transform : root.transform.FindChild(path.Substring(0, slash));
                    go.mTransform.mParent = parent;
                    parent.mChildren.Add(go.mTransform);
                }
                go.mActiveSelf = !inactive;
                string[] types = halves.Length > 1 ? halves[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                foreach (string type in types)
                {
                    go.AddComponent(FindType(type));
                }
            }
            return root;
        }

        internal static Type FindType(string fullName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(fullName);
                if (t != null) return t;
            }
            throw new TypeLoadException(fullName);
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] mBytes;

        internal TextAsset(byte[] bytes)
        {
            mBytes = bytes;
        }

        public string text { get { return Encoding.UTF8.GetString(mBytes); } }

        public byte[] bytes { get { return mBytes; } }
    }

    /// <summary>
    /// A bundle is a zip file whose entries are assets by name.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> mEntries = new Dictionary<string, byte[]>();

        AssetBundle(Stream stream)
        {
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    using (Stream s = entry.Open())
                    {
                        MemoryStream data = new MemoryStream();
                        s.CopyTo(data);
                        mEntries[entry.FullName] = data.ToArray();
                    }
                }
            }
        }

        public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            return new AssetBundle(new MemoryStream(binary));
        }

        public static AssetBundle CreateFromFile(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return new AssetBundle(stream);
            }
        }

        /// <summary>
        /// A TextAsset of the entry, or null.
        /// </summary>
        public Object Load(string name)
        {
            // Every entry comes back as a TextAsset, whereas Unity returns the asset as its own
            // type.
            byte[] data;
            if (!mEntries.TryGetValue(name, out data)) return null;
            TextAsset asset = new TextAsset(data);
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// Frees the bundle; assets already loaded stay.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            // The argument is ignored, whereas in Unity true also destroys the objects already
            // loaded from the bundle.
            mEntries.Clear();
        }
    }

    public class Shader : Object
    {
        static Dictionary<string, Color> sColors = new Dictionary<string, Color>();
        static Dictionary<string, float> sFloats = new Dictionary<string, float>();

        public static Shader Find(string name)
        {
            // Gives a new Shader for any name, whereas Unity gives null when no shader has that
            // name.
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }

        public static void SetGlobalColor(string propertyName, Color color)
        {
            sColors[propertyName] = color;
        }

        public static Color GetGlobalColor(string propertyName)
        {
            Color color;
            sColors.TryGetValue(propertyName, out color);
            return color;
        }

        public static void SetGlobalFloat(string propertyName, float value)
        {
            sFloats[propertyName] = value;
        }

        public static float GetGlobalFloat(string propertyName)
        {
            float value;
            sFloats.TryGetValue(propertyName, out value);
            return value;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector4> mVectors = new Dictionary<string, Vector4>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public void SetVector(string propertyName, Vector4 vector)
        {
            mVectors[propertyName] = vector;
        }

        public Vector4 GetVector(string propertyName)
        {
            Vector4 vector;
            mVectors.TryGetValue(propertyName, out vector);
            return vector;
        }
    }

    public class Texture2D : Object
    {
    }

    public class GUISkin : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
    }

    /// <summary>
    /// Plays nothing aloud; a clip counts as playing from Play until Stop.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioRolloffMode rolloffMode;
        public float volume = 1f;
        public float pitch = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Light : Behaviour
    {
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
    }

    public class Collision
    {
    }

    public static class Physics
    {
        static HashSet<KeyValuePair<Collider, Collider>> sIgnored = new HashSet<KeyValuePair<Collider, Collider>>();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ignore)
            {
                sIgnored.Add(new KeyValuePair<Collider, Collider>(collider1, collider2));
                sIgnored.Add(new KeyValuePair<Collider, Collider>(collider2, collider1));
            }
            else
            {
                sIgnored.Remove(new KeyValuePair<Collider, Collider>(collider1, collider2));
                sIgnored.Remove(new KeyValuePair<Collider, Collider>(collider2, collider1));
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return sIgnored.Contains(new KeyValuePair<Collider, Collider>(collider1, collider2));
        }
    }
}
