/*
 * Plays the quest-clear result sequence as a coroutine, then fades to the Home scene. It starts
 * with a jingle. When the "FirstQuest" secure key exists it also slides the panel in, animates the
 * quest label, counts the gold up and waits for a click. The touchEnd flag is shared by the label
 * phase and the gold phase: a first click release in either phase arms it, and any later release
 * skips ahead. OnDestroy resets the static running flags and destroys the QuestManager.
 */
namespace Metal.Quest
{
	using System.Collections;
	using Metal.Audio;
	using Metal.Gui;
	using Metal.Player;
	using Metal.Security;
	using Metal.Scene;
	using UnityEngine;
	using UnityEngine.UI;

	public class ResultDialog : MonoBehaviour
	{
		[SerializeField]
		private string text;

		[SerializeField]
		private Text questText;

		[SerializeField]
		private Text goldText;

		[SerializeField]
		private TypefaceAnimator questTextAnimator;

		private bool touchEnd;

		private RectTransform rectTransform;

		private void Awake()
		{
			CanvasAdjuster.AdjustCanvas(this.GetComponent<Canvas>(), Camera.main, new Vector2(Const.BASE_SCREEN_SIZE_WIDTH, Const.BASE_SCREEN_SIZE_HEIGHT));
		}

		public RectTransform RectTransform
		{
			get
			{
				if (this.rectTransform == null)
				{
					this.rectTransform = base.GetComponent<RectTransform>();
				}

				return this.rectTransform;
			}
		}

		/// <summary>
		/// Unity runs an IEnumerator Start as a coroutine. Without the "FirstQuest" key the whole
		/// block is skipped and the fade to Home starts right after the jingle begins.
		/// </summary>
		private IEnumerator Start()
		{
			SingletonBehaviour<AudioManager>.Instance.PlaySound("jingle_quest_clear_01");

			if (SecurePrefs.HasKey("FirstQuest"))
			{
				// Show text
				yield return new WaitWhile(() => SingletonBehaviour<AudioManager>.Instance.Playing("jingle_quest_clear_01"));

				// Raises the pivot's y by 0.1 per frame for ten frames, 1.0 in total, then snaps
				// it back to the centre.
				int frame = 10;
				while (frame > 0)
				{
					this.RectTransform.pivot += new Vector2(0.0f, 0.1f);

					frame--;
					yield return null;
				}

				this.RectTransform.pivot = new Vector2(0.5f, 0.5f);

				if (!string.IsNullOrEmpty(this.text))
				{
					this.questText.text = this.text;
				}
				else
				{
					// Shows the zero-based level plus one, so level 0 shows "1".
					this.questText.text = (SingletonBehaviour<QuestManager>.Instance.quest.Level + 1).ToString();
				}

				this.questTextAnimator.Play();

				// Runs for up to 90 frames. A second click release sets the animator's progress to
				// 1, finishing the text at once, and leaves the loop.
				frame = 90;
				while (frame > 0)
				{
					if (Input.GetMouseButtonUp(0))
					{
						if (this.touchEnd)
						{
							this.questTextAnimator.progress = 1.0f;
							break;
						}
						else
						{
							this.touchEnd = true;
						}
					}

					frame--;
					yield return null;
				}

				// Add count money
				frame = 90;
				// t grows by 1/90 per frame, so it reaches about 1 after 90 frames. With getMoney
				// 900, frame 45 gives t≈0.5 and the label shows 450. The coin sound plays only
				// when the whole-number amount rises. If touchEnd was already armed in the label
				// phase, one release here skips the count.
				float t = 0.0f;
				int getMoney = SingletonBehaviour<Metal.Player.Player>.Instance.PickUpMoney;
				int currentMoney = 0;
				while (frame > 0)
				{
					if (Input.GetMouseButtonUp(0))
					{
						if (this.touchEnd)
						{
							break;
						}
						else
						{
							this.touchEnd = true;
						}
					}

					if (currentMoney < (int)(getMoney * t))
					{
						currentMoney = (int)(getMoney * t);
						SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_coin_get_01");
						goldText.text = (getMoney * t).ToString("N0");
					}

					t += (1.0f / 90.0f);

					frame--;
					yield return null;
				}

				// Sets the exact total, whether the count was skipped or the float steps ended
				// just short of it.
				SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_coin_get_01");
				this.goldText.text = getMoney.ToString("N0");

				// Wait click
				yield return null;
				// The frame yielded just above keeps the release that skipped the count from also
				// meeting this wait.
				yield return new WaitUntil(() => Input.GetMouseButtonUp(0));

				SingletonBehaviour<AudioManager>.Instance.PlaySound("se_ui_button_def_01");
			}

			SingletonBehaviour<TransitionManager>.Instance.Fade("Home", 1.0f);
		}

		/// <summary>
		/// Sets the running flags back to true so the next quest starts unpaused, even after a game
		/// over.
		/// </summary>
		private void OnDestroy()
		{
			// Quest開始のために値を渡し、game overの場合を想定して初期化しておく
			QuestManager.running = true;
			Enemys.Enemy.running = true;
			Metal.Player.Weapon.running = true;
			Metal.Player.Option.running = true;

			if (SingletonBehaviour<QuestManager>.Instance != null)
			{
				Destroy(SingletonBehaviour<QuestManager>.Instance.gameObject);
			}
		}
	}
}
