/*
 * Describes one HTTP call and its fields; Send runs it as a coroutine on the PhantomManager
 * singleton. The coroutine builds the UnityWebRequest from the fields and attaches the stored
 * session cookie. It then waits frame by frame and stores any Set-Cookie from the reply as the
 * session before handing a PhantomResponse to the callback. The request is built as soon as the
 * coroutine starts, so only fields added before Send are sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Phantom
{
    /// <summary>
    /// An HTTP request to the account services, with form fields (POST) or query fields (GET)
    /// and the session cookie. Send runs it as a coroutine on PhantomManager; the callback gets
    /// the reply on the main thread, with status 0 when the request got no reply. A Set-Cookie in
    /// the reply becomes the session.
    /// </summary>
    public class PhantomRequest
    {
        /// <summary>
        /// A request still running after 20 seconds is aborted by UnityWebRequest.
        /// </summary>
        private const int TIMEOUT_SECONDS = 20;

        private readonly string url;
        private readonly PhantomMethods method;
        private readonly Action<PhantomRequest, PhantomResponse> callback;
        /// <summary>
        /// A list keeps the order in which fields were added and lets one key repeat.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public PhantomRequest(string url, PhantomMethods method, Action<PhantomRequest, PhantomResponse> callback)
        {
            this.url = url;
            this.method = method;
            this.callback = callback;
        }

        public void AddField(string key, string value)
        {
            // A null value is stored as empty text, so the form or the escaping never sees null
            // and the field is sent as "key=".
            fields.Add(new KeyValuePair<string, string>(key, value ?? string.Empty));
        }

        public void Send()
        {
            PhantomManager manager = Singleton<PhantomManager>.Instance;
            if (manager == null)
            {
                Debug.LogError("No PhantomManager to send " + url);
                // Without a manager, the callback runs before Send returns, with status 0 and no
                // body.
                Finish(new PhantomResponse(0, null));
                return;
            }

            manager.StartCoroutine(_Send(manager));
        }

        private IEnumerator _Send(PhantomManager manager)
        {
            UnityWebRequest request = CreateWebRequest();
            request.timeout = TIMEOUT_SECONDS;

            // The cookie is read once when the coroutine starts. A session set afterwards by
            // another reply is not used by this request.
            string cookieHeader = manager.CookieHeader;
            if (cookieHeader != null)
            {
                request.SetRequestHeader("Cookie", cookieHeader);
            }

            request.SendWebRequest();
            while (!request.isDone)
            {
                yield return null;
            }

            PhantomResponse response;
            // Only transport failures take this branch. HTTP error statuses such as 404 or 500 go
            // to the else branch with their code and body, and their Set-Cookie is still stored.
            if (request.isNetworkError)
            {
                Debug.LogError(method + " " + url + " failed: " + request.error);
                response = new PhantomResponse(0, null);
            }
            else
            {
                manager.SetCookieFromHeader(request.GetResponseHeader("Set-Cookie"));
                response = new PhantomResponse((int)request.responseCode, request.downloadHandler == null ? null : request.downloadHandler.text);
            }
            // The request is disposed before the callback, so the callback sees only the status
            // and the copied text.
            request.Dispose();

            Finish(response);
        }

        private UnityWebRequest CreateWebRequest()
        {
            if (method == PhantomMethods.POST)
            {
                WWWForm form = new WWWForm();
                foreach (KeyValuePair<string, string> field in fields)
                {
                    form.AddField(field.Key, field.Value);
                }
                // WWWForm encodes the fields itself, so they are not escaped here as they are on
                // the GET path.
                return UnityWebRequest.Post(url, form);
            }

            URLBuilder builder = new URLBuilder(url);
            foreach (KeyValuePair<string, string> field in fields)
            {
                // Keys and values are percent-escaped before they reach URLBuilder, so "a b" is
                // added as "a%20b".
                builder.Add(Uri.EscapeDataString(field.Key), Uri.EscapeDataString(field.Value));
            }
            return UnityWebRequest.Get(builder.GetUrl());
        }

        private void Finish(PhantomResponse response)
        {
            if (callback != null)
            {
                callback(this, response);
            }
        }
    }
}
