/*
 * Shows the player's gold and the gold picked up in a quest, and moves the picked-up amount into
 * the player's gold with a counting animation. Update waits for the scene fade to end, then starts
 * HomeUpgrade whenever onceCalled is false. HomeUpgrade sets that flag at once, and AddMoneyDelay
 * clears it again after loading a reward, so each reward is transferred one time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Metal.Animation;
using Metal.Player;
using Metal.Scene;

namespace Metal.Gui.Home {

    public class HomeMoneyViewer : MonoBehaviour {

        [SerializeField]
        private Text playerMoneyText;

        [SerializeField]
        private Text pickUpMoneyText;

        [SerializeField]
        private Text shopMoneyText;

        private int pickUpMoney = 0;
        private int money = 0;
        private bool onceCalled = false;


        private void Start() {

            onceCalled = false;
            this.pickUpMoneyText.text = Metal.Player.Player.Instance.PickUpMoney.ToString();
            this.playerMoneyText.text = Metal.Player.Player.Instance.Money.ToString();
        }


        private void Update() {

            if (TransitionManager.Instance.IsFade) {
                return;
            }

            if (!onceCalled) {
                StartCoroutine(HomeUpgrade());
            }

            // The coroutine resumes after Update each frame, so while it runs, its counting values
            // are the ones left on screen.
            this.pickUpMoneyText.text = Metal.Player.Player.Instance.PickUpMoney.ToString();
            shopMoneyText.text = Metal.Player.Player.Instance.Money.ToString();
            this.playerMoneyText.text = Metal.Player.Player.Instance.Money.ToString();
        }


        private IEnumerator  HomeUpgrade() {

            pickUpMoney = Metal.Player.Player.Instance.PickUpMoney;
            money = Metal.Player.Player.Instance.Money;
            onceCalled = true;
            int tempPlayerMoney = Metal.Player.Player.Instance.Money;
            int tempPickUpMoney = Metal.Player.Player.Instance.PickUpMoney;
            // Moves about a thirtieth per frame, and at least 1. With 100 picked up the step is 3,
            // so 33 frames show counting before the pick-up count drops below zero and the loop
            // ends.
            int step = Mathf.Max(1, pickUpMoney / 30);

            while (true) {
                tempPickUpMoney -= step;
                tempPlayerMoney += step;
                // Stops the animation early once the displayed total reaches the cap.
                if (tempPlayerMoney >= Const.PLAYER_MONEY_MAX) {
                    tempPickUpMoney = 0;
                    break;
                }

                if (tempPickUpMoney <= 0) {
                    tempPlayerMoney = money + pickUpMoney;
                    tempPickUpMoney = 0;
                    break;
                }

                pickUpMoneyText.text = tempPickUpMoney.ToString();
                this.playerMoneyText.text = tempPlayerMoney.ToString();
                yield return null;
            }
            // However the loop ended, the stored totals become the sums captured at the start.
            Metal.Player.Player.Instance.PickUpMoney = 0;


            Metal.Player.Player.Instance.Money = money + pickUpMoney;


            pickUpMoneyText.text = Metal.Player.Player.Instance.PickUpMoney.ToString();

            playerMoneyText.text = Metal.Player.Player.Instance.Money.ToString();
        }


        public void AddMoney(int reward) {
            StartCoroutine(GraphicEmphasis.Play(pickUpMoneyText, 1f, 2f, 0.5f, 0.8f, 1f, 0f));

            StartCoroutine(AddMoneyDelay(reward));
        }


        private IEnumerator AddMoneyDelay(int reward) {
            // Replaces the pick-up amount rather than adding to it. Clearing onceCalled after the
            // two waits lets Update run the transfer again.
            Metal.Player.Player.Instance.PickUpMoney = reward;

            yield return new WaitForSeconds(0.8f);

            pickUpMoneyText.text = Metal.Player.Player.Instance.PickUpMoney.ToString();

            yield return new WaitForSeconds(1f);

            onceCalled = false;
        }
    }
}
