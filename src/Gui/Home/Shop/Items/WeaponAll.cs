/*
 * Offers a bundled paid purchase that raises the power, size and rapid levels at once. It writes
 * straight to the SecurePrefs keys owned by Power, Size and Rapid, so those shop items see the new
 * levels. There is no money path: Upgrade does nothing, GetCost returns 0 and IsFull is always
 * false. The button therefore depends only on IsCharged, and CanBuy enables it and colours its
 * text and icon while size and rapid both have room for a charge.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Security;

namespace Metal.Gui.Home.Shop.Items
{
    public class WeaponAll : Employee
    {
        [SerializeField]
        private Button fullsetButton;
        [SerializeField]
        private Text text;
        [SerializeField]
        private Image fullsetIcon;
        public Color payNormalColor;
        public Color payDisableColor;

        /// <summary>
        /// Each of these properties reads and writes another item's stored level, so the bundle
        /// keeps no state of its own.
        /// </summary>
        private int PowerLevel
        {
            get { return SecurePrefs.GetInt(Power.KEY_POWER_LEVEL, 1); }
            set { SecurePrefs.SetInt(Power.KEY_POWER_LEVEL, value); }
        }

        private int SizeLevel
        {
            get { return SecurePrefs.GetInt(Size.KEY_SIZE_LEVEL, 1); }
            set { SecurePrefs.SetInt(Size.KEY_SIZE_LEVEL, value); }
        }

        private int RapidLevel
        {
            get { return SecurePrefs.GetInt(Rapid.KEY_RAPID_LEVEL, 1); }
            set { SecurePrefs.SetInt(Rapid.KEY_RAPID_LEVEL, value); }
        }

        /// <summary>
        /// Raises power and size by their charge steps and rapid by one, then adds 240 to the
        /// monthly payment total.
        /// </summary>
        public override void ItemCharging()
        {
            PowerLevel += Const.CHARGE_POWER_LEVEL_UP;
            SizeLevel += Const.CHARGE_SIZE_LEVEL_UP;
            RapidLevel++;
            PurchaseLimiter.TotalPaymentOfMonth += 240;
        }
        public override void Upgrade()
        {

        }

        protected override void CanBuy()
        {
            if (IsCharged())
            {
                if (EventSystemManager.Instance.current.enabled)
                    fullsetButton.interactable = true;
                text.color = payNormalColor;
                fullsetIcon.color = fullsetButton.colors.normalColor;
            }
            else
            {
                if (EventSystemManager.Instance.current.enabled)
                    fullsetButton.interactable = false;

                text.color = payDisableColor;
                // When disabled, the icon is set to mid grey rather than taken from the button's
                // colours.
                fullsetIcon.color = new Color(0.5f, 0.5f, 0.5f, 1);
            }
        }

        protected override void ResetParameter() { }

        protected override bool IsFull()
        {
            return false;
        }

        protected override bool IsCharged()
        {

            // Power is not part of the check; size and rapid must each leave room for their charge
            // step below their max.
            return RapidLevel + 1 <= Const.WEAPON_RAPID_LEVEL_MAX - Const.CHARGE_RAPID_LEVEL_UP && SizeLevel + 1 <= Const.WEAPON_SIZE_LEVEL_MAX - Const.CHARGE_SIZE_LEVEL_UP;
        }

        public override int GetCost()
        {
            return 0;
        }
    }
}
