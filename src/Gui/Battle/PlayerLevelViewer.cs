/*
 * Displays the player's level and removes itself when no player exists. It subscribes to the
 * player's level-up event only when a quest manager is also present. Each level-up rewrites the
 * text and plays a flash. OnDestroy unsubscribes so the player no longer calls back into a
 * destroyed viewer.
 */
namespace Metal.Gui.Battle
{
    using UnityEngine;
    using UnityEngine.UI;
    using Metal.Animation;
    using Metal.Quest;

    public class PlayerLevelViewer : MonoBehaviour
    {
        [SerializeField]
        private Text playerLevelText;

        void Start()
        {
            if (SingletonBehaviour<Player.Player>.Instance == null)
            {
                Destroy(gameObject);
                return;
            }

            playerLevelText.text = Player.Player.Instance.Level.ToString();

            // Without a quest manager, the label keeps the level written above and is never
            // refreshed.
            if (QuestManager.Instance == null)
            {
                return;
            }

            Player.Player.Instance.OnLevelUp += StartAnime;
        }

        void OnDestroy()
        {
            if (SingletonBehaviour<Player.Player>.Instance != null)
            {
                Player.Player.Instance.OnLevelUp -= StartAnime;
            }
        }

        private void StartAnime()
        {
            playerLevelText.text = Player.Player.Instance.Level.ToString();
            StartCoroutine(GraphicEmphasis.Play(playerLevelText, 1f, 5, 0f, 1f, 0.4f));
        }
    }
}
