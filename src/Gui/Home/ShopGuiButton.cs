/*
 * Opens and closes the shop canvas from the home screen and swaps between the two home ads. The
 * shop button's attention animation runs only while CheckAvailableBuy reports that something can
 * be bought. The Escape key also closes the shop, and closing resets the fairy shop through
 * InitShop.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Gui.Home.Shop;
using Metal.Ad;
using Metal.Audio;

namespace Metal.Gui.Home
{
    public class ShopGuiButton : MonoBehaviour
    {
        [SerializeField]
        private FairyShopSwitcher fairyShop;
        [SerializeField]
        private CheckAvailableBuy checkBuy;
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private Canvas shopCanvas;
        [SerializeField]
        private Image shopIcon;

        void Start()
        {
            if (checkBuy.CanBuyItems())
            {
                // Restarts the animator's current state on layer 0 from its beginning.
                animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0);
            }
            else
                animator.enabled = false;
        }

        void Update()
        {
            // Fires whether or not the shop is open, and HideShopCanvas runs in full either way.
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                HideShopCanvas();
            }
        }

        public void ShowShopCanvas()
        {
            AudioManager.Instance.PlaySound("se_ui_button_def_01");
            shopCanvas.gameObject.SetActive(true);
            Advertiser.Show(Advertiser.HOME_UPPER_SMALL);
            Advertiser.Hide(Advertiser.HOME_LOWER_BIG);
        }

        public void HideShopCanvas()
        {
            AudioManager.Instance.PlaySound("se_ui_button_def_01");
            shopCanvas.gameObject.SetActive(false);
            fairyShop.InitShop();
            Advertiser.Hide(Advertiser.HOME_UPPER_SMALL);
            Advertiser.Show(Advertiser.HOME_LOWER_BIG);
            // Checked again on close, because money spent in the shop can change whether anything
            // is still affordable.
            if (checkBuy.CanBuyItems())
            {
                animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0);
                if (!animator.enabled)
                    animator.enabled = true;
            }
            else
            {
                animator.enabled = false;
                // With the animator off, the icon's colour is set back to white.
                shopIcon.color = Color.white;
            }
        }
    }
}
