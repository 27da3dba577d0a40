/*
 * Chooses which enemy in the quest manager's Enemys array the reticle is locked onto, and tracks
 * it as both an index and a reference. EnemySearch picks the first active enemy under the reticle
 * horizontally, AutoChange jumps to the nearest active one, and RightTarget and LeftTarget step to
 * the next active neighbour in array order. Stepping goes through ChangeTarget, which records the
 * previous target in OldTargetEnemy. MaxEnemyNumber is assigned only by EnemySearch, so
 * ChangeTarget's bound depends on a search having run first.
 */
using UnityEngine;
using Metal.Enemys;
using Metal.Quest;

namespace Metal.Zoom
{
    public class EnemyDetection : MonoBehaviour
    {
        /// <summary>
        /// May be null after a search; LockOnManager also overwrites it when an enemy is selected
        /// directly.
        /// </summary>
        public Enemy TargetEnemy { get; set; }
        public Enemy OldTargetEnemy { get; private set; }
        /// <summary>
        /// Index into the quest manager's Enemys array for the current target; right and left
        /// stepping start from here.
        /// </summary>
        public int EnemyNumber { get; set; }
        public int MaxEnemyNumber { get; set; }

        [SerializeField]
        public GameObject reticle;

        /// <summary>
        /// Scratch index used by RightTarget and LeftTarget; it keeps the current index when no
        /// neighbour is found.
        /// </summary>
        private int nextTargetNumber;

        public void EnemySearch(Camera camera)
        {
            MaxEnemyNumber = SingletonBehaviour<QuestManager>.Instance.Enemys.Length;
            // レティクルの表示されている場所にいる敵をロックオンする
            for (var i = 0; i < MaxEnemyNumber; ++i)
            {
                if (SingletonBehaviour<QuestManager>.Instance.Enemys[i].isActiveAndEnabled)
                {
                    float distance = Mathf.Abs(reticle.transform.position.x - SingletonBehaviour<QuestManager>.Instance.Enemys[i].transform.position.x);
                    // The hit window is half the enemy's pixel width minus 0.5, measured on x
                    // only; e.g. width 4 gives 1.5, so an enemy at x 2 is hit by a reticle at x
                    // 0.6 (distance 1.4) but not at x 0.4 (distance 1.6).
                    if (((SingletonBehaviour<QuestManager>.Instance.Enemys[i].PixelManager.Width / 2.0f) - 0.5f) >= distance)
                    {
                        EnemyNumber = i;
                        TargetEnemy = SingletonBehaviour<QuestManager>.Instance.Enemys[i];
                        break;
                    }
                    else
                    {
                        // An active enemy out of range clears the target, but a later match in the
                        // loop still replaces it; inactive enemies leave TargetEnemy as it was.
                        TargetEnemy = null;
                    }
                }
            }
        }

        public void ChangeTarget(int number)
        {
            // Indexes at or beyond MaxEnemyNumber are ignored, leaving both the target and
            // OldTargetEnemy unchanged.
            if (number >= MaxEnemyNumber)
            {
                return;
            }
            OldTargetEnemy = SingletonBehaviour<QuestManager>.Instance.Enemys[EnemyNumber];

            EnemyNumber = number;
            TargetEnemy = SingletonBehaviour<QuestManager>.Instance.Enemys[EnemyNumber];
        }

        public void AutoChange()
        {
            var distances = new float[SingletonBehaviour<QuestManager>.Instance.Enemys.Length];
            for (int i = 0; i < SingletonBehaviour<QuestManager>.Instance.Enemys.Length; i++)
            {
                if (SingletonBehaviour<QuestManager>.Instance.Enemys[i].isActiveAndEnabled)
                {
                    distances[i] = Mathf.Abs(SingletonBehaviour<QuestManager>.Instance.Enemys[i].transform.position.x - reticle.transform.position.x);
                }
                else
                {
                    // The sentinel keeps inactive enemies from being the minimum unless every
                    // enemy is inactive.
                    distances[i] = 9999;
                }
            }
            // E.g. reticle at x 0, active enemies at x 3 and -1 and an inactive one: distances 3,
            // 1, 9999 give min 1.
            float min = Mathf.Min(distances);
            OldTargetEnemy = SingletonBehaviour<QuestManager>.Instance.Enemys[EnemyNumber];

            for (int i = 0; i < SingletonBehaviour<QuestManager>.Instance.Enemys.Length; i++)
            {
                if (SingletonBehaviour<QuestManager>.Instance.Enemys[i].isActiveAndEnabled)
                {
                    // The same distance is recomputed and compared exactly with min, so the lowest
                    // active index at that distance wins; in the example above that is index 1. If
                    // all are inactive nothing matches and EnemyNumber keeps its old value.
                    if (min == Mathf.Abs(SingletonBehaviour<QuestManager>.Instance.Enemys[i].transform.position.x - reticle.transform.position.x))
                    {
                        EnemyNumber = i;
                        break;
                    }
                }
            }
            TargetEnemy = SingletonBehaviour<QuestManager>.Instance.Enemys[EnemyNumber];
        }

        public bool RightTarget()
        {
            // While LockOnManager's one-second cooldown runs, no stepping happens and the caller
            // gets false.
            if (!SingletonBehaviour<LockOnManager>.Instance.CanChangeTarget)
            {
                return false;
            }

            nextTargetNumber = EnemyNumber;
            // Walks upward from the current index and stops at the first active enemy.
            for (var i = 1; EnemyNumber + i < SingletonBehaviour<QuestManager>.Instance.Enemys.Length; ++i)
            {
                if (SingletonBehaviour<QuestManager>.Instance.Enemys[EnemyNumber + i].isActiveAndEnabled)
                {
                    nextTargetNumber = EnemyNumber + i;
                    break;
                }
            }
            // If the scan found nothing, nextTargetNumber is still the current index and no switch
            // happens.
            if (nextTargetNumber != EnemyNumber && SingletonBehaviour<QuestManager>.Instance.Enemys[nextTargetNumber].isActiveAndEnabled)
            {
                ChangeTarget(nextTargetNumber);
                return true;
            }
            return false;
        }

        public bool LeftTarget()
        {
            if (!SingletonBehaviour<LockOnManager>.Instance.CanChangeTarget)
            {
                return false;
            }

            nextTargetNumber = EnemyNumber;
            // Mirror of the right scan, walking downward toward index 0.
            for (var i = 1; EnemyNumber - i >= 0; ++i)
            {
                if (SingletonBehaviour<QuestManager>.Instance.Enemys[EnemyNumber - i].isActiveAndEnabled)
                {
                    nextTargetNumber = EnemyNumber - i;
                    break;
                }
            }
            if (nextTargetNumber != EnemyNumber && SingletonBehaviour<QuestManager>.Instance.Enemys[nextTargetNumber].isActiveAndEnabled)
            {
                ChangeTarget(nextTargetNumber);
                return true;
            }
            return false;
        }
    }
}
