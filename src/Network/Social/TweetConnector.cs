/*
 * Static helpers that send the current screenshot to Twitter or Facebook on Android through a SEND
 * intent. The image path comes from Screenshot.FilePath, so a capture must finish first.
 * PickUpMoney keeps a flag in SecurePrefs.
 */
using UnityEngine;
using Metal.Security;

namespace Metal.Network.Social
{
    /// <summary>
    /// ツイートを管理するクラス
    /// </summary>
    public static class TweetConnector
    {
        [System.Runtime.InteropServices.DllImport("__Internal")]
        private static extern void TweetMessage(string text, string capturePath);

        [System.Runtime.InteropServices.DllImport("__Internal")]
        private static extern void FacebookMessage(string capturePath);

        /// <summary>
        /// ツイートしたかどうか
        /// </summary>
        public static int PickUpMoney
        {
            get { return SecurePrefs.GetInt("PickUpMoneyTweet", 0); }
            set { SecurePrefs.SetInt("PickUpMoneyTweet", value); }
        }

        /// <summary>
        /// ツイッター連携
        /// </summary>
        public static void TwitterConnection(string text)
        {
            // Targets the Twitter Android package and attaches both the text and the screenshot.
            ConnectDetection("com.twitter.android", Screenshot.FilePath, text);
        }

        /// <summary>
        /// Facebook連携
        /// </summary>
        public static void FacebookConnection()
        {
            // Passes an empty text, so no EXTRA_TEXT is added. Only the image is shared.
            ConnectDetection("com.facebook.katana", Screenshot.FilePath, string.Empty);
        }

        private static void ConnectDetection(string packageName, string capturePath, string text = "")
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var intent = new AndroidJavaObject("android.content.Intent"))
            using (var uriClass = new AndroidJavaClass("android.net.Uri"))
            {
                intent.Call<AndroidJavaObject>("setAction", "android.intent.action.SEND");
                intent.Call<AndroidJavaObject>("setType", "image/png");
                intent.Call<AndroidJavaObject>("setPackage", packageName);
                // Text is attached only when non-empty, so null and "" behave the same.
                if (!string.IsNullOrEmpty(text))
                {
                    intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", text);
                }

                var uri = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + capturePath);
                intent.Call<AndroidJavaObject>("putExtra", intent.GetStatic<string>("EXTRA_STREAM"), uri);

                // createChooser is static on Intent and is called here through the intent
                // instance, with an empty chooser title.
                using (var chooser = intent.CallStatic<AndroidJavaObject>("createChooser", intent, string.Empty))
                {
                    chooser.Call<AndroidJavaObject>("putExtra", "android.intent.extra.EXTRA_INITIAL_INTENTS", intent);
                    activity.Call("startActivity", chooser);
                }
            }
        }
    }
}
