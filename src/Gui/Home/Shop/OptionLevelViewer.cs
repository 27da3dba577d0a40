/*
 * Reveals one unlock image per follow option the player owns, redrawing whenever the stored follow
 * count changes between frames.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Security;

namespace Metal.Gui.Home.Shop
{
    public class OptionLevelViewer : MonoBehaviour
    {
        [SerializeField]
        private Image[] unlockOption;
        /// <summary>
        /// Starts at -1 so that the first Update redraws even after Start has already drawn.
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
            UnlockViewer();
        }

        void Update()
        {
            if (FollowNumber != oldFollowNumber)
            {
                UnlockViewer();
                oldFollowNumber = FollowNumber;
            }
        }

        /// <summary>
        /// Enables the first FollowNumber images, e.g. a count of 3 enables indices 0 to 2; it
        /// never disables any.
        /// </summary>
        private void UnlockViewer()
        {
            for (int i = 0; i < FollowNumber; i++)
                unlockOption[i].enabled = true;
        }
    }
}
