/*
 * Sells the size upgrade in the home shop, either for in-game money or as a paid charge, and keeps
 * its level in SecurePrefs under "wideLevel". Level is the shared state: Cost, the labels and both
 * purchase checks read it afresh each time. Changes made here or by WeaponAll through the same key
 * therefore show on the next CanBuy. CanBuy first rewrites the labels through ResetParameter. It
 * then sets the pay button from IsCharged, and the money button from IsFull and the player's
 * money.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Security;

namespace Metal.Gui.Home.Shop.Items
{
    public class Size : Employee
    {
        [SerializeField]
        private Button sizeItem;
        [SerializeField]
        private Button paySizeItem;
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
        /// Public so that other classes, such as WeaponAll, can raise the same stored level.
        /// </summary>
        public static readonly string KEY_SIZE_LEVEL = "wideLevel";

        /// <summary>
        /// The stored level starts at 0 and is shown to the player as Level + 1.
        /// </summary>
        public int Level
        {
            get { return SecurePrefs.GetInt(KEY_SIZE_LEVEL, 0); }
            set { SecurePrefs.SetInt(KEY_SIZE_LEVEL, value); }
        }
        /// <summary>
        /// Priced by the Wide cost type from the current stored level, so each level-up changes the
        /// price.
        /// </summary>
        private int Cost { get { return LoadCost((int)CostType.Wide, Level); } }

        /// <summary>
        /// Returns without effect when the price exceeds the player's money. Otherwise it deducts
        /// the price, raises the level by one and plays the level-up sound.
        /// </summary>
        public override void Upgrade()
        {
            if (Player.Player.Instance.Money - Cost < 0)
                return;
            Player.Player.Instance.Money -= Cost;
            Level++;
            Metal.Audio.AudioManager.Instance.PlaySound("se_ui_button_wpn_lv_up_01");
        }
        /// <summary>
        /// Paid path: raises the level by the whole size charge step and adds 120 to the monthly
        /// payment total.
        /// </summary>
        public override void ItemCharging()
        {
            Level += Const.CHARGE_SIZE_LEVEL_UP;
            PurchaseLimiter.TotalPaymentOfMonth += 120;
        }

        protected override void CanBuy()
        {
            ResetParameter();

            // Button interactability is only changed while the current EventSystem is enabled;
            // text colours are always updated.
            if (!IsCharged())
            {
                if (EventSystemManager.Instance.current.enabled)
                    paySizeItem.interactable = false;

                payText.color = payDisableColor;
            }
            else
            {
                if (EventSystemManager.Instance.current.enabled)
                    paySizeItem.interactable = true;

                payText.color = payNormalColor;
            }

            // Open only below the max and when the player can pay the full price; exactly enough
            // money counts as affordable.
            if (!IsFull() && Player.Player.Instance.Money - Cost >= 0)
            {
                if (EventSystemManager.Instance.current.enabled)
                    sizeItem.interactable = true;

                levelText.color = sizeItem.colors.normalColor;
                costText.color = sizeItem.colors.normalColor;
            }
            else
            {
                if (EventSystemManager.Instance.current.enabled)
                    sizeItem.interactable = false;

                levelText.color = sizeItem.colors.disabledColor;
                costText.color = sizeItem.colors.disabledColor;
            }
        }

        protected override void ResetParameter()
        {
            // Three label cases by shown level Level + 1. With a max of 10, Level 9 shows MAX with
            // no price and a wider, centred label. Level 8 shows "Lv 9→MAX", and Level 3 shows "Lv
            // 4→5".
            if (Level + 1 == Const.WEAPON_SIZE_LEVEL_MAX)
            {
                levelText.text = string.Format("おおきさ Lv MAX");
                costText.text = string.Format("");

                levelRectTransform.sizeDelta = new Vector2(450, 110);
                levelText.alignment = TextAnchor.MiddleCenter;
            }
            else if (Level + 2 >= Const.WEAPON_SIZE_LEVEL_MAX)
            {
                levelText.text = string.Format("おおきさ Lv {0}→MAX", Level + 1);
                costText.text = string.Format("{0}G", Cost);
            }
            else
            {
                levelText.text = string.Format("おおきさ Lv {0}→{1}", Level + 1, Level + 2);
                costText.text = string.Format("{0}G", Cost);
            }
        }

        protected override bool IsFull()
        {
            // True once the shown level reaches the max.
            return Level + 1 >= Const.WEAPON_SIZE_LEVEL_MAX;
        }

        protected override bool IsCharged()
        {
            // Keeps a charge from going past the max: with a max of 10 and a step of 3, Level 6
            // (shown 7) still qualifies, and charging it lands on Level 9, shown as 10.
            return Level + 1 <= Const.WEAPON_SIZE_LEVEL_MAX - Const.CHARGE_SIZE_LEVEL_UP;
        }

        public override int GetCost()
        {
            return Cost;
        }
    }
}
