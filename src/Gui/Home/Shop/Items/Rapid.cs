/*
 * Sells the rapid-fire upgrade in the home shop, either for in-game money or as a paid charge, and
 * keeps its level in SecurePrefs under "rapidLevel". Level is the shared state: Cost, the labels
 * and both purchase checks read it afresh each time. Any change made by Upgrade, ItemCharging or
 * another class using the same key therefore shows on the next CanBuy. CanBuy first rewrites the
 * labels through ResetParameter. It then sets the pay button from IsCharged, and the money button
 * from IsFull and the player's money.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Security;

namespace Metal.Gui.Home.Shop.Items
{
    public class Rapid : Employee
    {
        [SerializeField]
        private Button rapidItem;
        [SerializeField]
        private Button payRapidItem;
        [SerializeField]
        private Text payText;
        [SerializeField]
        private Text levelText;
        [SerializeField]
        private Text costText;
        [SerializeField]
        private RectTransform levelRectTransform;
        public Color payNormalColor;
        public Color payDisableColor;

        /// <summary>
        /// Public so that other classes, such as WeaponAll, can read and raise the same stored
        /// level.
        /// </summary>
        public static readonly string KEY_RAPID_LEVEL = "rapidLevel";
        /// <summary>
        /// The stored level starts at 0 and is shown to the player as Level + 1.
        /// </summary>
        public int Level
        {
            get { return SecurePrefs.GetInt(KEY_RAPID_LEVEL, 0); }
            set { SecurePrefs.SetInt(KEY_RAPID_LEVEL, value); }
        }

        /// <summary>
        /// Priced from the current stored level, so the price changes after each Level++.
        /// </summary>
        private int Cost { get { return LoadCost((int)CostType.Rapid, Level); } }

        /// <summary>
        /// Returns without effect when the price exceeds the player's money. Otherwise it deducts
        /// the price, raises the level by one and plays the level-up sound.
        /// </summary>
        public override void Upgrade()
        {
            // Both reads of Cost see the same Level, so the amount checked and the amount deducted
            // match.
            if (Player.Player.Instance.Money - Cost < 0)
                return;
            Player.Player.Instance.Money -= Cost;
            Level++;
            Metal.Audio.AudioManager.Instance.PlaySound("se_ui_button_wpn_lv_up_01");
        }

        /// <summary>
        /// Paid path: raises the level by one and adds 120 to PurchaseLimiter's monthly payment
        /// total.
        /// </summary>
        public override void ItemCharging()
        {
            Level++;
            PurchaseLimiter.TotalPaymentOfMonth += 120;
        }

        protected override void CanBuy()
        {
            ResetParameter();

            // Button interactability is only changed while the current EventSystem is enabled, but
            // the text colours are always updated.
            if (!IsCharged())
            {
                if (EventSystemManager.Instance.current.enabled)
                    payRapidItem.interactable = false;

                payText.color = payDisableColor;
            }
            else
            {
                if (EventSystemManager.Instance.current.enabled)
                    payRapidItem.interactable = true;

                payText.color = payNormalColor;
            }

            // The money upgrade is open only below the max level and when the player can pay the
            // full price; having exactly enough money counts as affordable.
            if (!IsFull() && Player.Player.Instance.Money - Cost >= 0)
            {
                if (EventSystemManager.Instance.current.enabled)
                    rapidItem.interactable = true;

                levelText.color = rapidItem.colors.normalColor;
                costText.color = rapidItem.colors.normalColor;
            }
            else
            {
                if (EventSystemManager.Instance.current.enabled)
                    rapidItem.interactable = false;

                levelText.color = rapidItem.colors.disabledColor;
                costText.color = rapidItem.colors.disabledColor;
            }
        }

        protected override void ResetParameter()
        {
            // Three label cases, chosen by the shown level Level + 1. With a max of 10, Level 9
            // shows MAX with no price and a wider, centred label. Level 8 shows "Lv 9→MAX", and
            // Level 3 shows "Lv 4→5".
            if (Level + 1 == Const.WEAPON_RAPID_LEVEL_MAX)
            {
                levelText.text = string.Format("すばやさ Lv MAX");
                costText.text = string.Format("");

                levelRectTransform.sizeDelta = new Vector2(450, 110);
                levelText.alignment = TextAnchor.MiddleCenter;
            }
            else if (Level + 2 >= Const.WEAPON_RAPID_LEVEL_MAX)
            {
                levelText.text = string.Format("すばやさ Lv {0}→MAX", Level + 1);
                costText.text = string.Format("{0}G", Cost);
            }
            else
            {
                levelText.text = string.Format("すばやさ Lv {0}→{1}", Level + 1, Level + 2);
                costText.text = string.Format("{0}G", Cost);
            }
        }

        protected override bool IsFull()
        {
            // True once the shown level reaches the max, e.g. Level 9 with a max of 10.
            return Level + 1 >= Const.WEAPON_RAPID_LEVEL_MAX;
        }

        protected override bool IsCharged()
        {
            // The pay button stays open only while the shown level leaves room for the charge step
            // below the max; with a max of 10 and a step of 3, that is up to Level 6.
            return Level + 1 <= Const.WEAPON_RAPID_LEVEL_MAX - Const.CHARGE_RAPID_LEVEL_UP;
        }

        public override int GetCost()
        {
            return Cost;
        }
    }
}
