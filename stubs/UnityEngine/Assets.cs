// Stand-in of Unity's engine, not the engine: scriptable objects and asset bundles. A bundle is any
// file; what it holds is a blank placeholder.
using System;
using System.IO;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }

    public class AssetBundle : Object
    {
        public static AssetBundle CreateFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            return new AssetBundle { name = Path.GetFileName(path) };
        }

        /// <summary>A placeholder prefab, or a blank asset, of that name.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return (T)(Object)Engine.PlaceholderAsset(name);
            var blank = (T)Activator.CreateInstance(typeof(T), true);
            blank.name = name;
            return blank;
        }

        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }
}
