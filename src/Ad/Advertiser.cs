/*
 * Static wrapper over the AMoAd Unity plugin. Scenes call Register with one of the slot ID
 * constants before Show. The interstitial helpers register the ad, attach its panel images and
 * start loading in one call. It also works out the coin reward for a watched video from the
 * highest pickup amount kept in SecurePrefs under "MaxPickUpMoney".
 */
using UnityEngine;

namespace Metal.Ad
{
	public static class Advertiser
	{
		//広告ID
		public static readonly string QUEST_UPPER_SMALL = "YOUR_AMOAD_SID_QUEST_UPPER_SMALL";
		public static readonly string HOME_UPPER_SMALL = "YOUR_AMOAD_SID_HOME_UPPER_SMALL";
		public static readonly string HOME_LOWER_BIG = "YOUR_AMOAD_SID_HOME_LOWER_BIG";
		public static readonly string INTERSTITIAL_AD = "YOUR_AMOAD_SID_INTERSTITIAL";

		public enum AdType { Normal, Big, }

		private static bool IsTablet { get { return Screen.width > 1080; } }

		//広告視聴時の報酬
		public static int Reward
		{
			get
			{
				// Divides the stored maximum by 0.5–0.55 and multiplies by 2.5–3, so a stored 1000
				// gives roughly 4545 to 6000, rounded up.
				int value = Mathf.CeilToInt(Metal.Security.SecurePrefs.GetInt("MaxPickUpMoney", 0) / Random.Range(0.5f, 0.55f) * Random.Range(2.5f, 3f));

				// With nothing stored the value is 0, so the reward falls back to 1.1–1.5 times
				// MinimumCost; a MinimumCost of 100 gives 110 to 150.
				if (value < MinimumCost) { return Mathf.CeilToInt(MinimumCost * Random.Range(1.1f, 1.5f)); }

				return value;
			}
			// Only ever raises the stored maximum and ignores a smaller value, so Reward grows
			// with the best pickup seen so far.
			set { if (Metal.Security.SecurePrefs.GetInt("MaxPickUpMoney", 0) < value) { Metal.Security.SecurePrefs.SetInt("MaxPickUpMoney", value); } }
		}
		public static int MinimumCost { get; set; }

		//広告登録
		public static void Register(string sid, AdType type, AMoAdUnityPlugin.VerticalAlign vertical, AMoAdUnityPlugin.RotateTransition rotate)
		{
			AMoAdUnityPlugin.BannerSize size = AMoAdUnityPlugin.BannerSize.ANDROID_SMART_PHONE_SMALL;
			switch (type)
			{
				case AdType.Normal: size = AMoAdUnityPlugin.BannerSize.ANDROID_SMART_PHONE_SMALL; break;
				case AdType.Big: size = AMoAdUnityPlugin.BannerSize.ANDROID_TABLET_MEDIUM; break;
			}

			AMoAdUnityPlugin.Register(
				sid, size, AMoAdUnityPlugin.HorizontalAlign.CENTER, vertical,
				AMoAdUnityPlugin.AdjustMode.FLUID_WIDTH, rotate, AMoAdUnityPlugin.ClickTransition.IN_APP_BROWSER, "b640_100.gif",
				0, 0, AMoAdUnityPlugin.AndroidRotateTransition.NONE,
				AMoAdUnityPlugin.AndroidClickTransition.BROWSER, 30000
			);
		}

		public static void Show(string sid) { AMoAdUnityPlugin.Show(sid); }

		public static void Hide(string sid) { AMoAdUnityPlugin.Dispose(sid); }

		public static void Delete(string sid) { AMoAdUnityPlugin.Hide(sid); }

		//インタースティシャル広告登録
		public static void InterstitialAdRegister(string sid)
		{
			AMoAdUnityPlugin.RegisterInterstitialAd(sid, 30000);
			AMoAdUnityPlugin.SetInterstitialPortraitPanel(sid, "amoad_panel.png");
			AMoAdUnityPlugin.SetInterstitialLandscapePanel(sid, "amoad_panel_l.png");
			// Loading starts at once; callers poll IsLoadedInterstitialAd until it is true before
			// showing the ad.
			AMoAdUnityPlugin.LoadInterstitialAd(sid);
		}

		//インタースティシャル広告表示
		public static void InterstitialAdShow(string sid) { AMoAdUnityPlugin.ShowInterstitialAd(sid); }

		//インタースティシャル広告削除
		public static void InterstitialAdDelete(string sid) { AMoAdUnityPlugin.CloseInterstitialAd(sid); }
	}
}
