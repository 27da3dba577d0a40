/*
 * Shot that aims at the enemy currently locked on in zoom mode and lands on a random existing
 * pixel of it. Otherwise it falls back to the reticle.
 */
using UnityEngine;
using Metal.Enemys;
using Metal.Enemys.Pixel;
using Metal.Quest;
using Metal.Zoom;

namespace Metal.Player
{
    public class HomingBullet : Bullet
    {
        /// <summary>
        /// A quarter-second flight time, which also sets the length of the curve.
        /// </summary>
        protected override float Latency()
        {
            return 0.25f;
        }

        /// <summary>
        /// ロックオン中の敵をターゲットにする
        /// </summary>
        private Enemy TargetingEnemy()
        {
            if (!SingletonBehaviour<QuestManager>.Instance.HasEnemys())
            {
                return null;
            }

            if (SingletonBehaviour<LockOnManager>.Instance.IsZoom)
            {
                if (SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy == null)
                {
                    return null;
                }
                if (!SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy.isActiveAndEnabled)
                {
                    return null;
                }

                // 出現中のとき
                if (SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy.IsAdvent)
                {
                    return null;
                }

                // 宝箱が壊れ始めた場合
                if (TreasureBox.IsOpen(SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy))
                {
                    return null;
                }
                return SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy;
            }
            return null;
        }

        /// <summary>
        /// ランダムにターゲットを決める
        /// </summary>
        private Vector3 TargetingPosition(Enemy targetEnemy)
        {
            if (targetEnemy == null)
            {
                return raticle;
            }
            
            for (int i = 0; i < 3; i++)
            {
                int x = Random.Range(0, targetEnemy.PixelManager.Width);
                int y = Random.Range(0, targetEnemy.PixelManager.Height);
                if (targetEnemy.PixelManager.IsExists(x, y))
                {
                    var tPosition = PixelManager.PixelPosition.PixelToWorldPosition(new PixelManager.PixelPosition(x, y), targetEnemy);
                    // z is fixed at -2 for the world position of the chosen pixel.
                    tPosition.z = -2;
                    return tPosition;
                }
            }
            return raticle;
        }

        protected override void Targeting(out Enemy targetEnemy, out Vector3 targetPosition)
        {
            targetEnemy = TargetingEnemy();
            targetPosition = TargetingPosition(targetEnemy);
        }

        /// <summary>
        /// Misses do nothing here: with no target enemy, no paint call and no hit effect or sound
        /// happen.
        /// </summary>
        protected override void Paint(Enemy targetEnemy, Vector3 targetPosition)
        {
            if (targetEnemy == null)
            {
                return;
            }
            targetEnemy.Paint(targetPosition, power, diameter, 0.6f, true);
            InstantiateHitEffect();
        }
    }
}
