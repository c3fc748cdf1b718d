// Stand-in for part of the Unity engine: Resources, AssetBundle and UnityEngine.U2D sprite atlases.
// There is no art here: every asset asked for is a blank one under the asked name.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    internal static class BlankAssets
    {
        private static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        // The same blank asset for the same name and type, as Unity hands out one asset per path.
        internal static Object Get(string name, Type type)
        {
            if (type == null || type == typeof(Object))
            {
                type = typeof(Sprite);
            }
            Object found;
            if (cache.TryGetValue((name, type), out found) && !Object.IsNull(found))
            {
                return found;
            }
            found = Make(name, type);
            if (!ReferenceEquals(found, null))
            {
                cache[(name, type)] = found;
            }
            return found;
        }

        private static Object Make(string name, Type type)
        {
            string shortName = Path.GetFileNameWithoutExtension(name);
            Object o;
            if (type == typeof(Sprite))
            {
                o = Sprite.Blank(shortName);
            }
            else if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                o = new Texture2D(4, 4);
            }
            else if (type == typeof(TextAsset))
            {
                o = new TextAsset("");
            }
            else if (type == typeof(Material))
            {
                o = new Material((Shader)null);
            }
            else if (type == typeof(U2D.SpriteAtlas))
            {
                o = new U2D.SpriteAtlas();
            }
            else if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                // Prefabs are not in the stand-in.
                return null;
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                o = ScriptableObject.CreateInstance(type);
            }
            else
            {
                try
                {
                    o = (Object)Activator.CreateInstance(type, true);
                }
                catch (MissingMethodException)
                {
                    return null;
                }
            }
            o.name = shortName;
            return o;
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
            LifecycleMethods.Call(o, "Awake");
            LifecycleMethods.Call(o, "OnEnable");
            return o;
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            // Unity gives null when nothing is at the path; here the only types that give null are
            // GameObject, component types and types that cannot be built without arguments.
            return (T)BlankAssets.Get(path, typeof(T));
        }
    }

    // A stand-in bundle holds one sprite atlas named after the bundle's file.
    public class AssetBundle : Object
    {
        private bool unloaded;

        public static AssetBundle LoadFromFile(string path)
        {
            // The file is never opened, so a path with no file still gives a bundle, where Unity
            // gives null.
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path.Replace('!', '/'));
            return bundle;
        }

        public string[] GetAllAssetNames()
        {
            return unloaded ? new string[0] : new[] { "assets/" + name.ToLowerInvariant() + ".spriteatlas" };
        }

        public Object LoadAsset(string assetName)
        {
            if (unloaded)
            {
                return null;
            }
            return BlankAssets.Get(assetName, assetName.EndsWith(".spriteatlas", StringComparison.OrdinalIgnoreCase) ? typeof(U2D.SpriteAtlas) : typeof(Object));
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            // The argument is ignored and assets already loaded stay usable, where Unity destroys
            // them when it is true.
            unloaded = true;
        }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        // A blank sprite under the asked name (the same one for the same name).
        public Sprite GetSprite(string name)
        {
            Sprite s;
            if (!sprites.TryGetValue(name, out s) || Object.IsNull(s))
            {
                s = Sprite.Blank(name);
                sprites[name] = s;
            }
            return s;
        }
    }

    public static class SpriteAtlasManager
    {
        public static event System.Action<string, System.Action<SpriteAtlas>> atlasRequested;
    }
}
