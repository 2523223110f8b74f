// Stand-in for Unity's Resources (engine not available here): loads the files under EnginePlayer.DataPath.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        // "a/b" is the file a/b.<ext>: an image is a Texture2D, another file a TextAsset; other asset types are blank
        // instances (the art is not in the tree: a placeholder file stands for it).
        static Object Load(string path, Type type)
        {
            if (EnginePlayer.DataPath == null || string.IsNullOrEmpty(path)) return null;
            string dir = Path.Combine(EnginePlayer.DataPath, Path.GetDirectoryName(path) ?? ""), name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, name + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) != name) continue;
                bool image = Array.IndexOf(new string[] { ".png", ".jpg", ".jpeg", ".tga", ".psd" }, Path.GetExtension(file).ToLowerInvariant()) >= 0;
                Object asset;
                if (image && type.IsAssignableFrom(typeof(Texture2D)))
                {
                    Texture2D texture = new Texture2D();
                    texture.LoadImage(File.ReadAllBytes(file));
                    asset = texture;
                }
                else if (type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset { bytes = File.ReadAllBytes(file) };
                else if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) asset = (Object)Activator.CreateInstance(type);
                else return null;
                asset.name = name;
                return asset;
            }
            return null;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}
