/*
 * Sells followers one at a time, either for gold through Upgrade or as a paid purchase through
 * ItemCharging, and keeps the count in SecurePrefs. Each frame CanBuy rebuilds the labels from the
 * count and enables the gold button only when it is affordable and below the maximum. SetEnable
 * turns on one follower image per follower owned. At the maximum the texts switch to a completed
 * message, and when the scene next starts both buttons are destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Metal.Audio;
using Metal.Data;
using Metal.Player;
using Metal.Security;

namespace Metal.Gui.Home.Shop.Items {
    public class OptionFollow : Employee {

        [SerializeField]
        private Button optionFollow;

        [SerializeField]
        private Button payFollowItem;

        [SerializeField]
        private Text payText;

        [SerializeField]
        private Image[] options;

        [SerializeField]
        private GameObject fullInformation;

        [SerializeField]
        private Text optionFollowText;

        [SerializeField]
        private Text costText;

        [SerializeField]
        private RectTransform followRectTransform;

        private Text chargedOptionFollowText;

        public Color payNormalColor;
        public Color payDisableColor;


        public static readonly string KEY_OPTION_FOLLOW = "optionFollow";

        /// <summary>
        /// Number of followers owned, stored under KEY_OPTION_FOLLOW. It selects the price tier,
        /// the label color and how many images are shown.
        /// </summary>
        public int FollowNumber {

            get {
                return SecurePrefs.GetInt(KEY_OPTION_FOLLOW, 0);
            }

            set {
                SecurePrefs.SetInt(KEY_OPTION_FOLLOW, value);
            }
        }

        private int Cost {
            get {

                // Each follower costs more than the last. From the fifth follower on, the last
                // tier is used.
                if (FollowNumber == 0) {
                    return 1050;
                }
                else if (FollowNumber == 1) {
                    return 15000;
                }
                else if (FollowNumber == 2) {
                    return 1050000;
                }
                else if (FollowNumber == 3) {
                    return 10500000;
                }
                else {
                    return 50100000;
                }
            }
        }

        private string[] colorType = { "cyan", "yellow", "red", "lime", "magenta" };


        private void Awake() {
            this.chargedOptionFollowText = this.payFollowItem.GetComponentInChildren<Text>();
        }


        private void Start() {

            // Both buttons are destroyed once the count is full, so this check stops Start and
            // Update when the scene begins with them gone.
            if (this.optionFollow == null && this.payFollowItem == null) {
                return;
            }

            if (IsFull()) {
                Destroy(this.optionFollow.gameObject);
                Destroy(this.payFollowItem.gameObject);
                this.fullInformation.SetActive(true);
            }

            this.SetEnable();
        }


        protected override void Update() {

            if (this.optionFollow == null && this.payFollowItem == null) {
                return;
            }

            base.Update();


            this.SetEnable();


            if (IsFull()) {

                this.optionFollowText.text = "全てのようせいを仲間にした";
                this.costText.text = String.Empty;

                this.followRectTransform.sizeDelta = new Vector2(411f, 110f);

                this.chargedOptionFollowText.text = "全てのようせいを仲間にした";
            }
        }


        public override void Upgrade() {

            // Refuses when the price would take gold below zero. An exact match is allowed.
            if (Metal.Player.Player.Instance.Money - this.Cost < 0) {
                return;
            }

            Metal.Player.Player.Instance.Money -= this.Cost;
            this.FollowNumber++;

            AudioManager.Instance.PlaySound("se_ui_button_wpn_lv_up_01");
        }


        /// <summary>
        /// No gold is taken here. 240 is added to the month's payment total instead.
        /// </summary>
        public override void ItemCharging() {
            this.FollowNumber++;

            PurchaseLimiter.TotalPaymentOfMonth += 240;
            AudioManager.Instance.PlaySound("se_ui_button_wpn_lv_up_01");
        }


        protected override void CanBuy() {

            this.ResetParameter();


            if (Metal.Player.Player.Instance.Money - this.Cost >= 0 && !this.IsFull()) {

                // interactable is changed only while the current event system is enabled.
                // Otherwise the button keeps its last state.
                if (SingletonBehaviour<EventSystemManager>.Instance.current.enabled) {
                    this.optionFollow.interactable = true;
                }

                this.optionFollowText.color = this.optionFollow.colors.normalColor;
                this.costText.color = this.optionFollow.colors.normalColor;

                return;
            }


            if (SingletonBehaviour<EventSystemManager>.Instance.current.enabled) {
                this.optionFollow.interactable = false;
            }

            this.optionFollowText.color = this.optionFollow.colors.disabledColor;
            this.costText.color = this.optionFollow.colors.disabledColor;

            // Reaching the maximum also disables the paid button and greys its price text.
            if (IsFull()) {

                if (SingletonBehaviour<EventSystemManager>.Instance.current.enabled) {
                    this.payFollowItem.interactable = false;
                }

                this.payText.color = this.payDisableColor;
            }
        }


        protected override void ResetParameter() {

            // colorType is indexed only while the count is below the maximum. The label numbers
            // followers from 1, so with 2 owned it uses the third color and says follower 3.
            if (this.IsFull()) {
                return;
            }

            string name = String.Format("<color={0}>ようせい{1}</color>を仲間にします", this.colorType[this.FollowNumber], this.FollowNumber + 1);

            this.SetText(name);
        }


        /// <summary>
        /// Has a side effect: on every call that finds the count full, it also disables the paid
        /// button.
        /// </summary>
        protected override bool IsFull() {
            if (this.FollowNumber >= Const.OPTION_FOLLOW_NUMBER_MAX) {

                this.payFollowItem.interactable = false;

                return true;
            }

            return false;
        }


        protected override bool IsCharged() {
            return this.IsFull();
        }


        private void SetText(string text) {
            this.optionFollowText.text = text;
            this.costText.text = this.Cost + "G";
            // The paid button shows the same name plus a fixed price line.
            this.chargedOptionFollowText.text = " " + text + "\n"
                + "             240円";
        }


        private void SetEnable() {
            // Enables images 0 through FollowNumber-1. With 2 owned, images 0 and 1 turn on and
            // the loop returns at index 2. Images are never switched off here.
            for (int i = 0; i < this.options.Length; i++) {

                if (this.FollowNumber - 1 < i) {
                    return;
                }

                this.options[i].enabled = true;
            }
        }


        public override int GetCost() {
            return this.Cost;
        }
    }
}
