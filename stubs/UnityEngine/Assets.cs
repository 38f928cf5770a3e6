// Stand-in of Unity's engine, not the engine: scriptable objects and asset bundles. A bundle is any
// file; what it holds comes from the host's prefab table or is a blank placeholder.
using System;
using System.IO;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }

    public class AssetBundle : Object
    {
        public static AssetBundle CreateFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            return new AssetBundle { name = Path.GetFileName(path) };
        }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(GameObject)); }

        public Object LoadAsset(string name, Type type) { return Resources.Load(name, type); }

        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }
}
