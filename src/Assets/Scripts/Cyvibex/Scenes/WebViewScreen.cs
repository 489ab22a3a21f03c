/*
 * Shows one web page at a time over a dark overlay, in front of the parent at the dialog depth.
 * CreateInstance removes any earlier screen before building the new one. The page's JavaScript
 * messages go to the one callback given by SubscribeOnResponse, and DestroyInstance hides the web
 * view before removing the object.
 */
using System;
using UnityEngine;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.Scenes
{
    /// <summary>
    /// A screen over the scene showing a web page (WebViewObject) with a dark overlay under it.
    /// The page answers through its JavaScript callback (e.g. the address the user entered); the answer goes to the subscriber.
    /// </summary>
    public class WebViewScreen : MonoBehaviour
    {
        static WebViewScreen instance;

        WebViewObject webView;
        Action<string> OnResponseEvent;

        public static WebViewScreen CreateInstance(string url, Transform parentTrf)
        {
            DestroyInstance();

            GameObject go = new GameObject("WebViewScreen");
            go.transform.SetParent(parentTrf);
            go.transform.localPosition = new Vector3(0, 0, CyvibexController.dialogPosZ);
            instance = go.AddComponent<WebViewScreen>();
            instance.CreateObj(url);
            return instance;
        }

        public static void DestroyInstance()
        {
            if (instance != null)
            {
                if (instance.webView != null)
                {
                    instance.webView.SetVisibility(false);
                }
                Destroy(instance.gameObject);
            }
            instance = null;
        }

        public void SubscribeOnResponse(Action<string> callback)
        {
            // Replaces any earlier callback, so only one subscriber is kept.
            OnResponseEvent = callback;
        }

        void CreateObj(string url)
        {
            float padding = CyvibexController.padding;
            // The overlay is one padding wider than the screen and exactly as high as it.
            Vector2 overlaySize = new Vector2(CyvibexController.ScreenWidth + padding, CyvibexController.ScreenHeight);
            TaskUtils.CreateOverlay(transform, overlaySize, new Color(0, 0, 0, 0.7f), "WebViewOverlay", true, true);

            webView = gameObject.AddComponent<WebViewObject>();
            webView.Init(
                cb: OnMessageFromPage,
                err: (msg) => { Debug.LogError("WebViewScreen error: " + msg); },
                httpErr: (msg) => { Debug.LogError("WebViewScreen http error: " + msg); },
                ld: (msg) => { Debug.Log("WebViewScreen loaded: " + msg); });
            // The padding is cut to whole numbers here, so 12.7 becomes 12.
            webView.SetMargins((int)padding, (int)padding, (int)padding, (int)padding);
            webView.SetVisibility(true);
            webView.LoadURL(url);
        }

        void OnMessageFromPage(string msg)
        {
            Debug.Log("WebViewScreen CallFromJS[" + msg + "]");
            // Empty messages, and messages that arrive with no subscriber, are only logged.
            if (!string.IsNullOrEmpty(msg) && OnResponseEvent != null)
            {
                OnResponseEvent(msg);
            }
        }

        void OnDestroy()
        {
            // Destroy runs at the end of the frame, so an old screen removed by CreateInstance
            // reaches OnDestroy after the new one is already stored. This check keeps that newer
            // instance.
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
