/*
 * Generic message dialog. Show sets the title and message, wires the same callback to both the OK
 * button and the background mask, and activates the object. Hide clears the texts and runtime
 * listeners and deactivates it. Each registered button plays the button sound after the caller's
 * callback.
 */
namespace Metal.Gui
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using Metal.Audio;

    /// <summary>
    /// ダイアログの汎用クラス
    /// </summary>
    public class Dialog : MonoBehaviour
    {
        [SerializeField]
        private Button ok;

        [SerializeField]
        private Button mask;

        [SerializeField]
        private Text title;

        [SerializeField]
        private Text text;

        /// <summary>
        /// 表示する。
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="text">メッセージ</param>
        /// <param name="callback">ボタンが押された時の処理。</param>
        public void Show(string title, string text, UnityAction callback)
        {
            this.title.text = title;
            this.text.text = text;

            // The mask gets the same callback, so tapping outside the dialog behaves like pressing
            // OK.
            RagisterCallback(ok, callback);
            RagisterCallback(mask, callback);

            gameObject.SetActive(true);
        }

        public void RagisterCallback(Button button, UnityAction callback)
        {
            // The caller's callback is added before the sound listener, so it runs first on each
            // click.
            button.onClick.AddListener(callback);

            button.onClick.AddListener(() =>
            {
                AudioManager.Instance.PlaySound("se_ui_button_def_01");
            }
            );
        }

        /// <summary>
        /// 非表示にする。
        /// </summary>
        public void Hide()
        {
            title.text = string.Empty;
            text.text = string.Empty;
            // Without these removals, callbacks from an earlier Show would remain on the buttons
            // and fire again alongside the next ones.
            ok.onClick.RemoveAllListeners();
            mask.onClick.RemoveAllListeners();

            gameObject.SetActive(false);
        }
    }
}
