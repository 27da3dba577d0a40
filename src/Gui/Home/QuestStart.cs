/*
 * Starts a quest from the home screen. It stops the home audio and the lower ad, then fades to the
 * Ending scene while an ending quest runs, and otherwise to Master.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Ad;
using Metal.Audio;
using Metal.Quest;
using Metal.Scene;

namespace Metal.Gui.Home {

    public class QuestStart : MonoBehaviour {

        [SerializeField]
		private Button questButton;


        public void TransitionQuestScene() {

            // Disabled first so repeated taps cannot start a second fade.
            this.questButton.interactable = false;

            AudioManager.Instance.PlaySound("se_ui_button_quest_start_01");
            AudioManager.Instance.StopMusic(30);

            Advertiser.Hide(Advertiser.HOME_LOWER_BIG);
            
            if (EndingQuestManager.Running) {
                TransitionManager.Instance.Fade("Ending", 1f);
                return;
            }

            TransitionManager.Instance.Fade("Master", 1f);
        }
    }
}
