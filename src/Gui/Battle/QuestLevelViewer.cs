/*
 * Shows the one-based quest level by polling the quest manager every frame, and flashes the text
 * each time the value changes. With no quest manager, the object destroys itself.
 */
namespace Metal.Gui.Battle
{
    using UnityEngine;
    using UnityEngine.UI;
    using Metal.Animation;
    using Metal.Quest;

    public class QuestLevelViewer : MonoBehaviour
    {
        [SerializeField]
        private Text questCountText;

        /// <summary>
        /// Starts at 0, so the first Update always differs from Level + 1 and shows the initial
        /// level with one flash.
        /// </summary>
        private int questLevel;

        private void Start()
        {
            if (QuestManager.Instance == null)
            {
                Destroy(gameObject);
                // Disabling stops Update from reading the missing quest manager before the
                // deferred Destroy completes.
                enabled = false;
            }
        }

        private void Update()
        {
            if (questLevel != QuestManager.Instance.quest.Level + 1)
            {
                questLevel = QuestManager.Instance.quest.Level + 1;
                questCountText.text = questLevel.ToString();

                StartCoroutine(GraphicEmphasis.Play(questCountText, 1f, 3, 0f, 1f, 0.5f));
            }
        }
    }
}
