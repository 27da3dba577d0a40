/*
 * Name entry for the ranking screen. It validates the name, posts it through SaveName and stores
 * it. It then asks RankingConnect for the player's rank and closes itself unless the ranking
 * reports an error.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text.RegularExpressions;
using Metal.Audio;
using Metal.Network.Server;

namespace Metal.Gui.Home.Ranking {

    public class UserNameSave : MonoBehaviour {

        [SerializeField]
        private SaveName saveName;

        [SerializeField]
        private RankingConnect ranking;

        [SerializeField]
        private InputField inputName;

        [SerializeField]
        private Dialog dialog;


        public void SaveUserName() {

            if (String.IsNullOrEmpty(this.inputName.text)) {
                return;
            }

            AudioManager.Instance.PlaySound("se_ui_button_def_01");

            StartCoroutine(this.SaveSequense());
        }

        
        private IEnumerator SaveSequense() {

            bool isError = false;


            // Hiragana only, at most eight characters. A rejected name is cleared from the field
            // before the dialog shows.
            if (!Regex.IsMatch(this.inputName.text, @"^\p{IsHiragana}+$") || this.inputName.text.Length > 8) {
                this.inputName.text = String.Empty;
                yield return this.saveName.WaitDialogEnter(this.dialog, String.Empty, "王様\n「すまんが\n\u3000ひらがな\u30008もじ\u3000いないで\n\u3000なまえを\u3000つけるのじゃ!");
                yield break;
            }


            yield return this.saveName.Post(this.inputName.text, 5f);


            if (this.saveName.HasErrorCode) {

                // Rejected words clear the field too. Other server errors, timeouts and bad
                // responses leave it as it is, so the same name can be sent again.
                if (this.saveName.HasNgWord) {
                    this.inputName.text = String.Empty;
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


            // The name is stored before the rank request, so it stays saved even if the ranking
            // then fails and the panel stays open.
            this.saveName.UserName = this.inputName.text;
            ranking.ShowMyRank();

            if (this.ranking.IsError) {
                yield break;
            }

            this.gameObject.SetActive(false);
            yield return null;
        }
    }
}
