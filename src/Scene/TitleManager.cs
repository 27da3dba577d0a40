/*
 * Runs the title screen. It connects Tapjoy, plays the title music and, when the start button is
 * pressed, runs a coroutine. The coroutine requests a player ID, checks and downloads the master
 * files, then fades to the Master scene on a first run or to Home afterwards. The button stays
 * disabled during the sequence and is re-enabled on each exit path.
 */
namespace Metal.Scene
{
	using System.Collections;
	using Metal.Audio;
	using Metal.Gui;
	using Metal.Network.Server;
	using Metal.Security;
	using UnityEngine;
	using UnityEngine.UI;

	public class TitleManager : MonoBehaviour
	{
		[SerializeField]
		private Animator animator;

		[SerializeField]
		private Button startButton;

		[SerializeField]
		private RequestPlayerId playerId;

		[SerializeField]
		private CheckMasterFile checkFile;

		[SerializeField]
		private DownloadMasterFile download;

		[SerializeField]
		private Dialog dialog;

		/// <summary>
		/// Runs once when the runtime loads, before any scene's Start, to show the status bar.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		private static void Init()
		{
			ApplicationChrome.statusBarState = ApplicationChrome.States.Visible;
		}

		private void Start()
		{
			ConnectTapjoy();
			this.startButton.onClick.AddListener(this.Transition);
			SingletonBehaviour<AudioManager>.Instance.PlayMusic("bgm_title_01", 30);
		}

		private void ConnectTapjoy()
		{
			if (!TapjoyUnity.Tapjoy.IsConnected)
			{
				TapjoyUnity.Tapjoy.Connect();
			}
		}

		private void Transition()
		{
			this.StartCoroutine(this.StartQuest());
		}

		private IEnumerator StartQuest()
		{
			// Jumps the "Logo" state to normalized time 1, its end.
			this.animator.Play("Logo", 0, 1.0f);
			SingletonBehaviour<AudioManager>.Instance.PlaySound("se_ui_button_def_01");
			this.startButton.interactable = false;

			// プレイヤーに自身の固有IDを生成してもらう
			yield return this.playerId.Post(5.0f);
			// A timeout, a response error or an error code each show the retry dialog and end the
			// sequence with the button usable again.
			if (this.playerId.IsTimeOut || this.playerId.IsResponceError || this.playerId.HasErrorCode)
			{
				yield return download.WaitDialogEnter(dialog, "通信エラー", "王様\n「すまんが\n　でんぱのよい　ところで\n　リトライを　するのじゃ！");
				this.startButton.interactable = true;
				yield break;
			}

			// Checking runs before downloading. The two lists cleared below belong to these two
			// steps.
			yield return this.checkFile.CheckFile();

			yield return this.download.DownloadFile();
			if (!this.download.HasAllMasterFiles())
			{
				yield return download.WaitDialogEnter(dialog, "通信エラー", "王様\n「すまんが\n　でんぱのよい　ところで\n　リトライを　するのじゃ！");

				// ファイル情報・持っているファイルのリストを初期化(ダウンロード失敗でOFFなら、次回つかまない対応)
				this.checkFile.masterFileInfo.Clear();
				this.download.hasMasterFile.Clear();
				this.startButton.interactable = true;
				yield break;
			}

			this.startButton.interactable = true;

			// The missing "FirstQuest" key marks a first run, which goes to the Master scene and
			// from there to the Quest and Gui scenes.
			if (!SecurePrefs.HasKey("FirstQuest"))
			{
				SingletonBehaviour<TransitionManager>.Instance.Fade("Master", 1.0f, 0.3f);
			}
			else
			{
				SingletonBehaviour<TransitionManager>.Instance.Fade("Home", 1.0f, 0.3f);
			}
		}
	}
}
