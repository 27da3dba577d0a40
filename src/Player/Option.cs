/*
 * Keeps a helper object trailing the weapon and firing pooled homing bullets at a reticle. Each
 * frame it eases toward the weapon's position plus an offset, counts down its fire timer, updates
 * its start, pause and resume flags in that order, and then fires if it is allowed to. Its bullet
 * power, fire interval and scale come from WeaponParameter, keyed by the stored option level, and
 * each is read once and cached. Weapon.Start instantiates options and sets weapon and raticle
 * before their Start runs, and both Start and Update need those fields.
 */
using Metal.Gui.Home.Shop.Items;
using Metal.Quest;
using Metal.Resource;
using Metal.Security;
using Metal.Time;
using Metal.Zoom;
using UnityEngine;

namespace Metal.Player
{

    /**
     * オプションクラス. 
     */
    public class Option : MonoBehaviour
    {
        /// <summary>
        /// Static flag shared by every option; while false, Update returns at once, so options
        /// neither move nor fire.
        /// </summary>
        public static bool running = true;

        /// <summary>
        /// Each bullet is given this position as its target; Weapon sets it to its paint reticle.
        /// </summary>
        public Transform raticle;

        [SerializeField] private Color color;

        /// <summary>
        /// Offset from the weapon's position where the option rests; Start snaps to it and Update
        /// eases toward it.
        /// </summary>
        [SerializeField] private Vector3 homePosition;

        [SerializeField] private ObjectPool pool = null;

		/// <summary>
		/// The transform being followed; it must be assigned before Start, which reads it directly.
		/// </summary>
		public Transform weapon = null;

		private Transform transform_ = null;
		public Transform Transform { get { if (transform_ == null) { transform_ = transform; } return transform_; } }

        /// <summary>
        /// Replaced with a fresh Timer of Interval after each shot; Fire only shoots once it
        /// reports IsStop.
        /// </summary>
        private Timer fireTimer = new Timer(0.0f);


        /// <summary>
        /// Set only by TryStart and never cleared here, so once firing starts it stays latched for
        /// this option's lifetime.
        /// </summary>
        private bool isFire = false;

        private bool isPause = false;

        private float power = -1.0f;
        /// <summary>
        /// A negative value marks "not yet read". The level is read from SecurePrefs once, so later
        /// level changes do not reach an existing option.
        /// </summary>
        private float Power
        {
            get
            {
                if (power < 0.0f)
                {
                    power = WeaponParameter.GetOptionPower(SecurePrefs.GetInt(OptionLevel.KEY_OPTION_LEVEL));
                }
                return power;
            }
        }

        private float interval = -1.0f;
        private float Interval
        {
            get
            {
                if (interval < 0.0f)
                {
                    interval = WeaponParameter.GetOptionRapid(SecurePrefs.GetInt(OptionLevel.KEY_OPTION_LEVEL));
                }
                return interval;
            }
        }

        /// <summary>
        /// The zero vector marks "not yet computed"; z is fixed at 1 so bullets keep their depth
        /// scale.
        /// </summary>
        private Vector3 scale = Vector3.zero;
        private Vector3 Scale
        {
            get
            {
                if (scale == Vector3.zero)
                {
                    scale =  new Vector3(
                        WeaponParameter.GetOptionScaleX(SecurePrefs.GetInt(OptionLevel.KEY_OPTION_LEVEL)),
                        WeaponParameter.GetOptionScaleY(SecurePrefs.GetInt(OptionLevel.KEY_OPTION_LEVEL)),
                        1.0f);
                }
                return scale;
            }
        }


        /**
         * 初期化. 
         */
        private void Start()
        {
            Transform.position = weapon.position + homePosition;
        }

        /**
         * 更新. 
         */
        private void Update()
        {
            // The TimeManager check lets the component run when no TimeManager exists; while its
            // timer is stopped the fire timer does not count down either.
            if (running == false) return;
            if (SingletonBehaviour<TimeManager>.Instance != null && SingletonBehaviour<TimeManager>.Instance.Timer.IsStop) return;

            // Covers half the remaining gap each frame, so a gap of 8 units becomes 4, then 2,
            // then 1, at a rate tied to frame rate.
            Transform.position = Vector3.Lerp(
                Transform.position,
                weapon.position + homePosition,
                0.5f
            );

            fireTimer.CountDown();

            TryStart();
            TryPause();
            TryResume();

            if (isFire && isPause == false) Fire();
        }

        /**
         * 開始を試みる. 
         */
        private void TryStart()
        {
            // Firing begins only on a frame where the button is held while zoomed; after that,
            // isFire stays true even when the button is released.
            if (Weapon.CanFire() && SingletonBehaviour<LockOnManager>.Instance.IsZoom)
            {
                isFire = true;
            }
        }

        /**
         * 中断を試みる. 
         */
        private void TryPause()
        {
            if (isPause) return;

            // Pauses as soon as the quest reports no enemies, and stays paused until TryResume
            // sees zoom and enemies again.
            if (SingletonBehaviour<QuestManager>.Instance.HasEnemys() == false)
            {
                isPause = true;
                return;
            }
        }

        /**
         * 再開を試みる. 
         */
        private void TryResume()
        {
            if (isPause == false) return;

            if (SingletonBehaviour<LockOnManager>.Instance.IsZoom == false) return;

            if (SingletonBehaviour<QuestManager>.Instance.HasEnemys())
            {
                isPause = false;
            }
        }

        /**
         * 射撃. 
         */
        private void Fire()
        {
            // The timer restarts only when a shot is actually fired, so a frame blocked by the
            // checks below simply retries on the next frame.
            if (fireTimer.IsStop)
            {
                if (SingletonBehaviour<QuestManager>.Instance.HasEnemys())
                {
                    // Holds fire while any active enemy reports IsAdvent; disabled enemies are
                    // skipped.
                    for (int i = 0; i < SingletonBehaviour<QuestManager>.Instance.Enemys.Length; i++) {
                        if (SingletonBehaviour<QuestManager>.Instance.Enemys[i].isActiveAndEnabled == false) continue;
                        if (SingletonBehaviour<QuestManager>.Instance.Enemys[i].IsAdvent) {
                            return;
                        }
                    }
                    fireTimer = new Timer(Interval);

                    InstantiateBullet(Transform.position, raticle.position);
                }
            }
        }
     
        /**
         * 射撃. 
         */
        private void InstantiateBullet(Vector3 origin, Vector3 raticle)
        {
            SingletonBehaviour<Audio.AudioManager>.Instance.PlaySound("se_btl_attack_shoot_01");
            // The pooled object must carry a HomingBullet. All fields are set before SetActive so
            // the bullet starts with this shot's values.
            HomingBullet homingBullet = pool.GetInstance().GetComponent<HomingBullet>();
            homingBullet.transform.position = origin;
            homingBullet.transform.localScale = Scale;
            homingBullet.raticle = raticle;
            homingBullet.power = Power;
            // Diameter is floor(3 × Scale.x); for example, a Scale.x of 1.4 gives 4.2, which
            // becomes 4.
            homingBullet.diameter = Mathf.FloorToInt(3.0f * Scale.x);
            homingBullet.gameObject.SetActive(true);
        }
	}
}
