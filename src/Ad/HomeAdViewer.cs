/*
 * Runs the home screen ads. On Awake it registers both home banners, waits for the scene fade to
 * end and shows the lower one, and may also load and show an interstitial. The interstitial is
 * polled for up to two seconds and skipped if it never loads. OnDestroy removes the banners and
 * closes the interstitial if it has loaded.
 */
using UnityEngine;
using System.Collections;
using Metal.Gui.Home.Shop.Items;

namespace Metal.Ad
{
	public class HomeAdViewer : MonoBehaviour
	{
		private bool isTimeOut = false;

		private int QuestClearCount { get { return Metal.Security.SecurePrefs.GetInt("QuestClearCount", 0); } }

		private void Awake()
		{
			StartCoroutine(ShowBannerAd());

			// The interstitial is skipped only when the contact level is below 9 and the follow
			// option is also unset.
			if(Security.SecurePrefs.GetInt("ContactLevel", -1) < 9 && Security.SecurePrefs.GetInt(OptionFollow.KEY_OPTION_FOLLOW, 0) == 0)
			{
				return;
			}

			// Clear counts of 0, 3, 6 and so on show an interstitial.
			if (QuestClearCount % 3 == 0) { ShowInterstitial(); }
		}

		private void OnDestroy()
		{
			Advertiser.Delete(Advertiser.HOME_UPPER_SMALL);
			Advertiser.Delete(Advertiser.HOME_LOWER_BIG);

			if (AMoAdUnityPlugin.IsLoadedInterstitialAd(Advertiser.INTERSTITIAL_AD)) { AMoAdUnityPlugin.CloseInterstitialAd(Advertiser.INTERSTITIAL_AD); }
		}

		//バナー広告表示
		private IEnumerator ShowBannerAd()
		{
			Advertiser.Register(Advertiser.HOME_LOWER_BIG, Advertiser.AdType.Big, AMoAdUnityPlugin.VerticalAlign.BOTTOM, AMoAdUnityPlugin.RotateTransition.NONE);
			Advertiser.Register(Advertiser.HOME_UPPER_SMALL, Advertiser.AdType.Normal, AMoAdUnityPlugin.VerticalAlign.TOP, AMoAdUnityPlugin.RotateTransition.ROTATE_RIGHT);

			while (SingletonBehaviour<Metal.Scene.TransitionManager>.Instance.IsFade) { yield return null; }

			Advertiser.Show(Advertiser.HOME_LOWER_BIG);
		}

		private void ShowInterstitial() { StartCoroutine(LoadInterstitialAD()); }

		//インタースティシャル広告表示
		private IEnumerator LoadInterstitialAD(float timeOut = 2f)
		{
			Advertiser.InterstitialAdRegister(Advertiser.INTERSTITIAL_AD);

			// realtimeSinceStartup ignores timeScale, so the two-second limit still runs out while
			// the game is paused.
			float endTime = UnityEngine.Time.realtimeSinceStartup + timeOut;
			while (!AMoAdUnityPlugin.IsLoadedInterstitialAd(Advertiser.INTERSTITIAL_AD))
			{
				if (UnityEngine.Time.realtimeSinceStartup >= endTime)
				{
					isTimeOut = true;

					break;
				}

				AMoAdUnityPlugin.LoadInterstitialAd(Advertiser.INTERSTITIAL_AD);

				yield return new WaitForSeconds(0.5f);
			}

			if (isTimeOut) { yield break; }

			Advertiser.InterstitialAdShow(Advertiser.INTERSTITIAL_AD);
		}
	}
}
