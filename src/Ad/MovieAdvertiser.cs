/*
 * Offers a rewarded Tapjoy video on the home screen. Start subscribes to the static placement
 * events, requests content and shows the movieAd button only on clear counts 2, 5, 8 and so on
 * whose video has not been watched yet. Watching mutes audio, freezes time and sets a saved viewed
 * flag. Completion restores both and credits Advertiser.Reward to the parent HomeMoneyViewer. The
 * flag is cleared on any clear count outside that cycle.
 */
using UnityEngine;
using TapjoyUnity;
using Metal.Gui.Home;
using Metal.Audio;

namespace Metal.Ad
{
	public class MovieAdvertiser : MonoBehaviour
	{
		[SerializeField]
		private GameObject movieAd;

		private TJPlacement placement;

		private HomeMoneyViewer moneyViewer;

		private readonly int grantUntil = 3;

		private int QuestClearCount { get { return Metal.Security.SecurePrefs.GetInt("QuestClearCount", 0); } }

		/// <summary>
		/// The flag is stored as whether the key exists; the saved value 0 is never read.
		/// </summary>
		private bool IsViewAd
		{
			get { return Security.SecurePrefs.HasKey(Const.KEY_VIEW_AD); }
			set
			{
				if (value) { Security.SecurePrefs.SetInt(Const.KEY_VIEW_AD, 0); }
				else { Security.SecurePrefs.DeleteKey(Const.KEY_VIEW_AD); }
			}
		}

		private void Start()
		{
			moneyViewer = transform.parent.GetComponent<HomeMoneyViewer>();

			Initialize();

			if (QuestClearCount == 2)
			{
				if (IsViewAd) { movieAd.SetActive(false); }
				else { movieAd.SetActive(true); }
				return;
			}

			if (QuestClearCount % grantUntil == 2)
			{
				if (IsViewAd) { movieAd.SetActive(false); }
				else { movieAd.SetActive(true); }
			}
			else
			{
				movieAd.SetActive(false);

				IsViewAd = false;
			}
		}

		/// <summary>
		/// The Tapjoy events are static, so the handlers are removed here; otherwise callbacks
		/// would still reach this destroyed component.
		/// </summary>
		private void OnDestroy()
		{
			TJPlacement.OnVideoComplete -= OnVideoFinished;
			TJPlacement.OnContentDismiss -= OnContentDismissed;
		}

		//ムービー広告初期化
		private void Initialize()
		{
			TJPlacement.OnVideoComplete += OnVideoFinished;
			TJPlacement.OnContentDismiss += OnContentDismissed;

			if (placement == null)
			{
				placement = TJPlacement.CreatePlacement("ShowMovieAD");
			}

			placement.RequestContent();
		}

		public void MovieAdShow()
		{
			// When content is not ready the tap does nothing and the button stays visible.
			if (placement.IsContentAvailable() && placement.IsContentReady())
			{
				placement.ShowContent();

				AudioManager.Instance.Mute = true;

				movieAd.SetActive(false);

				IsViewAd = true;

				// Pauses the game during the video. OnContentDismissed restores timeScale and sound,
				// also when the video is closed early or fails.
				UnityEngine.Time.timeScale = 0f;
			}
			else { return; }
		}

		//ムービー広告終了時
		private void OnVideoFinished(TJPlacement placement)
		{
			UnityEngine.Time.timeScale = 1f;

			AudioManager.Instance.Mute = false;

			moneyViewer.AddMoney(Advertiser.Reward);

			AudioManager.Instance.PlaySound("se_coin_get_01");
		}

		//ムービー広告を閉じた時
		private void OnContentDismissed(TJPlacement placement)
		{
			UnityEngine.Time.timeScale = 1f;

			AudioManager.Instance.Mute = false;
		}
	}
}
