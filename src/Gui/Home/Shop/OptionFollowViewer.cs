/*
 * Shows marker images for follow options and redraws them whenever the stored follow count, under
 * OptionFollow's key, changes. Update polls SecurePrefs every frame and compares the count with
 * the last value drawn.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Security;

namespace Metal.Gui.Home.Shop
{
    public class OptionFollowViewer : MonoBehaviour
    {
        [SerializeField]
        private Image[] nextOption;
        /// <summary>
        /// -1 never matches a stored count, so the first Update redraws again after Start.
        /// </summary>
        private int oldFollowNumber = -1;

        private int FollowNumber
        {
            get { return SecurePrefs.GetInt(Items.OptionFollow.KEY_OPTION_FOLLOW, 0); }
            set { SecurePrefs.SetInt(Items.OptionFollow.KEY_OPTION_FOLLOW, value); }
        }

        void Start()
        {
            oldFollowNumber = -1;
            UpgradeText();
        }

        void Update()
        {
            if (FollowNumber != oldFollowNumber)
            {
                UpgradeText();
                oldFollowNumber = FollowNumber;
            }
        }

        /// <summary>
        /// Below the max, enables images 0 through FollowNumber; a count of 2 enables three images,
        /// so nextOption needs FollowNumber + 1 entries. At or above the max, it disables images 0
        /// through FollowNumber - 1.
        /// </summary>
        private void UpgradeText()
        {
            if (FollowNumber >= Const.OPTION_FOLLOW_NUMBER_MAX)
            {
                for (int i = 0; i <= FollowNumber - 1; i++)
                    nextOption[i].enabled = false;
            }
            else
            {
                for (int i = 0; i <= FollowNumber; i++)
                    nextOption[i].enabled = true;
            }
        }
    }
}
