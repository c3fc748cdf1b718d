// Stand-in for part of the Unity engine: assets (Sprite, textures, Material, audio, text) and plain components
// (CanvasGroup, Canvas, Camera, AudioSource, ParticleSystem).
using System;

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
    }

    public sealed class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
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

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are clamped to the edge here; Unity clamps or repeats them
            // according to the texture's wrap mode.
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

        /// <summary>
        /// The body is empty here; in Unity, Apply uploads the pixels changed by SetPixel and
        /// SetPixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        // No image decoding here: the texture stays a blank 8x8 and keeps the bytes it was given.
        public bool LoadImage(byte[] data)
        {
            imageData = data;
            Resize(8, 8);
            return data != null && data.Length > 0;
        }

        /// <summary>
        /// Returns the bytes last given to LoadImage, or an empty array, instead of encoding the
        /// current pixels as Unity does.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            return imageData ?? new byte[0];
        }

        private byte[] imageData;
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>
        /// The rect, pivot and pixels-per-unit are ignored, and the sprite keeps only the texture's
        /// name, not the texture; Unity's sprite shows that region of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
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

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            name = Object.IsNull(shader) ? "Material" : shader.name;
        }
    }

    public sealed class TextAsset : Object
    {
        private readonly string content;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            content = text ?? "";
        }

        public override string ToString()
        {
            return content;
        }
    }

    public sealed class AudioClip : Object
    {
        public float length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip();
            c.name = name;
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
        public bool loop;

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

        public void Stop()
        {
            playing = false;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public sealed class Canvas : Behaviour
    {
        public int sortingOrder;
        public bool overrideSorting;
    }

    public sealed class Camera : Behaviour
    {
    }

    public sealed class ParticleSystem : Component
    {
        public void Play()
        {
            Play(true);
        }

        /// <summary>
        /// Does nothing; Unity starts emitting the system (and, with withChildren, its child
        /// systems).
        /// </summary>
        public void Play(bool withChildren)
        {
        }
    }
}
