/*
 * Drives the zoom camera's lock-on. While the pointer is held, it asks WhereReticle where the
 * reticle sits, then steps the target left or right through EnemyDetection, searches for a target,
 * or starts a zoom-in coroutine. Each frame Update also retargets when the quest level changes,
 * updates the side guides, eases the camera toward destinationPosition while zoomed, and runs a
 * one-second cooldown between target switches. IsAction turns on when a zoom-in starts and IsZoom
 * when it finishes; a zoom-out clears IsZoom first and clears IsAction only after another caller
 * clears CanZoomOut.
 */
using System.Collections;
using UnityEngine;
using Metal.Enemys;
using Metal.Quest;

namespace Metal.Zoom
{
    public class LockOnManager : SingletonBehaviour<LockOnManager>
    {
        [SerializeField]
        public EnemyDetection detection;
        [SerializeField]
        private WhereReticle whereReticle;
        [SerializeField]
        private Camera battleCamera;
        private Transform cameraTransform;
        /// <summary>
        /// Caches the camera's transform on first access.
        /// </summary>
        private Transform CameraTransform
        {
            get
            {
                if (cameraTransform == null)
                {
                    cameraTransform = battleCamera.transform;
                }
                return cameraTransform;
            }
        }
        /// <summary>
        /// A target chosen from outside; Update consumes it on the next zoomed frame and clears it.
        /// </summary>
        private Enemy selectEnemy;
        public Enemy SelectEnemy
        {
            get { return selectEnemy; }
            set { selectEnemy = value; }
        }

        /// <summary>
        /// The camera's starting position from Start; the zoom-out target and the base for every
        /// zoom depth.
        /// </summary>
        private Vector3 basePosition = Vector3.zero;
        private Vector3 BasePosition
        {
            get { return basePosition; }
            set { basePosition = value; }
        }
        public bool IsAction { get; set; }
        public bool IsZoom { get; set; }
        public bool IsTargeting { get; private set; }
        public bool CanZoomOut { get; set; }

        [SerializeField]
        private SpriteRenderer[] rightGuide;
        [SerializeField]
        private SpriteRenderer[] leftGuide;

        /// <summary>
        /// Starting at -1 makes the first level check in Update differ from any real level.
        /// </summary>
        private int oldQuestLevel = -1;
        private bool canChangeTarget = true;
        public bool CanChangeTarget { get { return canChangeTarget; } }
        /// <summary>
        /// Point the camera eases toward every zoomed frame; each retarget and each finished
        /// zoom-in rewrites it.
        /// </summary>
        private Vector3 destinationPosition = Vector3.zero;

        /// <summary>
        /// Static flag shared by all instances; while false, Update does nothing.
        /// </summary>
        public static bool running = true;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            BasePosition = battleCamera.transform.position;
            oldQuestLevel = -1;
            IsAction = false;
            IsZoom = false;
            CanZoomOut = false;
            canChangeTarget = true;
        }

        void Update()
        {
            if (!running) return;

            //レティクルの位置を撮影する
            if (Input.GetMouseButton(0))
            {
                Targeting();
            }

            // oldQuestLevel is updated only when AutoChange finds an active target, so this
            // retries each frame until one exists.
            if (oldQuestLevel != SingletonBehaviour<QuestManager>.Instance.quest.Level && SingletonBehaviour<QuestManager>.Instance.HasEnemys() && IsZoom)
            {
                canChangeTarget = true;
                AutoChange();
            }

            GuideBehavior();

            if (IsZoom)
            {
                if (selectEnemy != null)
                {
                    detection.TargetEnemy = selectEnemy;
                    selectEnemy = null;
                    // A directly selected enemy overrides the detected target and moves the camera
                    // destination to it.
                    HorizonAutoShift();
                }
                // A factor of 0.5 halves the remaining distance each frame: 8 units become 4, 2,
                // 1, and so on.
                cameraTransform.position = Vector3.Lerp(cameraTransform.position, destinationPosition, 0.5f);
            }

            if (!canChangeTarget)
            {
                // After a target switch, changing is locked until at least one second of frame
                // time has accumulated.
                changeWaitTime += UnityEngine.Time.deltaTime;
                if (changeWaitTime >= 1.0f)
                {
                    canChangeTarget = true;
                    changeWaitTime = 0;
                }
            }

            if (CanZoomOut)
            {
                if (!IsZoom)
                {
                    return;
                }
                // ZoomOut clears IsZoom at once, so the early return above stops a second
                // coroutine from starting on later frames.
                StartCoroutine(ZoomOut());
            }
        }

        private float changeWaitTime = 0;

        private void Targeting()
        {
            //レティクルがどの位置にあるか調べる
            var position = whereReticle.CheckReticlePosition(battleCamera);

            // RightEnd and LeftEnd only come back while zoomed, after a swipe; all other cases are
            // Between.
            switch (position)
            {
                case WhereReticle.WhereReticlePosition.RightEnd:
                    //敵の位置取得と右への範囲内にいるかの確認
                    if (detection.RightTarget() && canChangeTarget)
                    {
                        canChangeTarget = false;
                        SingletonBehaviour<Audio.AudioManager>.Instance.PlaySound("se_btl_cam_lock_change_01"); 
                        // The switch only sets the destination; the camera moves over later frames
                        // through the lerp in Update.
                        destinationPosition = Destination(detection.TargetEnemy);
                    }
                    break;

                case WhereReticle.WhereReticlePosition.LeftEnd:
                    //敵の位置取得と左への範囲内にいるかの確認
                    if (detection.LeftTarget() && canChangeTarget)
                    {
                        canChangeTarget = false;
                        SingletonBehaviour<Audio.AudioManager>.Instance.PlaySound("se_btl_cam_lock_change_01");
                        destinationPosition = Destination(detection.TargetEnemy);
                    }
                    break;

                default:
                    /// ロックオン
                    /// ターゲット敵の選定
                    if (detection.TargetEnemy == null || !detection.TargetEnemy.isActiveAndEnabled || TreasureBox.IsOpen(detection.TargetEnemy) == true)
                    {
                        // With no usable target and no action in progress, a new search runs each
                        // frame the pointer is held.
                        if (!IsAction)
                        {
                            detection.EnemySearch(battleCamera);
                        }
                    }
                    else
                    {
                        if (!IsAction)
                        {
                            // IsAction is set before the coroutine so that later frames do not
                            // start a second zoom-in.
                            IsAction = true;
                            StartCoroutine(ZoomIn(detection.TargetEnemy));
                        }
                    }
                    break;
            }
        }

        private IEnumerator ZoomIn(Enemy enemy)
        {
            var destinationPos = Destination(enemy);
            SingletonBehaviour<Audio.AudioManager>.Instance.PlaySound("se_btl_cam_in_01");
            // Lerps until the depth gap is 0.5 or less, then snaps to the exact destination;
            // without the snap the camera would stay slightly off.
            while (Mathf.Abs(CameraTransform.position.z - destinationPos.z) > 0.5f)
            {
                CameraTransform.position = Vector3.Lerp(CameraTransform.position, destinationPos, 0.5f);
                yield return null;
            }
            CameraTransform.position = destinationPos;
            CameraTransform.SetPositionZ(destinationPos.z);
            // Stores the final point so that Update's per-frame lerp holds the camera here.
            destinationPosition = destinationPos;
            IsZoom = true;
        }

        private IEnumerator ZoomOut()
        {
            IsZoom = false;
            var destinationPos = BasePosition;
            while (Mathf.Abs(CameraTransform.position.z - destinationPos.z) > 0.5f)
            {
                CameraTransform.position = Vector3.Lerp(CameraTransform.position, destinationPos, 0.5f);
                yield return null;
            }
            CameraTransform.position = destinationPos;
            CameraTransform.SetPositionZ(destinationPos.z);
            // IsAction stays set until CanZoomOut is cleared, which keeps Targeting from searching
            // or zooming in again.
            while (CanZoomOut)
            {
                yield return null;
            }
            IsAction = false;
        }

        private void AutoChange()
        {
            detection.AutoChange();
            // When every enemy is inactive, detection keeps an inactive target and the camera is
            // left alone.
            if (detection.TargetEnemy == null || !detection.TargetEnemy.isActiveAndEnabled)
            {
                return;
            }
            oldQuestLevel = SingletonBehaviour<QuestManager>.Instance.quest.Level;
            HorizonAutoShift();
            // The depth is set at once, while x and y ease toward the new destination through
            // Update.
            CameraTransform.SetPositionZ(BasePosition.z + detection.TargetEnemy.ZoomDistance);
        }

        private void HorizonAutoShift()
        {
            SingletonBehaviour<Audio.AudioManager>.Instance.PlaySound("se_btl_cam_lock_change_01");
            destinationPosition = Destination(detection.TargetEnemy);
        }
        private Vector3 Destination(Enemy enemy)
        {
            // Takes x and y from the enemy's centre and sets depth to the base depth plus the
            // enemy's zoom distance.
            return new Vector3(enemy.CenterPosition.x, enemy.CenterPosition.y, BasePosition.z + enemy.ZoomDistance);
        }

        private void GuideBehavior()
        {
            // Same usable-target test as in Targeting: present, active and not an open treasure
            // box.
            if (detection.TargetEnemy == null || !detection.TargetEnemy.isActiveAndEnabled || TreasureBox.IsOpen(detection.TargetEnemy) == true)
            {
                if (!IsAction)
                {
                    // Guides are hidden whenever no action is in progress, whether or not a target
                    // exists.
                    UnVisibledGuid();
                }
                else
                {
                    VisibledWideGuide();
                }
            }
            else
            {
                if (IsAction)
                {
                    VisibledNormalGuid();
                }
                else
                {
                    UnVisibledGuid();
                }
            }
        }

        private void VisibledNormalGuid()
        {
            // The normal guides use index 0 of each guide array; the reticle's edge threshold is
            // changed along with them.
            whereReticle.ScreenParcent = Const.SCREENPARCENT_NORMAL;
            if (HasRightEnemy())
            {
                rightGuide[0].enabled = true;
                rightGuide[1].enabled = false;
            }
            else
            {
                rightGuide[0].enabled = false;
                rightGuide[1].enabled = false;
            }

            if (HasLeftEnemy())
            {
                leftGuide[0].enabled = true;
                leftGuide[1].enabled = false;
            }
            else
            {
                leftGuide[0].enabled = false;
                leftGuide[1].enabled = false;
            }
        }

        private void VisibledWideGuide()
        {
            // The wide guides use index 1 and set the wide edge threshold in WhereReticle.
            whereReticle.ScreenParcent = Const.SCREENPARCENT_WIDE;
            if (HasRightEnemy())
            {
                rightGuide[0].enabled = false;
                rightGuide[1].enabled = true;
            }
            else
            {
                rightGuide[0].enabled = false;
                rightGuide[1].enabled = false;
            }

            if (HasLeftEnemy())
            {
                leftGuide[0].enabled = false;
                leftGuide[1].enabled = true;
            }
            else
            {
                leftGuide[0].enabled = false;
                leftGuide[1].enabled = false;
            }
        }

        private bool HasRightEnemy()
        {
            // The bound comes from detection's MaxEnemyNumber, so with the last index selected
            // there is nothing to the right.
            if (detection.EnemyNumber >= detection.MaxEnemyNumber - 1)
            {
                return false;
            }

            for (int i = 1; detection.EnemyNumber + i < detection.MaxEnemyNumber; i++)
            {
                // Skips indexes past the array if MaxEnemyNumber is larger than the current enemy
                // count.
                if (detection.EnemyNumber + i >= SingletonBehaviour<QuestManager>.Instance.Enemys.Length)
                {
                    continue;
                }

                if (SingletonBehaviour<QuestManager>.Instance.Enemys[detection.EnemyNumber + i] != null &&
                    SingletonBehaviour<QuestManager>.Instance.Enemys[detection.EnemyNumber + i].isActiveAndEnabled)
                {
                    return true;
                }
            }
            return false;
        }

        private bool HasLeftEnemy()
        {
            // At index 0 there is nothing to the left.
            if (detection.EnemyNumber <= 0)
            {
                return false;
            }

            for (int i = 1; detection.EnemyNumber - i >= 0; i++)
            {
                if (detection.EnemyNumber - i < 0)
                {
                    continue;
                }

                if (SingletonBehaviour<QuestManager>.Instance.Enemys[detection.EnemyNumber - i] != null &&
                    SingletonBehaviour<QuestManager>.Instance.Enemys[detection.EnemyNumber - i].isActiveAndEnabled)
                {
                    return true;
                }
            }
            return false;
        }

        private void UnVisibledGuid()
        {
            for (int i = 0; i < rightGuide.Length; i++)
            {
                rightGuide[i].enabled = false;
                leftGuide[i].enabled = false;
            }
        }
    }
}
