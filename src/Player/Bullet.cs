/*
 * Base for shots that fly along a curved path to a chosen point. On each enable, the subclass
 * picks a target enemy and position, then a quadratic Bezier and a countdown timer of Latency()
 * seconds are built. Each unpaused frame advances the timer and moves the shot along the curve.
 * When the timer stops, the shot snaps to the target, calls Paint and deactivates, so it can be
 * enabled again for another shot.
 */
using UnityEngine;
using Metal.Animation.Tween;
using Metal.Enemys;
using Metal.Enemys.Pixel;
using Metal.Time;
using Metal.Quest;
using Metal.Zoom;

namespace Metal.Player
{
    public abstract class Bullet : MonoBehaviour
    {
        /// <summary>
        /// ターゲットとなった敵キャラ
        /// </summary>
        protected Enemy targetEnemy;

        /// <summary>
        /// ターゲットとしたポジション
        /// </summary>
        protected Vector3 targetPosition;

        /// <summary>
        /// レティクルのスクリーンポジション
        /// </summary>
        public Vector3 raticle;

        /// <summary>
        /// 威力
        /// </summary>
        public float power;

        /// <summary>
        /// 弾の大きさ
        /// </summary>
        public int diameter;

        /// <summary>
        /// 着弾した位置に表示するエフェクト
        /// </summary>
        [SerializeField]
        private GameObject hitEffectPrefab;
        /// <summary>
        /// Cached instance of hitEffectPrefab. It is created on the first hit and then reactivated
        /// and moved for later hits.
        /// </summary>
        private GameObject hitEffect;

        /// <summary>
        /// 弾の軌道
        /// </summary>
        protected Bezier bezier;

        /// <summary>
        /// 遅延時間
        /// </summary>
        protected Timer timer;

        /// <summary>
        /// Backing field for the cached transform. It is filled on first access.
        /// </summary>
        private Transform transform_;
        public Transform Transform
        {
            get
            {
                if (transform_ == null)
                {
                    transform_ = base.transform;
                }
                return transform_;
            }
        }

        /// <summary>
        /// 遅延時間を設定する
        /// </summary>
        protected abstract float Latency();

        /// <summary>
        /// The control point is the midpoint between start and target, shifted randomly by up to 30
        /// units along x, so each shot bends differently. The timer must start from Latency(),
        /// because Move divides by that same value.
        /// </summary>
        private void SetBezier()
        {
            var bcPosition = Vector3.Lerp(Transform.position, targetPosition, 0.5f) + new Vector3(Random.Range(-30f, 30f), 0, 0);
            bezier = new Bezier(Transform.position, bcPosition, targetPosition);
            timer = new Timer(Latency());
        }

        /// <summary>
        /// 着弾した位置にエフェクトを発生させる
        /// </summary>
        protected void InstantiateHitEffect()
        {
            SingletonBehaviour<Metal.Audio.AudioManager>.Instance.PlaySound("se_btl_attack_hit_01");
            if (hitEffect == null)
            {
                // Only the first instance gets a random z rotation and the bullet's scale. Reused
                // instances keep them and only move.
                hitEffect = Instantiate(hitEffectPrefab);
                hitEffect.transform.position = targetPosition;
                hitEffect.transform.eulerAngles = new Vector3(0, 0, Random.Range(0f, 360f));
                hitEffect.transform.localScale = Transform.localScale;
            }
            else
            {
                hitEffect.SetActive(true);
                hitEffect.transform.position = targetPosition;
            }
        }

        /// <summary>
        /// 弾を移動する
        /// </summary>
        protected virtual void Move()
        {
            Transform.position = bezier.Tween(1f - timer.Second / Latency());
        }

        /// <summary>
        /// ターゲットとなる敵キャラや弾道を決定する
        /// </summary>
        protected abstract void Targeting(out Enemy targetEnemy, out Vector3 targetPosition);

        /// <summary>
        /// ターゲティングしたキャラに弾を当てたり、所有アイテムの回復を行う
        /// </summary>
        protected abstract void Paint(Enemy targetEnemy, Vector3 targetPosition);

        /// <summary>
        /// Targeting runs before SetBezier because the curve needs targetPosition. Both run on
        /// every enable, so a reused bullet gets a new target.
        /// </summary>
        protected virtual void OnEnable()
        {
            Targeting(out targetEnemy, out targetPosition);
            SetBezier();
        }

        protected virtual void Update()
        {
            // A missing TimeManager or a stopped game timer freezes the shot in place.
            if (SingletonBehaviour<TimeManager>.Instance == null || SingletonBehaviour<TimeManager>.Instance.Timer.IsStop)
            {
                return;
            }
            timer.CountDown();
            if (timer.IsStop)
            {
                // Snapping to the target before Paint keeps the hit on the exact target point
                // whatever the last curve step was.
                Transform.position = targetPosition;
                Paint(targetEnemy, targetPosition);
                gameObject.SetActive(false);
            }
            // Still runs on the frame the shot finishes, after the object is deactivated.
            Move();
        }
    }
}
