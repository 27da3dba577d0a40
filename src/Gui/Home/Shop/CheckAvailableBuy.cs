/*
 * Tells the shop whether anything can be bought. It compares the player's gold with the cheapest
 * item cost, or counts the interactable buttons in the weapon or option group.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Security;
using Metal.Player;
using Metal.Gui.Home;
using Metal.Gui.Home.Shop.Items;
using Metal.Ad;

namespace Metal.Gui.Home.Shop {
    public class CheckAvailableBuy : MonoBehaviour {

        [SerializeField]
        private Button[] weaponItem;

        [SerializeField]
        private Button[] optionItem;

        [SerializeField]
        private Employee[] employee;


        private int PlayerMoney {
            get {
                // Adds the picked-up gold that has not yet moved into the stored total, so it
                // already counts for buying.
                return SecurePrefs.GetInt(Const.KEY_PLAYER_MONEY, 0) + Metal.Player.Player.Instance.PickUpMoney;
            }
        }


        private int MinimumCost() {

            if (Employee.Data == null) {
                Employee.LoadCsv();
            }

            int length = 0;

            // Unless ContactLevel is 9 or more or a follower has been bought, the last two
            // employees are left out. The inspector order of the array therefore matters.
            if (SecurePrefs.GetInt("ContactLevel", -1) < 9 && SecurePrefs.GetInt(OptionFollow.KEY_OPTION_FOLLOW, 0) == 0) {
                length = this.employee.Length - 2;
            }
            else {
                length = this.employee.Length;
            }

            int[] costs = new int[length];

            for (int i = 0; i < costs.Length; i++) {
                costs[i] = this.employee[i].GetCost();
            }

            // The minimum is also written to Advertiser.MinimumCost as a side effect.
            return Advertiser.MinimumCost = Mathf.Min(costs);
        }


        public int PurchaceItem(Button[] item) {

            int otherCount = 0;

            // Counts the buttons whose interactable flag the items' CanBuy has set. The weapon and
            // option checks return true for any count above zero.
            for (int i = 0; i < item.Length; i++) {
                if (item[i].interactable) {
                    otherCount++;
                }
                else {
                    continue;
                }
            }

            return otherCount;
        }


        public bool CanBuyItems() {

            // Gold equal to the cheapest cost is enough, as the items' Upgrade allows.
            if (this.PlayerMoney >= MinimumCost()) {
                return true;
            }

            return false;
        }


        public bool CanBuyWeaponItems() {
            if (PurchaceItem(this.weaponItem) > 0) {
                return true;
            }

            return false;
        }


        public bool CanBuyOptionItems() {
            if (PurchaceItem(this.optionItem) > 0) {
                return true;
            }

            return false;
        }
    }
}
