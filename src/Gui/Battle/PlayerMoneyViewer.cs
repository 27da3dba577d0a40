/*
 * Shows the player's picked-up money. Start writes it once, and Update rewrites it each frame
 * while a transition manager exists. Without a player, the object destroys itself.
 */
namespace Metal.Gui.Battle
{
    using UnityEngine;
    using UnityEngine.UI;
    using Metal.Scene;

    public class PlayerMoneyViewer : MonoBehaviour
    {
        [SerializeField]
        private Text playerMoneyText;

        void Start()
        {
            if (SingletonBehaviour<Player.Player>.Instance == null)
            {
                Destroy(gameObject);
                return;
            }

            playerMoneyText.text = Player.Player.Instance.PickUpMoney.ToString();
        }

        void Update()
        {
            // With no transition manager, the text keeps whatever value was last written.
            if (TransitionManager.Instance == null)
            {
                return;
            }

            playerMoneyText.text = Player.Player.Instance.PickUpMoney.ToString();
        }
    }
}
