/*
 * Turns an image URL into a Sprite for a scene-wide singleton, serving it from a file cache under
 * the app's persistent data folder when possible and otherwise downloading it with retries. Cached
 * files are named by the URL's hash code, so FileExists, LoadTextureFromFile and DownloadImage
 * must all build the same path. A downloaded texture can be cropped or padded to a square,
 * optionally written to disk as PNG, and then handed to the callback, while a cached file is
 * returned as stored. Awake must run before any call, since it makes IMAGE_FOLDER absolute and
 * creates the folder.
 */
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Phantom
{
    public class ImageManager : Singleton<ImageManager>
    {
        public Sprite defaultSprite;

        /// <summary>
        /// These are retries after the first attempt: the loop stops once attempt exceeds this
        /// value, so a value of 2 allows up to 3 downloads.
        /// </summary>
        public int MaxDownloadTries;

        /// <summary>
        /// Holds a relative suffix until Awake prepends Application.persistentDataPath, and every
        /// cache path is this folder plus the URL's hash code.
        /// </summary>
        private string IMAGE_FOLDER = "/UserImages/";

        public override void Awake()
        {
            base.Awake();

            IMAGE_FOLDER = Application.persistentDataPath + IMAGE_FOLDER;

            if (!Directory.Exists(IMAGE_FOLDER))
            {
                Directory.CreateDirectory(IMAGE_FOLDER);
            }
        }

        public void GetImage(string url, bool keepInDevice, bool cropToSquare, bool fillToSquare, Action<Sprite> callback)
        {
            // A null or empty URL gets defaultSprite synchronously, without touching disk or
            // network.
            if (string.IsNullOrEmpty(url))
            {
                callback(defaultSprite);
                return;
            }

            // A cache hit calls back within this call, while a miss or an unreadable file calls
            // back later from the coroutine.
            if (FileExists(url))
            {
                try
                {
                    // The crop and fill flags are not applied here, because files were written
                    // after that processing.
                    callback(TextureToSprite(LoadTextureFromFile(url)));
                }
                catch
                {
                    // file is corrupt
                    StartCoroutine(DownloadImage(url, keepInDevice, callback, cropToSquare, fillToSquare));
                }
            }
            else
            {
                StartCoroutine(DownloadImage(url, keepInDevice, callback, cropToSquare, fillToSquare));
            }
        }

        private IEnumerator DownloadImage(string url, bool keepInDevice, Action<Sprite> callback, bool cropToSquare, bool fillToSquare)
        {
            Texture2D texture = new Texture2D(1, 1);

            bool error = true;
            WWW www = null;
            int attempt = 0;

            while (error)
            {
                if (attempt > MaxDownloadTries)
                {
                    Debug.Log("failed to fetch image: " + www.error);
                    www.Dispose();
                    callback(defaultSprite);
                    yield break;
                }

                attempt++;

                if (www != null) www.Dispose();
                www = new WWW(url);
                // Yielding the WWW suspends the coroutine until that download finishes, so
                // attempts run one after another with no delay between them.
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    error = false;
                }
            }

            texture = www.texture;
            www.Dispose();

            // post processing
            if (cropToSquare)
            {
                texture = CropToSquare(texture);
            }
            else if (fillToSquare)
            {
                texture = FillToSquare(texture);
            }

            // write the file asynchronously
            try
            {
                if (keepInDevice)
                {
                    // The cache name is the URL's hash code in decimal with no extension, although
                    // the content is PNG.
                    WriteFile(IMAGE_FOLDER + url.GetHashCode().ToString(), texture.EncodeToPNG());
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }

            // The sprite is built from the in-memory texture, so the callback does not wait for
            // the disk write.
            callback(TextureToSprite(texture));
        }

        public void WriteFile(string filePath, byte[] writeArray)
        {
            // The final true opens the stream for asynchronous I/O, and the stream is passed as
            // state so EndWriteCallback can finish and close it.
            var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, true);

            fileStream.BeginWrite(writeArray, 0, writeArray.Length, new AsyncCallback(EndWriteCallback), fileStream);
        }

        public void EndWriteCallback(IAsyncResult result)
        {
            FileStream fileStream = (FileStream)result.AsyncState;
            // EndWrite completes the pending write before Close releases the file handle.
            fileStream.EndWrite(result);
            fileStream.Close();
        }

        private bool FileExists(string url)
        {
            return File.Exists(IMAGE_FOLDER + url.GetHashCode().ToString());
        }

        private Texture2D LoadTextureFromFile(string url)
        {
            // Clears attributes such as read-only before reading.
            File.SetAttributes(IMAGE_FOLDER + url.GetHashCode().ToString(), FileAttributes.Normal);
            byte[] fileData = File.ReadAllBytes(IMAGE_FOLDER + url.GetHashCode().ToString());
            Texture2D texture = new Texture2D(1, 1);
            // LoadImage resizes the 1x1 placeholder to the decoded image's dimensions.
            texture.LoadImage(fileData);

            return texture;
        }

        public static Texture2D FillToSquare(Texture2D texture)
        {
            // Images within 49 pixels of square are returned unchanged, e.g. 300x340.
            if (Mathf.Abs(texture.width - texture.height) < 50)
            {
                return texture;
            }

            int max = Mathf.Max(texture.width, texture.height);

            Color[] pixels = texture.GetPixels();
            Texture2D squareTexture = new Texture2D(max, max);

            for (int i = 0; i < squareTexture.height; i++)
            {
                for (int j = 0; j < squareTexture.width; j++)
                {
                    // Every pixel is painted white first, so the area the source does not cover
                    // stays white.
                    squareTexture.SetPixel(j, i, Color.white);
                }
            }

            if (texture.height > texture.width)
            {
                // A taller image is centred horizontally, e.g. 200x400 gives max 400 and an x
                // offset of 400/2 - 200/2 = 100, leaving 100-pixel white bands on each side.
                squareTexture.SetPixels(max / 2 - texture.width / 2, 0, texture.width, texture.height, pixels);
            }
            else
            {
                squareTexture.SetPixels(0, max / 2 - texture.height / 2, texture.width, texture.height, pixels);
            }

            squareTexture.Apply();

            return squareTexture;
        }

        public static Texture2D CropToSquare(Texture2D texture)
        {
            if (Mathf.Abs(texture.width - texture.height) < 50)
            {
                return texture;
            }

            int minSize = 0;
            Color[] pixels = null;

            if (texture.height > texture.width)
            {
                minSize = texture.width;
                // A taller image keeps a width-sized square from its vertical middle, e.g. 300x600
                // reads rows 600/2 - 300/2 = 150 through 449.
                pixels = texture.GetPixels(0, texture.height / 2 - minSize / 2, minSize, minSize);
            }
            else
            {
                minSize = texture.height;
                pixels = texture.GetPixels(texture.width / 2 - minSize / 2, 0, minSize, minSize);
            }

            Texture2D squareTexture = new Texture2D(minSize, minSize);
            squareTexture.SetPixels(pixels);
            squareTexture.Apply();

            return squareTexture;
        }

        public static Sprite TextureToSprite(Texture2D texture)
        {
            // The rect covers the whole texture, and the pivot sits at its centre.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
