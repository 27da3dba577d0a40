/*
 * Button handlers that play the click sound and then hand sharing off to TweetConnector, for
 * Twitter or for Facebook.
 */
using UnityEngine;
using Metal.Ad;
using Metal.Audio;
using Metal.Network.Social;
using Metal.Security;

namespace Metal.Gui.Home
{
    public class SocialNetwork : MonoBehaviour
    {
        public void ConnectionTwitter()
        {
            AudioManager.Instance.PlaySound("se_ui_button_def_01");
            // The message carries the player's arrival floor, TweetConnector's picked-up money and
            // the stored player level, which reads 0 when the key is absent.
            var message = string.Format("勇者は{0}クエストクリアした。拾ったお金{1} 勇者のレベル{2}", Player.Player.Instance.ArrivalFloor, TweetConnector.PickUpMoney, SecurePrefs.GetInt(Const.KEY_PLAYER_LEVEL, 0));
            TweetConnector.TwitterConnection(message);
        }

        public void ConnectionFacebook()
        {
            AudioManager.Instance.PlaySound("se_ui_button_def_01");
            TweetConnector.FacebookConnection();
        }

    }
}
