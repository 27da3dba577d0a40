/*
 * Shows the current quest level as a large "Quest N" text with an emphasis animation whenever the
 * level changes, then switches to a small persistent level label. Start fills the small label
 * once. If there is no quest manager, Start instead destroys both objects. Update polls the quest
 * level every frame and starts the animation coroutine when it differs from the last value shown.
 * The coroutine hides the small label while the large text plays, then shows the small label again
 * and hides the large text.
 */
namespace Metal.Gui.Battle
{
    using UnityEngine;
    using UnityEngine.UI;
    using Metal.Animation;
    using Metal.Quest;

    public class ChangeQuestLevelInfo : MonoBehaviour
    {
        [SerializeField]
        private Text questLevelInfo;

        [SerializeField]
        private GameObject subQuestLevelObject;

        private Text subQuestLevelInfo;

        /// <summary>
        /// Fetches the Text from the first child of subQuestLevelObject on first use and caches it,
        /// so that child must carry a Text component.
        /// </summary>
        private Text SubQuestLevelInfo
        {
            get
            {
                if (subQuestLevelInfo == null)
                {
                    subQuestLevelInfo = subQuestLevelObject.transform.GetChild(0).GetComponent<Text>();
                }

                return subQuestLevelInfo;
            }
        }

        /// <summary>
        /// Last displayed one-based level. It starts at 0, so the first Update always sees a
        /// difference (quest Level 0 shows as 1) and plays the animation once.
        /// </summary>
        private int questLevel;

        private void Start()
        {
            if (QuestManager.Instance != null)
            {
                SubQuestLevelInfo.text = (QuestManager.Instance.quest.Level + 1).ToString();
            }
            else
            {
                Destroy(subQuestLevelObject);
                Destroy(gameObject);
                // Destroy takes effect only at the end of the frame, so disabling keeps Update
                // from reading the missing QuestManager.Instance in the meantime.
                enabled = false;
            }
        }

        private void Update()
        {
            if (questLevel != QuestManager.Instance.quest.Level + 1)
            {
                questLevel = QuestManager.Instance.quest.Level + 1;
                questLevelInfo.text = string.Format("Quest {0}", questLevel);

                StartCoroutine(StartAnimation());

                SubQuestLevelInfo.text = questLevel.ToString();
            }
        }

        private System.Collections.IEnumerator StartAnimation()
        {
            questLevelInfo.enabled = true;
            subQuestLevelObject.SetActive(false);

            // Waits for the emphasis coroutine to finish, then waits a further 0.3 seconds before
            // the small label comes back.
            yield return StartCoroutine(GraphicEmphasis.Play(questLevelInfo, 1f, 3, 0f, 1f, 0.2f));

            yield return new WaitForSeconds(0.3f);

            subQuestLevelObject.SetActive(true);
            questLevelInfo.enabled = false;
        }
    }
}
