/*
 * Runs the main attack. While the mouse button is held, the weapon follows the cursor. It swings
 * on a timer and paints the locked-on enemy under the paint reticle. Update counts down the swing,
 * pause and stun timers, then runs TryStart and TryResume, and swings only when firing and neither
 * paused nor stunned. The public Pause and Stun methods halt the witch's attack and start timers
 * that TryResume watches. Awake loads the WeaponParameter table, which the lazy Power, Interval,
 * Scale and Diameter properties and the spawned options all read.
 */
using Metal.Audio;
using Metal.Data;
using Metal.Enemys;
using Metal.Enemys.Pixel;
using Metal.Gui.Home.Shop.Items;
using Metal.Quest;
using Metal.Security;
using Metal.Time;
using Metal.Witch;
using Metal.Zoom;
using UnityEngine;

namespace Metal.Player
{

    /**
     * 武器クラス. 
     */
    public class Weapon : MonoBehaviour
    {
        /// <summary>
        /// Static flag; while false, Update skips everything, including the timer countdowns.
        /// </summary>
        public static bool running = true;

        [SerializeField] private Camera battleCamera = null;

        [SerializeField] private Transform brushRaticle = null;

        [SerializeField] private Transform paintRaticle = null;

        [SerializeField] private Transform brush = null;


        /// <summary>
        /// The option at index i is instantiated from element i, so the stored follow count must
        /// not exceed the array length.
        /// </summary>
        [SerializeField] private GameObject[] optionPrefabs;

        [SerializeField]
        public Background background = null;

        [SerializeField] private CameraShaker cameraShaker = null;


        [SerializeField]
        public WitchActor witch = null;
        
        [SerializeField] private GameObject hitEffectPrefab = null;
        /// <summary>
        /// Created on first hit, then reused by reactivating it.
        /// </summary>
        private Transform hitEffect = null;

        [SerializeField] private GameObject stunEffectPrefab = null;
        /// <summary>
        /// Created on the first positive-length stun, then shown or hidden by Stun and TryResume.
        /// </summary>
        private Transform stunEffect = null;

        private Transform transform_ = null;
        public Transform Transform { get { if (transform_ == null) { transform_ = transform; } return transform_; } }

        private Timer swingTimer = new Timer(0.0f);

        private Timer pauseTimer = new Timer(0.0f);

        private Timer stunTimer = new Timer(0.0f);


        private bool isFire = false;

        private bool isPause = false;

        private bool isStun = false;

        /// <summary>
        /// A negative value marks "not yet read"; the power level is read once from SecurePrefs.
        /// </summary>
        private float power = -1.0f;
        private float Power
        {
            get
            {
                if (power < 0.0f)
                {
                    power = WeaponParameter.GetPower(SecurePrefs.GetInt(Metal.Gui.Home.Shop.Items.Power.KEY_POWER_LEVEL));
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
                    interval = WeaponParameter.GetRapid(SecurePrefs.GetInt(Rapid.KEY_RAPID_LEVEL));
                }
                return interval;
            }
        }

        private Vector3 scale = Vector3.zero;
        private Vector3 Scale
        {
            get
            {
                if (scale == Vector3.zero)
                {
                    scale =  new Vector3(
                        WeaponParameter.GetScaleX(SecurePrefs.GetInt(Size.KEY_SIZE_LEVEL)),
                        WeaponParameter.GetScaleY(SecurePrefs.GetInt(Size.KEY_SIZE_LEVEL)),
                        1.0f);
                }
                return scale;
            }
        }

        private int diameter = -1;
        /// <summary>
        /// Computed as floor(3 × Scale.x); a Scale.x of 2.5 gives 7. This value is both the paint
        /// size and the sampling spread in TargetingEnemy.
        /// </summary>
        private int Diameter
        {
            get
            {
                if (diameter < 0)
                {
                    diameter = Mathf.FloorToInt(3.0f * Scale.x);
                }
                return diameter;
            }
        }


		/**
		 * パラメータファイルを読み込む. 
		 */
        private void Awake()
        {
            // The table must be loaded before any lazy property or option getter parses from it.
            WeaponParameter.LoadData();
        }

        /**
		 * 初期化. 
		 */
        private void Start()
        {
            Transform.position += new Vector3(0.0f, 0.0f, -2.0f);
            brushRaticle.localScale = Scale;
            // Dividing by lossy scale and multiplying by this transform's local scale gives the
            // reticle a world scale equal to the weapon's local scale, per axis (ignoring
            // rotation). For example, local 1 with lossy 2 and a weapon scale of 3 becomes local
            // 1.5, world 3.
            paintRaticle.localScale = new Vector3(paintRaticle.localScale.x / paintRaticle.lossyScale.x * Transform.localScale.x, paintRaticle.localScale.y / paintRaticle.lossyScale.y * Transform.localScale.y, paintRaticle.localScale.z / paintRaticle.lossyScale.z * Transform.localScale.z);
            brush.localScale = Scale;
            int optionFollow = SecurePrefs.GetInt(OptionFollow.KEY_OPTION_FOLLOW);
            // Spawns one option per stored follow level and hands each this transform to follow
            // and the paint reticle to aim at.
            for (int optionIndex = 0; optionIndex < optionFollow; optionIndex++)
            {
                Option option = Instantiate(optionPrefabs[optionIndex]).GetComponent<Option>();
                option.weapon = Transform;
                option.raticle = paintRaticle;
            }
        }

        /**
         * 更新. 
         */
        private void Update()
        {
            if (running == false) return;
            if (SingletonBehaviour<TimeManager>.Instance != null && SingletonBehaviour<TimeManager>.Instance.Timer.IsStop) return;

            swingTimer.CountDown();
            pauseTimer.CountDown();
            stunTimer.CountDown();

            TryStart();
            TryResume();

            if (isFire && isPause == false && isStun == false) Swing();
        }

        /**
         * 開始を試みる. 
         */
        private void TryStart()
        {
            // The position follows the cursor whenever the button is held, but firing starts only
            // while zoomed.
            if (CanFire())
            {
                if (SingletonBehaviour<LockOnManager>.Instance.IsZoom)
                {
                    isFire = true;
                }


                // ScreenToWorldPoint takes z as the distance from the camera, so a camera at z −10
                // gives a distance of 8 and the weapon lands at world z −2; it is then raised 6
                // units.
                Transform.position = battleCamera.ScreenToWorldPoint(
                    new Vector3(
                        Input.mousePosition.x,
                        Input.mousePosition.y,
                        -battleCamera.transform.position.z - 2.0f
                    )
                );
                Transform.position += new Vector3(
                    0.0f,
                    6.0f,
                    0.0f
                );
            }
        }

        /**
		 * 一時停止. 
		 */
        public void Pause(float second)
        {
            // Swinging stays off until pauseTimer stops and zoom is active.
            isPause = true;
            witch.IsAttack = false;
            witch.AttackSpeed = 1.0f;
            pauseTimer = new Timer(second);
        }

        /**
		 * 一時停止. 
		 */
        public void Stun(float second)
        {
            // The effect appears only for positive durations; shake, background damage and the
            // stun flag are applied for any value.
            if (second > 0)
            {
                if (stunEffect == null)
                {
                    stunEffect = Instantiate(stunEffectPrefab).transform;
                    stunEffect.SetParent(Transform);
                    stunEffect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                }
                else
                {
                    stunEffect.gameObject.SetActive(true);
                }

                stunEffect.position = Transform.position + new Vector3(0.0f, 5.0f, 0.0f);
            }
	        cameraShaker.Shake(second);
			background.Damage(second);

			isStun = true;
            witch.IsAttack = false;
            witch.AttackSpeed = 1.0f;
            stunTimer = new Timer(second);
        }

        /**
         * 再開を試みる. 
         */
        private void TryResume()
        {
            // A pause ends only once the timer has stopped and zoom is active. A stun ends as soon
            // as its timer stops, whatever the zoom state.
            if (pauseTimer.IsStop)
            {
                if (SingletonBehaviour<LockOnManager>.Instance.IsZoom)
                {
                    isPause = false;
                }
            }

            if (stunTimer.IsStop)
            {
                if (stunEffect != null)
                {
                    stunEffect.gameObject.SetActive(false);
                }
                isStun = false;
            }
        }

        /**
         * 武器を振り下ろす. 
         */
        private void Swing()
        {
            // With an Interval of 0.05, 1/0.05 = 20 ≥ 10, so speed is capped at 10 and PlayAttack
            // is not called. With 0.25, speed is 4 and the animation plays.
            if (swingTimer.IsStop)
            {
                swingTimer = new Timer(Interval);

                witch.IsAttack = true;
                if (1.0f / Interval >= 10.0f)
                {
                    witch.AttackSpeed = 10.0f;
                }
                else
                {
                    witch.AttackSpeed = 1.0f / Interval;
                    witch.PlayAttack();
                }

                // Paint runs on every swing and plays the shot sound even when no enemy is hit.
                Paint();
            }
        }

        /// <summary>
        /// Returns the lock-on target only while zoomed, and only if it is present, active, not
        /// IsAdvent and not an opened treasure box. A pixel must also exist at the reticle or at
        /// one of four diagonal offsets of Diameter/2. With a Diameter of 7, that offset is 3 by
        /// integer division.
        /// </summary>
        private Enemy TargetingEnemy()
        {
            if (SingletonBehaviour<LockOnManager>.Instance.IsZoom)
            {
                if (SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy == null) return null;
                if (SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy.isActiveAndEnabled == false) return null;
                if (SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy.IsAdvent) return null;
                if (TreasureBox.IsOpen(SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy)) return null;
                PixelManager.PixelPosition pixelPosition = PixelManager.PixelPosition.WorldToPixelPosition(
                    paintRaticle.position,
                    SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy
                );
                if (
                    SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy.PixelManager.IsExists(pixelPosition.x, pixelPosition.y) ||
                    SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy.PixelManager.IsExists(pixelPosition.x - Diameter / 2, pixelPosition.y - Diameter / 2) ||
                    SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy.PixelManager.IsExists(pixelPosition.x + Diameter / 2, pixelPosition.y - Diameter / 2) ||
                    SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy.PixelManager.IsExists(pixelPosition.x - Diameter / 2, pixelPosition.y + Diameter / 2) ||
                    SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy.PixelManager.IsExists(pixelPosition.x + Diameter / 2, pixelPosition.y + Diameter / 2)
                )
                {
                    return SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy;
                }
            }

            return null;
        }

		/// <summary>
		/// A single effect is reused; its random rotation and scale are set only when it is first
		/// created.
		/// </summary>
		protected void InstantiateHitEffect() {
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_attack_hit_01");
            if (hitEffect == null)
            {
                hitEffect = Instantiate(hitEffectPrefab).transform;
                hitEffect.eulerAngles = new Vector3(0.0f, 0.0f, Random.Range(0.0f, 360.0f));
                hitEffect.localScale = Scale;
            }
            else
            {
                hitEffect.gameObject.SetActive(true);
            }

            // Placed 1 unit lower in z than the reticle.
            hitEffect.position = paintRaticle.position - new Vector3(0.0f, 0.0f, 1.0f);
        }

        /**
         * 塗る. 
         */
        private void Paint()
        {
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_attack_shoot_01");
            Enemy targetEnemy = TargetingEnemy();
            // A miss ends here after the sound has played, so no hit effect is shown.
            if (targetEnemy == null) return;

            bool isCritical = true;

            if (SingletonBehaviour<LockOnManager>.Instance.IsZoom == false) isCritical = false;

            targetEnemy.Paint(paintRaticle.position, 
                Power,
                Diameter, 0.3f, isCritical);
			InstantiateHitEffect();
        }

        /**
		 * 攻撃押下判定. 
		 */
		public static bool CanFire()
        {
            // True on every frame the left button is held, not only on the frame it is pressed.
            if (Input.GetMouseButton(0))
            {
                return true;
            }

            return false;
        }
    }
}
