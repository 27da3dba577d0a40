/*
 * Sells follower levels, for gold through Upgrade or in packages through ItemCharging, and keeps
 * the level in SecurePrefs. Each frame CanBuy writes the next-level label and price, and enables
 * the button only while the gold covers that price.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Audio;
using Metal.Data;
using Metal.Player;
using Metal.Security;

namespace Metal.Gui.Home.Shop.Items {
    public class OptionLevel : Employee {

        [SerializeField]
        private Button optionLevel;

        [SerializeField]
        private Text levelText;

        [SerializeField]
        private Text costText;


        public static readonly string KEY_OPTION_LEVEL = "optionLevel";

        /// <summary>
        /// Stored zero-based, so the labels show Level+1 as the current level.
        /// </summary>
        public int Level {

            get {
                return SecurePrefs.GetInt(KEY_OPTION_LEVEL, 0);
            }

            set {
                SecurePrefs.SetInt(KEY_OPTION_LEVEL, value);
            }
        }

        private int Cost {
            get {

                // Past the maximum the table is not read per level. The price is the cell at level
                // 199 plus OPTION_LEVEL_COST for each level above 199, so level 201 adds that cost
                // twice.
                if (this.Level + 1 > Const.OPTION_LEVEL_MAX) {
                    return LoadCost((int)CostType.Power, 199)  + Const.OPTION_LEVEL_COST * (Level - 199);
                }

                // An empty cell gives int.MaxValue, so Money - Cost is negative and the button
                // stays disabled.
                return LoadCost((int)CostType.Power, this.Level);
            }
        }


        public override void Upgrade() {

            if (Metal.Player.Player.Instance.Money - this.Cost < 0) {
                return;
            }

            Metal.Player.Player.Instance.Money -= this.Cost;
            this.Level++;

            AudioManager.Instance.PlaySound("se_ui_button_wpn_lv_up_01");
        }


        public override void ItemCharging() {
            // Adds CHARGE_OPTION_LEVEL_UP levels at once, takes no gold, and adds 240 to the
            // monthly payment total.
            this.Level += Const.CHARGE_OPTION_LEVEL_UP;
            PurchaseLimiter.TotalPaymentOfMonth += 240;
        }


        protected override void CanBuy() {

            this.ResetParameter();


            if (Metal.Player.Player.Instance.Money - this.Cost >= 0) {

                if (SingletonBehaviour<EventSystemManager>.Instance.current.enabled) {
                    this.optionLevel.interactable = true;
                }

                this.levelText.color = this.optionLevel.colors.normalColor;
                this.costText.color = this.optionLevel.colors.normalColor;
            }
            else {

                if (SingletonBehaviour<EventSystemManager>.Instance.current.enabled) {
                    this.optionLevel.interactable = false;
                }

                this.levelText.color = this.optionLevel.colors.disabledColor;
                this.costText.color = this.optionLevel.colors.disabledColor;
            }
        }


        protected override void ResetParameter() {
            this.levelText.text = string.Format ("ようせい Lv {0}→{1}", this.Level + 1, this.Level + 2);
            this.costText.text = string.Format("{0}G", this.Cost);
        }


        protected override bool IsFull() {
            return this.Level >= Const.OPTION_LEVEL_MAX;
        }


        protected override bool IsCharged() {
            // True while one more package still fits, meaning the level after charging would not
            // go past the maximum.
            return this.Level <= Const.OPTION_LEVEL_MAX - Const.CHARGE_OPTION_LEVEL_UP;
        }


        public override int GetCost() {
            return this.Cost;
        }
    }
}
