/*
 * Draws a progress strip for the current floor that grows in once the player first clicks or taps.
 * Start waits for that input, jumps the bar and witch marker to their targets, then eases scale
 * from 0 toward 1. Each frame, Update eases the bar toward the floor progress rounded down to a
 * block of ten steps out of sixty, and the witch marker toward the exact step out of seventy. The
 * same scale sets the bar length and the mid-boss icon size, so both grow together.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Metal.Quest
{
    /// <summary>
    /// クエストのすすみぐあいを描画。
    /// </summary>
    public class QuestProgressBar : MonoBehaviour
    {
        /// <summary>
        /// バーの進行状態。
        /// </summary>
        private float progress;

        /// <summary>
        /// バーの進行状態。
        /// </summary>
        private float scale;

        /// <summary>
        /// 魔女の位置。
        /// </summary>
        private float witchPosition;

        /// <summary>
        /// 魔女の進行状態。
        /// </summary>
        [SerializeField]
        private RectTransform witchBar;

        /// <summary>
        /// 中ボスアイコン配列。
        /// </summary>
        [SerializeField]
        private RectTransform[] subBossIcons;

        /// <summary>
        /// バー。
        /// </summary>
        [SerializeField]
        private RectTransform bar;

        /// <summary>
        /// 最初の初期化。
        /// </summary>
        /// <returns>The start.</returns>
        private IEnumerator Start()
        {
            // Until the first click or tap, scale stays 0, so the bar is 700 wide and the mid-boss
            // icons have zero size.
            yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
            // Integer division rounds down to a block of ten, e.g. FloorLevel 23 gives 20 / 60 ≈
            // 0.333, the same target Update uses.
            progress = QuestManager.Instance.quest.FloorLevel / 10 * 10 / 60f;
            witchPosition = QuestManager.Instance.quest.FloorLevel / 70f;

            while (scale < 1)
            {
                // Moves 5% of the remaining gap each frame, so growth is fast at first and slows
                // near full size.
                scale = Mathf.Lerp(scale, 1, 0.05f);
                yield return null;
            }
        }

        /// <summary>
        /// 更新。
        /// </summary>
        private void Update()
        {
            // バーの長さを描画
            float destination = QuestManager.Instance.quest.FloorLevel / 10 * 10 / 60f;
            // The bar moves 10% of the way each frame, so it jumps only when FloorLevel crosses
            // into a new block of ten.
            progress = Mathf.Lerp(progress, destination, 0.1f);
            bar.anchorMax = new Vector2(progress, bar.anchorMax.y);
            bar.anchorMin = new Vector2(progress, bar.anchorMin.y);
            // Anchors and pivot all share progress, so the point on the bar at that fraction stays
            // on the matching point of the parent.
            bar.pivot = new Vector2(progress, bar.pivot.y);
            // The length grows from 700 at scale 0 to 4900 at scale 1, e.g. 2800 at scale 0.5.
            float length = Mathf.Lerp(700f, 4900f, scale);
            bar.sizeDelta = new Vector3(length, bar.sizeDelta.y);
            
            // 魔女の描画
            destination = QuestManager.Instance.quest.FloorLevel / 70f;
            // The witch follows the exact step out of seventy, e.g. FloorLevel 35 gives 0.5, and
            // moves faster than the bar.
            witchPosition = Mathf.Lerp(witchPosition, destination, 0.3f);
            witchBar.anchorMax = new Vector2(witchPosition, witchBar.anchorMax.y);

            // 中ボスのアイコンのサイズを描画
            float iconScale = Mathf.Lerp(0f, 1f, scale);
            for (int i = 0; i < subBossIcons.Length; i++)
            {
                // All mid-boss icons share the bar's scale, so they appear as the bar grows.
                subBossIcons[i].localScale = new Vector3(iconScale, iconScale);
            }
        }
    }
}
