/*
 * Runs the home screen's option panel: starting the music, toggling mute, showing and hiding the
 * panel with its ad banners swapped, and changing the player's name. A new name is checked
 * locally, posted to the server through SaveName, and stored only after the post succeeds. Update
 * keeps the name label in step with SaveName.UserName however that value changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text.RegularExpressions;
using Metal.Ad;
using Metal.Audio;
using Metal.Network.Server;
using Metal.Scene;

namespace Metal.Gui.Home {

    public class OptionCanvas : MonoBehaviour {

        [SerializeField]
        private SaveName saveName;

        [SerializeField]
        private Canvas optionCanvas;

        [SerializeField]
        private Image speaker;

        [SerializeField]
        private Sprite[] speakerIcon;

        [SerializeField]
        private GameObject nameInputFieldObject;

        [SerializeField]
        private InputField inputName;

        [SerializeField]
        private Text currentName;

        [SerializeField]
        private Dialog dialog;


        /// <summary>
        /// Waits until the scene fade ends before starting music and choosing the speaker icon:
        /// index 0 when sound is on, 1 when muted.
        /// </summary>
        private IEnumerator Start() {

            this.nameInputFieldObject.gameObject.SetActive(false);

            while (TransitionManager.Instance.IsFade) {
                yield return null;
            }

            AudioManager.Instance.PlayMusic("bgm_home_01", 30);

            if (!AudioManager.Instance.Mute) {
                this.speaker.sprite = this.speakerIcon[0];
            }
            else {
                this.speaker.sprite = this.speakerIcon[1];
            }

            this.currentName.text = this.saveName.UserName;

            yield return null;
        }


        private void Update() {

            if (this.currentName.text == this.saveName.UserName) {
                return;
            }
            this.currentName.text = this.saveName.UserName;
        }
        

        /// <summary>
        /// Opening the panel shows the small upper ad and hides the big lower one. HideOptionCanvas
        /// reverses both and also closes the name field.
        /// </summary>
        public void ShowOptionCanvas() {
            AudioManager.Instance.PlaySound("se_ui_button_def_01");
            this.optionCanvas.gameObject.SetActive(true);
            Advertiser.Show(Advertiser.HOME_UPPER_SMALL);
            Advertiser.Hide(Advertiser.HOME_LOWER_BIG);
        }


        public void HideOptionCanvas() {
            AudioManager.Instance.PlaySound("se_ui_button_def_01");
            Advertiser.Hide(Advertiser.HOME_UPPER_SMALL);
            Advertiser.Show(Advertiser.HOME_LOWER_BIG);

            this.nameInputFieldObject.gameObject.SetActive(false);
            this.optionCanvas.gameObject.SetActive(false);

        }


        public void SwitchVolume() {

            AudioManager.Instance.Mute = !AudioManager.Instance.Mute;

            // The click sound plays only after unmuting, so switching to mute stays silent.
            if (!AudioManager.Instance.Mute) {
                this.speaker.sprite = this.speakerIcon[0];
                AudioManager.Instance.PlaySound("se_ui_button_def_01");
            }
            else {
                this.speaker.sprite = this.speakerIcon[1];
            }
        }


        public void ShowInputField() {
            AudioManager.Instance.PlaySound("se_ui_button_def_01");
            this.nameInputFieldObject.gameObject.SetActive(true);
        }



        public void SaveUserName() {

            // Empty input is ignored, with no sound and no dialog.
            if (String.IsNullOrEmpty(this.inputName.text)) {
                return;
            }

            AudioManager.Instance.PlaySound("se_ui_button_def_01");

            StartCoroutine(this.SaveSequense());
        }

        
        private IEnumerator SaveSequense() {

            bool isError = false;


            // Accepts only one to eight hiragana characters. Anything else shows a dialog and
            // stops before any network call.
            if (!Regex.IsMatch(this.inputName.text, @"^\p{IsHiragana}+$") || this.inputName.text.Length > 8) {
                yield return this.saveName.WaitDialogEnter(this.dialog, String.Empty, "王様\n「すまんが\n\u3000ひらがな\u30008もじ\u3000いないで\n\u3000なまえを\u3000つけるのじゃ!");
                yield break;
            }


            // The coroutine waits here until the post finishes, and the flags below are read
            // afterwards.
            yield return this.saveName.Post(this.inputName.text, 5f);


            if (this.saveName.HasErrorCode) {

                // A rejected word gets its own message. Any other error code falls through to the
                // connection-error dialog, as do timeouts and bad responses.
                if (this.saveName.HasNgWord) {
                    yield return this.saveName.WaitDialogEnter(this.dialog, String.Empty, "王様\n「すまんが\n\u3000そのなまえは\u3000しようできないのじゃ\n\u3000べつのなまえを\u3000つけるのじゃ！");
                    yield break;
                }

                isError = true;
            }


            if (this.saveName.IsTimeOut || this.saveName.IsResponceError) {
                isError = true;
            }


            if (isError) {
                yield return this.saveName.WaitDialogEnter(this.dialog, "通信エラー", "王様\n「すまんが\n\u3000でんぱのよい\u3000ところで\n\u3000リトライを\u3000するのじゃ！");
                yield break;
            }


            // Reached only when no error flag is set, so the local name changes only after the
            // server has accepted it.
            this.saveName.UserName = this.inputName.text;
            this.nameInputFieldObject.gameObject.SetActive(false);
            this.currentName.text = this.saveName.UserName;
        }
    }
}
