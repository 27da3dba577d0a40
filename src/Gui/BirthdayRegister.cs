/*
 * Date-of-birth dialog. Show adds OK listeners and activates the object. Hide removes them and
 * hides both the dialog and the caution text. Each Show adds a fresh pair of listeners, so a Hide
 * is needed between Shows to avoid stacking them.
 */
namespace Metal.Gui
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using System;
    using Metal.Audio;

    /// <summary>
    /// 誕生日登録の汎用クラス
    /// </summary>
    public class BirthdayRegister : MonoBehaviour
    {
        [SerializeField]
        private Button ok;

        [SerializeField]
        private GameObject cautionText;

        [SerializeField]
        private InputField year;

        [SerializeField]
        private InputField month;

        /// <summary>
        /// ダイアログを表示する。
        /// </summary>
        /// <param name="callback">OK を押した時の処理。</param>
        public void Show(UnityAction<DateTime> callback)
        {
            // Builds the first day of the entered year and month. A blank or non-numeric field, or
            // an out-of-range value such as month 13, throws. In that case the caution text is
            // shown and the callback is skipped.
            ok.onClick.AddListener(() =>
            {
                DateTime t;

                try
                {
                    t = new DateTime(int.Parse(year.text), int.Parse(month.text), 1);
                }
                catch (Exception)
                {
                    cautionText.SetActive(true);
                    return;
                }

                callback(t);
            }
            );

            // Added after the validation listener, so the button sound plays even when the input
            // was rejected.
            ok.onClick.AddListener(() =>
            {
                AudioManager.Instance.PlaySound("se_ui_button_def_01");
            }
            );

            gameObject.SetActive(true);
        }

        /// <summary>
        /// ダイアログを非表示にする。
        /// </summary>
        public void Hide()
        {
            // RemoveAllListeners drops only runtime listeners, such as the two added in Show;
            // inspector-assigned ones stay.
            ok.onClick.RemoveAllListeners();

            gameObject.SetActive(false);
            cautionText.SetActive(false);
        }
    }
}
