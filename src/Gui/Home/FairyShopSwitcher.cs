/*
 * Moves a home-screen shop strip between a weapon side and a fairy side. A target position is set,
 * and Update lerps the transform toward it each frame. OnEnable locks the switch below contact
 * level 9. Otherwise it picks the starting side: the weapon side when the follow option value is
 * 0, and the fairy side only when option items are buyable but weapon items are not. SwitchShop
 * flips the side. Update keeps the switch frame animating while the side not currently shown has
 * something buyable.
 */
namespace Metal.Gui.Home
{
    using UnityEngine;
    using UnityEngine.UI;
    using Metal.Gui.Home.Shop;
    using Metal.Gui.Home.Shop.Items;
    using Metal.Security;

    public class FairyShopSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Supplies the two buyability checks that drive both the starting side and the frame
        /// animation.
        /// </summary>
        [SerializeField]
        private CheckAvailableBuy checkBuy;
        [SerializeField]
        private Animator animator;
        /// <summary>
        /// True when the fairy side is shown. Update reads it every frame to decide which
        /// buyability check drives the frame.
        /// </summary>
        public bool showFairyShop = false;
        [SerializeField]
        private GameObject fairyShop;
        [SerializeField]
        private GameObject fairyShopBackPanel;
        [SerializeField]
        private Text switchButtonText;
        [SerializeField]
        private Button switchButton;
        [SerializeField]
        private Image switchButtonFrame;
        [SerializeField]
        private Image frame;
        /// <summary>
        /// Local x position of the strip for each side. The y and z coordinates are always kept
        /// from the current position.
        /// </summary>
        private readonly float FAIRY_SIDE_POSITION = 0f;
        private readonly float WEAPON_SIDE_POSITION = -187f;
        private Transform _transform = null;
        private Vector3 destination = Vector3.zero;

        private Transform Transform
        {
            get
            {
                if (_transform == null)
                {
                    _transform = transform;
                }

                return _transform;
            }
        }

        void OnEnable()
        {
            // The target is set to the weapon side before the lock check, so a locked shop also
            // slides there. On that path showFairyShop keeps its previous value.
            this.destination = new Vector3(WEAPON_SIDE_POSITION, Transform.localPosition.y, Transform.localPosition.z);

            // A missing ContactLevel reads as -1, so the switch stays disabled and its frame
            // hidden until the level is at least 9.
            if (SecurePrefs.GetInt("ContactLevel", -1) < 9)
            {
                switchButton.interactable = false;
                switchButtonFrame.gameObject.SetActive(false);
                return;
            }

            switchButton.interactable = true;
            switchButtonFrame.gameObject.SetActive(true);

            // When the follow option value is 0 or absent, the shop goes straight to the weapon
            // side through InitShop without checking what is buyable.
            if (SecurePrefs.GetInt("ContactLevel", -1) >= 9 &&
                SecurePrefs.GetInt(OptionFollow.KEY_OPTION_FOLLOW, 0) == 0)
            {
                InitShop();
                return;
            }

            // 武器オプションが買えない かつ 伝達式オプションが買える場合は
            // 妖精ショップタブを表示する
            if (checkBuy.CanBuyOptionItems() && !checkBuy.CanBuyWeaponItems())
            {
                showFairyShop = true;
                destination = new Vector3(FAIRY_SIDE_POSITION, Transform.localPosition.y, Transform.localPosition.z);
            }
            else
            {
                showFairyShop = false;
                destination = new Vector3(WEAPON_SIDE_POSITION, Transform.localPosition.y, Transform.localPosition.z);
            }

            // Applies the chosen side's button text, target position and panel visibility.
            ViewFairyShop();
        }

        void Update()
        {
            // 武器
            if (showFairyShop)
            {
                // While the fairy side is shown, the frame animates to hint that weapon items can
                // be bought.
                CheckWeaponFrameAnime();
            }
            else
            {
                CheckOptionFrameAnime();
            }

            // Each frame covers 80% of the remaining distance, so the speed depends on frame rate.
            // For example, moving from -187 to 0 reaches -37.4 after one frame and -7.48 after
            // two.
            Transform.localPosition = Vector3.Lerp(Transform.localPosition, destination, 0.8f);
        }


        /// <summary>
        /// Flips the side, plays the button sound, and applies the new side's text, target and
        /// panel visibility.
        /// </summary>
        public void SwitchShop()
        {
            showFairyShop = !showFairyShop;
            Metal.Audio.AudioManager.Instance.PlaySound("se_ui_button_def_01");
            ViewFairyShop();
        }

        /// <summary>
        /// Forces the weapon side without sound. Its effect is the same as ViewFairyShop with
        /// showFairyShop false.
        /// </summary>
        public void InitShop()
        {
            showFairyShop = false;
            switchButtonText.text = "武器";
            destination = new Vector3(WEAPON_SIDE_POSITION, Transform.localPosition.y, Transform.localPosition.z);

            fairyShop.SetActive(false);
            fairyShopBackPanel.SetActive(false);
        }

        private void ViewFairyShop()
        {
            if (showFairyShop)
            {
                switchButtonText.text = "妖精";
                destination = new Vector3(FAIRY_SIDE_POSITION, Transform.localPosition.y, Transform.localPosition.z);
                fairyShop.SetActive(true);
                fairyShopBackPanel.SetActive(true);
            }
            else
            {
                switchButtonText.text = "武器";
                destination = new Vector3(WEAPON_SIDE_POSITION, Transform.localPosition.y, Transform.localPosition.z);
                fairyShop.SetActive(false);
                fairyShopBackPanel.SetActive(false);
            }
        }

        private void CheckWeaponFrameAnime()
        {
            if (checkBuy.CanBuyWeaponItems())
            {
                // Replays the current state on layer 0 every frame, and re-enables the animator if
                // an earlier frame had disabled it.
                animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0);

                if (!animator.enabled)
                {
                    animator.enabled = true;
                }
            }
            else
            {
                // With nothing buyable, the animator is stopped and the frame is set to plain
                // white.
                animator.enabled = false;

                frame.color = Color.white;
            }
        }

        /// <summary>
        /// Same check as the weapon frame, but for option items; it runs while the weapon side is
        /// shown.
        /// </summary>
        private void CheckOptionFrameAnime()
        {
            if (checkBuy.CanBuyOptionItems())
            {
                animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0);

                if (!animator.enabled)
                {
                    animator.enabled = true;
                }
            }
            else
            {
                animator.enabled = false;
                frame.color = Color.white;
            }
        }
    }
}
