/*
 * Shows a paged controls guide while the "FirstQuest" key is unset, and pauses play while it is
 * open. Start runs the guide when CanExecute allows. Sequence stops enemies, weapons, options,
 * lock-on, time and touch input, wires the buttons, and waits for quit. Prev and Next swap the
 * visible frame. Quit is reached from either the start or the quit button; it reverses each pause
 * step, sets quit and destroys the object.
 */
using System.Collections;
using Metal.Audio;
using Metal.Enemys;
using Metal.Event.EventListener;
using Metal.Player;
using Metal.Security;
using Metal.Time;
using Metal.Zoom;
using UnityEngine;
using UnityEngine.UI;

namespace Metal.Event.Tutorial
{
    public class Operating : Base
    {
        [SerializeField] private GameObject[] frames;

        [SerializeField] private Button prevButton;

        [SerializeField] private Button nextButton;

        [SerializeField] private Button startButton;

        [SerializeField] private Button quitButton;

        /// <summary>
        /// Index of the frame being shown. Prev and Next refuse to step past either end, so it
        /// stays within 0..frames.Length-1.
        /// </summary>
        private int page;

        private bool quit;

        protected override string Name
        {
            get { return @"操作説明"; }
        }

        public override bool CanExecute()
        {
            return !SecurePrefs.HasKey("FirstQuest");
        }

        protected void Start()
        {
            if (CanExecute())
            {
                StartCoroutine(Execute());
            }
        }

        /// <summary>
        /// Replaces the base Update with an empty body.
        /// </summary>
        protected override void Update()
        {
        }

        private void SetButton()
        {
            // With three frames, page 0 shows only next, page 1 shows prev and next, and page 2
            // shows prev and start.
            prevButton.gameObject.SetActive(page > ConstInt.ZERO);
            nextButton.gameObject.SetActive(page < frames.Length - ConstInt.ONE);
            startButton.gameObject.SetActive(page == frames.Length - ConstInt.ONE);
        }

        private void Prev()
        {
            if (page == ConstInt.ZERO)
            {
                return;
            }

            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_ui_button_def_01");
            frames[page].SetActive(false);
            page--;
            frames[page].SetActive(true);
            SetButton();
        }

        private void Next()
        {
            if (page == frames.Length - 1)
            {
                return;
            }

            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_ui_button_def_01");
            frames[page].SetActive(false);
            page++;
            frames[page].SetActive(true);
            SetButton();
        }

        private void Quit()
        {
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_ui_button_def_01");

            Enemy.running = true;
            Player.Weapon.running = true;
            Option.running = true;
            LockOnManager.running = true;

            // The manager singletons are null-checked both here and when pausing, so the guide
            // also runs in scenes without them.
            if (SingletonBehaviour<TimeManager>.Instance != null)
            {
                SingletonBehaviour<TimeManager>.Instance.Resume();
            }

            if (SingletonBehaviour<TouchEventListener>.Instance != null)
            {
                SingletonBehaviour<TouchEventListener>.Instance.enabled = true;
            }

            quit = true;
            Destroy(gameObject);
        }

        protected override IEnumerator Sequence()
        {
            quit = false;

            Enemy.running = false;
            Player.Weapon.running = false;
            Option.running = false;
            LockOnManager.running = false;

            if (SingletonBehaviour<TimeManager>.Instance != null)
            {
                SingletonBehaviour<TimeManager>.Instance.Pause();
            }

            if (SingletonBehaviour<TouchEventListener>.Instance != null)
            {
                SingletonBehaviour<TouchEventListener>.Instance.enabled = false;
            }

            prevButton.onClick.AddListener(Prev);
            nextButton.onClick.AddListener(Next);
            startButton.onClick.AddListener(Quit);
            quitButton.onClick.AddListener(Quit);

            frames[page].SetActive(true);
            SetButton();

            // Blocks until Quit sets the flag.
            yield return new WaitUntil(() => quit);
        }
    }
}
