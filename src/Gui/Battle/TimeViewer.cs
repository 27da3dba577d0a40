/*
 * Writes the remaining time with two decimals every frame. Once the time is five seconds or less,
 * it starts a countdown coroutine. The coroutine shows each whole second in a separate emphasis
 * text and follows it with an alert sound whose pitch rises as time runs out. When the rounded-up
 * time reaches zero, it resets the mixer's "AlertPitch" to 1 and clears the text.
 */
namespace Metal.Gui.Battle
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Audio;
    using Metal.Animation;
    using Metal.Time;
    using Metal.Audio;

    public class TimeViewer : MonoBehaviour
    {
        [SerializeField]
        private AudioMixer audioMixer;

        [SerializeField]
        public Text timeText;

        [SerializeField]
        public Text emphasisTimeText;

        /// <summary>
        /// Set when the countdown starts and never cleared, so the countdown runs at most once per
        /// component instance.
        /// </summary>
        private bool isAnimation;

        private void Start()
        {
            if (TimeManager.Instance == null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            if (TimeManager.Instance == null)
            {
                return;
            }

            timeText.text = TimeManager.Instance.Timer.Second.ToString("F2");

            if (TimeManager.Instance.Timer.Second <= 5f && !isAnimation)
            {
                StartCoroutine(CountDownAnimation());
            }
        }

        private System.Collections.IEnumerator CountDownAnimation()
        {
            isAnimation = true;
            // Starting at 0 guarantees that the first loop pass shows the current second.
            int second = 0;

            while (Mathf.CeilToInt(TimeManager.Instance.Timer.Second) > 0)
            {
                if (second != Mathf.CeilToInt(TimeManager.Instance.Timer.Second))
                {
                    second = Mathf.CeilToInt(TimeManager.Instance.Timer.Second);

                    emphasisTimeText.text = Mathf.CeilToInt(TimeManager.Instance.Timer.Second).ToString();

                    // Yielding the enumerator makes this coroutine wait for the emphasis to
                    // finish, so any whole second that begins and ends during it is never shown.
                    yield return GraphicEmphasis.Play(emphasisTimeText, 1f, 2, 0f, 1f, 0.5f);

                    AlertSound();
                }

                yield return null;
            }

            audioMixer.SetFloat("AlertPitch", 1f);
            emphasisTimeText.text = string.Empty;
        }

        private void AlertSound()
        {
            // Pitch rises 0.05 per second lost, read after the emphasis ends. For example, 5
            // seconds gives 1.5 - 0.25 = 1.25, and 1 second gives 1.45.
            float pitch = 1.5f - Mathf.CeilToInt(TimeManager.Instance.Timer.Second) * 0.05f;

            audioMixer.SetFloat("AlertPitch", pitch);

            AudioManager.Instance.PlaySound("se_btl_alert");
        }
    }
}
