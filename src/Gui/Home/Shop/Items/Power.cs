/*
 * Sells weapon power levels, for gold through Upgrade or in packages through ItemCharging, with
 * the level kept in SecurePrefs under KEY_POWER_LEVEL. Each frame CanBuy rewrites the level and
 * cost labels. It sets the button and its text colors from whether the gold covers the next price.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Audio;
using Metal.Data;
using Metal.Player;
using Metal.Security;

namespace Metal.Gui.Home.Shop.Items {
	public class Power : Employee {

        [SerializeField]
		private Button powerItem;

        [SerializeField]
        private Text levelText;

        [SerializeField]
        private Text costText;


        public static readonly string KEY_POWER_LEVEL = "powerLevel";

        public int Level {

            get {
                return SecurePrefs.GetInt(KEY_POWER_LEVEL, 0);
            }

            set {
                SecurePrefs.SetInt(KEY_POWER_LEVEL, value);
            }
        }

        private int Cost {
            get {

                // Beyond WEAPON_POWER_LEVEL_MAX the price grows linearly: the table cell at level
                // 199 plus WEAPON_POWER_COST for each level past 199.
                if (this.Level + 1 > Const.WEAPON_POWER_LEVEL_MAX) {
                    return LoadCost((int)CostType.Power, 199) + Const.WEAPON_POWER_COST * (Level - 199);
                }

                // Level reads column Level+1 of the cost row. An empty cell makes the price
                // int.MaxValue, so it is never affordable.
                return LoadCost((int)CostType.Power, Level);
            }
        }


        public override void Upgrade() {

            // Gold exactly equal to the price is enough. The price is read again for the
            // deduction.
            if (Metal.Player.Player.Instance.Money - this.Cost < 0) {
                return;
            }

            Metal.Player.Player.Instance.Money -= this.Cost;
            this.Level++;

            AudioManager.Instance.PlaySound("se_ui_button_wpn_lv_up_01");
        }


        public override void ItemCharging() {
            // Paid path: no gold check and no deduction. It adds CHARGE_POWER_LEVEL_UP levels at
            // once and 120 to the monthly payment total.
            this.Level += Const.CHARGE_POWER_LEVEL_UP;
            PurchaseLimiter.TotalPaymentOfMonth += 120;
        }


        protected override void CanBuy() {

            this.ResetParameter();


            if (Metal.Player.Player.Instance.Money - this.Cost >= 0) {

                if (SingletonBehaviour<EventSystemManager>.Instance.current.enabled) {
                    this.powerItem.interactable = true;
                }

                this.levelText.color = this.powerItem.colors.normalColor;
                this.costText.color = this.powerItem.colors.normalColor;
            }
            else {

                if (SingletonBehaviour<EventSystemManager>.Instance.current.enabled) {
                    this.powerItem.interactable = false;
                }

                this.levelText.color = this.powerItem.colors.disabledColor;
                this.costText.color = this.powerItem.colors.disabledColor;
            }
        }


        protected override void ResetParameter() {
            this.levelText.text = string.Format("ちから Lv {0}→{1}", this.Level + 1, this.Level + 2);
            this.costText.text = string.Format("{0}G", this.Cost);
        }


        protected override bool IsFull() {
            // Same as Level >= WEAPON_POWER_LEVEL_MAX.
            return this.Level + 1 > Const.WEAPON_POWER_LEVEL_MAX;
        }


        protected override bool IsCharged() {
            // True while, after one more package, the next level would still be within the
            // maximum.
            return this.Level + 1 <= Const.WEAPON_POWER_LEVEL_MAX - Const.CHARGE_POWER_LEVEL_UP;
        }


        public override int GetCost() {
            return this.Cost;
        }
	}
}
