// Stand-in for part of the Unity engine: assets (Sprite, textures, Material, audio, text) and plain components
// (CanvasGroup, Canvas, Camera, AudioSource, Animator, ParticleSystem).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }

    public class Texture : Object
    {
        protected int widthValue;
        protected int heightValue;

        public virtual int width
        {
            get { return widthValue; }
            set { widthValue = value; }
        }

        public virtual int height
        {
            get { return heightValue; }
            set { heightValue = value; }
        }

        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public sealed class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public TextureFormat format
        {
            get { return TextureFormat.RGBA32; }
        }

        public static Texture2D whiteTexture
        {
            get
            {
                Texture2D t = new Texture2D(4, 4);
                t.name = "White";
                return t;
            }
        }

        private void Resize(int w, int h)
        {
            widthValue = Math.Max(1, w);
            heightValue = Math.Max(1, h);
            pixels = new Color[widthValue * heightValue];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Color.white;
            }
        }

        public bool Reinitialize(int w, int h)
        {
            Resize(w, h);
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, widthValue - 1);
            y = Mathf.Clamp(y, 0, heightValue - 1);
            return pixels[y * widthValue + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= widthValue || y >= heightValue)
            {
                return;
            }
            pixels[y * widthValue + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
                }
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, widthValue, heightValue, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    int k = j * blockWidth + i;
                    if (k < colors.Length)
                    {
                        SetPixel(x + i, y + j, colors[k]);
                    }
                }
            }
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        // No image decoding here: the texture stays a blank 8x8 and keeps the bytes it was given.
        public bool LoadImage(byte[] data)
        {
            imageData = data;
            Resize(8, 8);
            return data != null && data.Length > 0;
        }

        public byte[] EncodeToPNG()
        {
            return imageData ?? new byte[0];
        }

        private byte[] imageData;
    }

    public sealed class Sprite : Object
    {
        private Texture2D spriteTexture;
        private Rect spriteRect;
        private Vector2 spritePivot;

        public Texture2D texture
        {
            get { return spriteTexture; }
        }

        public Rect rect
        {
            get { return spriteRect; }
        }

        public Rect textureRect
        {
            get { return spriteRect; }
        }

        public Vector2 pivot
        {
            get { return spritePivot; }
        }

        public Bounds bounds
        {
            get { return new Bounds(Vector3.zero, new Vector3(spriteRect.width / 100f, spriteRect.height / 100f, 0f)); }
        }

        public float pixelsPerUnit
        {
            get { return 100f; }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
            s.spriteTexture = texture;
            s.spriteRect = rect;
            // The pivot is given normalized and kept in pixels, as Unity does.
            s.spritePivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.name = Object.IsNull(texture) ? "" : texture.name;
            return s;
        }

        // A blank sprite under the given name, for assets the stand-in does not have.
        internal static Sprite Blank(string name)
        {
            Texture2D t = new Texture2D(4, 4);
            t.name = name;
            Sprite s = Create(t, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 extents
        {
            get { return size * 0.5f; }
        }

        public Vector3 min
        {
            get { return center - extents; }
        }

        public Vector3 max
        {
            get { return center + extents; }
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            return s;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = Object.IsNull(shader) ? "Material" : shader.name;
        }

        public Material(Material source)
        {
            if (!Object.IsNull(source))
            {
                shader = source.shader;
                color = source.color;
                mainTexture = source.mainTexture;
                name = source.name;
                foreach (KeyValuePair<string, object> p in source.properties)
                {
                    properties[p.Key] = p.Value;
                }
            }
        }

        public bool HasProperty(string propertyName)
        {
            return properties.ContainsKey(propertyName);
        }

        public void SetFloat(string propertyName, float value)
        {
            properties[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            return properties.TryGetValue(propertyName, out object v) && v is float f ? f : 0f;
        }

        public void SetInt(string propertyName, int value)
        {
            properties[propertyName] = value;
        }

        public int GetInt(string propertyName)
        {
            return properties.TryGetValue(propertyName, out object v) && v is int i ? i : 0;
        }

        public void SetColor(string propertyName, Color value)
        {
            properties[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            return properties.TryGetValue(propertyName, out object v) && v is Color c ? c : Color.white;
        }

        public void SetTexture(string propertyName, Texture value)
        {
            properties[propertyName] = value;
        }

        public Texture GetTexture(string propertyName)
        {
            return properties.TryGetValue(propertyName, out object v) ? v as Texture : null;
        }
    }

    public sealed class TextAsset : Object
    {
        private readonly string content;
        private readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            content = text ?? "";
            data = System.Text.Encoding.UTF8.GetBytes(content);
        }

        public string text
        {
            get { return content; }
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public override string ToString()
        {
            return content;
        }
    }

    public sealed class AudioClip : Object
    {
        public float length;
        public int samples;
        public int channels = 1;
        public int frequency = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            c.samples = lengthSamples;
            c.channels = channels;
            c.frequency = frequency;
            c.length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return c;
        }
    }

    // Plays nothing: it keeps its state, and a clip that is not looping stops after its length in game time.
    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private float playStarted;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float time;

        public bool isPlaying
        {
            get
            {
                if (playing && !loop)
                {
                    float length = Object.IsNull(clip) ? 0f : clip.length;
                    if (Time.time - playStarted >= length)
                    {
                        playing = false;
                    }
                }
                return playing;
            }
        }

        public void Play()
        {
            playing = true;
            playStarted = Time.time;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
        }

        public void Stop()
        {
            playing = false;
        }

        public void Pause()
        {
            playing = false;
        }

        public void UnPause()
        {
            playing = true;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        public int sortingOrder;
        public bool overrideSorting;
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public float scaleFactor = 1f;
        public Camera worldCamera;

        public bool isRootCanvas
        {
            get
            {
                Transform p = transform == null ? null : transform.parent;
                return p == null || p.GetComponentInParent<Canvas>() == null;
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas[] all = GetComponentsInParent<Canvas>();
                return all.Length > 0 ? all[all.Length - 1] : this;
            }
        }

        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class Camera : Behaviour
    {
        private static Camera mainCamera;

        public static Camera main
        {
            get
            {
                if (Object.IsNull(mainCamera))
                {
                    mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
                    mainCamera.gameObject.tag = "MainCamera";
                }
                return mainCamera;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }
    }

    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public float speed = 1f;

        public void SetTrigger(string name)
        {
            parameters[name] = true;
        }

        public void ResetTrigger(string name)
        {
            parameters.Remove(name);
        }

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
        }

        public bool GetBool(string name)
        {
            return parameters.TryGetValue(name, out object v) && v is bool b && b;
        }

        public void SetInteger(string name, int value)
        {
            parameters[name] = value;
        }

        public int GetInteger(string name)
        {
            return parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        }

        public void SetFloat(string name, float value)
        {
            parameters[name] = value;
        }

        public float GetFloat(string name)
        {
            return parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        }

        public void Play(string stateName)
        {
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
        }
    }

    public sealed class ParticleSystem : Component
    {
        private bool playing;

        public bool isPlaying
        {
            get { return playing; }
        }

        public bool isStopped
        {
            get { return !playing; }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            playing = true;
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            playing = false;
        }

        public void Pause()
        {
            playing = false;
        }

        public void Clear()
        {
        }

        public void Emit(int count)
        {
        }
    }
}
