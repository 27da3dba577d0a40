// Stand-ins for the Tapjoy and AMoAd ad services: a Tapjoy placement has content once requested
// and its video completes, then closes, on the frame after it is shown; AMoAd keeps each
// banner's and interstitial's state.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public static bool IsConnected { get; private set; }

		public static void Connect()
		{
			// Connected at once here; the Tapjoy SDK connects in the background and reports the
			// outcome through its connect events.
			IsConnected = true;
		}

		/// <summary>
		/// Sends nothing in this stub; Tapjoy's TrackEvent reports the event to Tapjoy's analytics.
		/// </summary>
		public static void TrackEvent(string category, string name, string parameter1, string parameter2, long value)
		{
		}
	}

	public class TJPlacement
	{
		public delegate void OnVideoCompleteHandler(TJPlacement placement);

		public static event OnVideoCompleteHandler OnVideoComplete = delegate { };

		public delegate void OnContentDismissHandler(TJPlacement placement);

		public static event OnContentDismissHandler OnContentDismiss = delegate { };

		private bool requested;

		public static TJPlacement CreatePlacement(string placementName)
		{
			// The placement name is ignored here; in the Tapjoy SDK it selects which placement's
			// content is requested.
			return new TJPlacement();
		}

		public void RequestContent()
		{
			requested = true;
		}

		public bool IsContentAvailable()
		{
			return requested;
		}

		public bool IsContentReady()
		{
			return requested;
		}

		public void ShowContent()
		{
			requested = false;
			new GameObject("TapjoyVideo").AddComponent<Video>().StartCoroutine(Play());
		}

		private IEnumerator Play()
		{
			yield return null;
			OnVideoComplete(this);
			OnContentDismiss(this);
		}

		private class Video : MonoBehaviour
		{
		}
	}

	public abstract class TapjoyRuntimeCallbacks
	{
		public virtual string GetFyberUserId()
		{
			return null;
		}
	}
}

namespace TapjoyUnity.Internal
{
	public static class ApiBindingAndroid
	{
		public static void Install()
		{
		}
	}
}

public static class AMoAdUnityPlugin
{
	public enum BannerSize { ANDROID_SMART_PHONE_SMALL, ANDROID_TABLET_MEDIUM }

	public enum HorizontalAlign { CENTER }

	public enum VerticalAlign { TOP, BOTTOM }

	public enum AdjustMode { FLUID_WIDTH }

	public enum RotateTransition { NONE, ROTATE_RIGHT }

	public enum ClickTransition { IN_APP_BROWSER }

	public enum AndroidRotateTransition { NONE }

	public enum AndroidClickTransition { BROWSER }

	/// <summary>
	/// The banners and interstitials on screen now, by ad id.
	/// </summary>
	public static readonly HashSet<string> Shown = new HashSet<string>();

	private static readonly HashSet<string> loaded = new HashSet<string>();

	public static void Register(string sid, BannerSize size, HorizontalAlign horizontal, VerticalAlign vertical, AdjustMode adjust, RotateTransition rotate, ClickTransition click, string image, int x, int y, AndroidRotateTransition androidRotate, AndroidClickTransition androidClick, int timeout)
	{
	}

	public static void Show(string sid)
	{
		Shown.Add(sid);
	}

	public static void Hide(string sid)
	{
		Shown.Remove(sid);
	}

	public static void Dispose(string sid)
	{
		Shown.Remove(sid);
	}

	public static void RegisterInterstitialAd(string sid, int timeout)
	{
	}

	public static void SetInterstitialPortraitPanel(string sid, string image)
	{
	}

	public static void SetInterstitialLandscapePanel(string sid, string image)
	{
	}

	public static void LoadInterstitialAd(string sid)
	{
		loaded.Add(sid);
	}

	public static bool IsLoadedInterstitialAd(string sid)
	{
		return loaded.Contains(sid);
	}

	public static void ShowInterstitialAd(string sid)
	{
		Shown.Add(sid);
	}

	public static void CloseInterstitialAd(string sid)
	{
		Shown.Remove(sid);
		loaded.Remove(sid);
	}
}
