/*
 * Drives one enemy's on-screen info panel. SetEnemy binds the panel to an Enemy and a Weapon,
 * parents and places it, resets its widgets and subscribes to the enemy's countdown and reset
 * events. After that, Update polls each frame to fill the life bar from the share of the enemy's
 * pixels that have turned metal, and to show the target marker only on the lock-on target. The
 * event handlers write the attack countdown and emphasize it in its last seconds, and clicking the
 * panel while zoomed makes its enemy the selection. EnemySuffix separately appends letters to
 * repeated enemy names so equal names can be told apart.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Metal.Animation;
using Metal.Quest;
using Metal.Zoom;
using Metal.Player;

namespace Metal.Enemys
{
    /// <summary>
    /// エネミーのインフォメーション
    /// </summary>
    public class EnemyInformation : MonoBehaviour
    {
        /// <summary> エネミー </summary>
        private Enemy enemy;

        /// <summary> ネームテキスト </summary>
        private Text nameText;

        /// <summary> ライフバー </summary>
        [SerializeField]
        private Image lifeBar;

        /// <summary> エネミーボタン </summary>
        [SerializeField]
        private Button enemyButton;

        /// <summary> ターゲットマーカー </summary>
        private GameObject targetMarker;

        /// <summary> アタックカウント </summary>
        private Text attackCount;

        /// <summary> アタックカウントポジション </summary>
        private Vector3 attackCountPosition = Vector3.zero;

        /// <summary> Rectトランスフォームのキャッシュ </summary>
        private RectTransform rectTransform;

        /// <summary> アタックカウントトランスフォーム </summary>
        private RectTransform attackCountTransform;

        /// <summary> 1秒前のアタックタイム </summary>
        private int oldAttackTime;

        /// <summary> コルーチン </summary>
        private Coroutine coroutine = null;

        /// <summary> 武器 </summary>
        private Weapon weapon;

        /**********************************************************************************************/

        #region プロパティ

        /// <summary> 名前 </summary>
        public Text NameText
        {
            // Lazily fetched and cached. This getter relies on the panel's child order, where
            // child 1 holds the name Text, child 3 the target marker and child 4 the attack count,
            // so reordering the prefab's children breaks all three getters.
            get
            {
                if (nameText == null)
                {
                    // 名前(Canvasを基準に子オブジェクトを設定)
                    nameText = RectTransform.GetChild(1).GetComponent<Text>();
                }

                return nameText;
            }
        }

        /// <summary> ターゲットマーカー </summary>
        private GameObject TargetMarker
        {
            get
            {
                if (targetMarker == null)
                {
                    // ターゲットマーカー(Canvasを基準に子オブジェクトを設定)
                    targetMarker = RectTransform.GetChild(3).gameObject;
                }

                return targetMarker;
            }
        }

        /// <summary> アタックカウント </summary>
        private Text AttackCount
        {
            // AttackCountTransform goes through this getter, so both resolve child 4 on first use.
            get
            {
                if (attackCount == null)
                {
                    // アタックカウント(Canvasを基準に子オブジェクトを設定)
                    attackCount = RectTransform.GetChild(4).GetComponent<Text>();
                }

                return attackCount;
            }
        }

        /// <summary> Rectトランスフォーム </summary>
        public RectTransform RectTransform
        {
            get
            {
                // GetComponent runs only while the cache is null; Unity's overloaded null check
                // also treats a destroyed component as null, so it is fetched again in that case.
                if (rectTransform == null)
                {
                    this.rectTransform = GetComponent<RectTransform>();
                }

                return this.rectTransform;
            }
        }

        /// <summary> アタックカウントトランスフォーム </summary>
        private RectTransform AttackCountTransform
        {
            get
            {
                if (attackCountTransform == null)
                {
                    // Resolved through AttackCount, so reading this first also caches the Text.
                    attackCountTransform = AttackCount.GetComponent<RectTransform>();
                }

                return attackCountTransform;
            }
        }

        #endregion

        /**********************************************************************************************/
        
        #region パブリック関数

        /// <summary>
        /// エネミーをセットする
        /// </summary>
        /// <param name="enemy"> エネミー </param>
        /// <param name="weapon"> 武器 </param>
        public void SetEnemy(Enemy enemy, Weapon weapon)
        {
            // Must run before the panel shows anything, because Update returns early until enemy
            // is set. Each call subscribes to the enemy's events and adds another click listener
            // without removing earlier ones, so calling it twice on one panel registers every
            // handler twice.
            this.enemy = enemy;
            this.weapon = weapon;

            // フレームが存在しなかったらエネミーを親に設定する
            GameObject parent = GameObject.Find("EnemyInformationFrame");
            // GameObject.Find searches active objects by name; when no frame object is found, the
            // panel hangs under the enemy itself.
            if (parent == null)
            {
                parent = this.enemy.gameObject;
            }

            // Width-to-height ratio divided by 10. For example, 1920x1080 gives 1920/1080/10 ≈
            // 0.178, so an enemy at world x 30 puts the panel at x ≈ 5.33. The y position is taken
            // from the new parent, so panels under one frame share its height.
            float canvasRate = (float)Screen.width / Screen.height / 10f;

            // 親の設定
            RectTransform.SetParent(parent.transform);

            // 位置を設定
            RectTransform.position = new Vector3(enemy.Transform.position.x * canvasRate, RectTransform.parent.position.y);

            // 回転角度を初期化
            RectTransform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);

            // スケールを初期化
            RectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            // 名前をセットする
            NameText.text = this.enemy.Name;

            // ライフバーを初期化する
            lifeBar.fillAmount = 0.0f;
            // The bar starts empty and white. LifeUpdate only ever switches it to the tint and
            // never back, so this is the only place white is restored.
            lifeBar.color = Color.white;

            // ターゲットマーカーを非表示
            TargetMarker.SetActive(false);

            // アタックカウントを初期化
            AttackCount.text = string.Empty;
            // Zero means no whole second has been recorded yet. The stored local position is what
            // EmphasisAttackCount snaps the text back to after an animation has moved it.
            oldAttackTime = 0;
            attackCountPosition = AttackCountTransform.localPosition;

            // アタックタイムを更新するため標準Actionを登録
            this.enemy.OnCountDown += AttackCountUpdate;

            // アタックタイムのリセット時にアタックタイムも消すため標準Actionを登録
            this.enemy.OnResetAttackTimer += RestAttackCount;


            // ボタンにアクションを登録
            enemyButton.onClick.AddListener(() => { EnemyButtonClick(); });
        }

        #endregion

        /**********************************************************************************************/

        #region プライベート関数

        /// <summary>
        /// 更新
        /// </summary>
        void Update()
        {
            // エネミーが存在しなかったら関数を抜ける
            if (enemy == null)
            {
                // Nothing is drawn until SetEnemy has run. Afterwards both the bar and the marker
                // are refreshed every frame by polling rather than by events.
                return;
            }

            // 体力バーを更新
            this.LifeUpdate();

            // ターゲットマーカーを見えるようにする
            this.ViewTargetMarker();
        }

        /// <summary>
        /// ライフバーを更新
        /// </summary>
        private void LifeUpdate()
        {
            // 現在のライフを算出する
            lifeBar.fillAmount = (float)enemy.PixelManager.MetalCount / enemy.PixelManager.Count;

            // ライフのカラーを更新する
            if (lifeBar.fillAmount >= 0.85f)
            {
                // fillAmount is MetalCount / Count, the share of pixels already turned metal. For
                // example, 34 of 40 gives 0.85, so the bar fills as the enemy is painted and
                // switches to this fixed tint at 85 percent.
                lifeBar.color = new Color(210.0f / 255.0f, 1.0f, 150.0f / 255.0f);
            }
        }

        /// <summary>
        /// アタックカウントを更新
        /// </summary>
        void AttackCountUpdate()
        {
            // アタックタイマーがnullだったら関数を抜ける
            if (enemy.AttackTimer == null)
            {
                // Runs from the enemy's OnCountDown event; without a timer the text keeps its last
                // value.
                return;
            }

            // アタックタイムを更新
            AttackCount.text = Mathf.CeilToInt(enemy.AttackTimer.Second).ToString();

            // 残り時間が3秒以下だったら強調する
            if (Mathf.CeilToInt(enemy.AttackTimer.Second) <= 3)
            {
                // Seconds are rounded up, so 2.3 left shows 3 and is already red, while 3.01 left
                // shows 4 and stays white.
                AttackCount.color = Color.red;
                EmphasisAttackCount();
            }
            else
            {
                // The color is set on every tick, so a timer that is back above 3 shows white
                // again.
                AttackCount.color = Color.white;
            }
        }

        /// <summary>
        /// アタックカウントを強調する
        /// </summary>
        void EmphasisAttackCount()
        {
            // ロックオン中のエネミーと同じだったら
            if (LockOnManager.Instance.detection.TargetEnemy == enemy)
            {
                // コルーチンが実行中だったら終了する
                if (coroutine != null)
                {
                    // On the lock-on target, any running emphasis is stopped and the text is
                    // snapped back to its stored position and unit scale, so the targeted enemy's
                    // count never animates.
                    this.StopCoroutine(coroutine);
                }

                AttackCountTransform.localPosition = attackCountPosition;
                AttackCountTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

                // Returning here skips the oldAttackTime update. Once targeting moves away, the
                // next tick therefore starts an animation if the shown second differs from the
                // last one recorded.
                return;
            }
            // ズーム中だったら強調する
            else if (LockOnManager.Instance.IsZoom && LockOnManager.Instance.detection.TargetEnemy != enemy && Mathf.CeilToInt(enemy.AttackTimer.Second) != oldAttackTime)
            {
                // Starts only while zoomed, and only once per change of the shown second.
                // offset_time is 0.8 plus the negative fraction already used of the current
                // second: 2.3 left gives 0.8 + 2.3 − 3 = 0.1, and 2.9 left gives 0.7.
                float offset_time = 0.8f + enemy.AttackTimer.Second - Mathf.CeilToInt(enemy.AttackTimer.Second);
                // Only the latest handle is kept in coroutine, and that handle is what the target
                // branch stops.
                coroutine = this.StartCoroutine(GraphicEmphasis.MovePlay(AttackCount, 1.0f, 3.0f, 1.0f, 1.0f, 70.0f, 20.0f, offset_time));
            }

            // Recording the shown second here makes the check above fire once when the display
            // changes, for example from 3 to 2, rather than on every countdown tick within that
            // second.
            oldAttackTime = Mathf.CeilToInt(enemy.AttackTimer.Second);
        }

        /// <summary>
        /// アタックカウントの情報をリセットする
        /// </summary>
        void RestAttackCount()
        {
            // Called through OnResetAttackTimer; only the text is cleared, while color, position
            // and scale stay as they were.
            AttackCount.text = string.Empty;
        }

        /// <summary>
        /// ターゲットマーカーを見えるようにする
        /// </summary>
        void ViewTargetMarker()
        {
            // ズーム中でターゲットが存在しなかったら非表示にする
            if (LockOnManager.Instance.IsZoom && LockOnManager.Instance.detection.TargetEnemy == null)
            {
                // While zoomed with no target, every panel hides its marker.
                TargetMarker.SetActive(false);
                return;
            }

            // Otherwise the marker follows identity with the lock-on target, so only the panel
            // whose enemy is the current target shows it.
            if (LockOnManager.Instance.detection.TargetEnemy == enemy)
            {
                TargetMarker.SetActive(true);
            }
            else
            {
                TargetMarker.SetActive(false);
            }
        }

        /// <summary>
        /// エネミーのボタンを押した時のアクション関数
        /// </summary>
        public void EnemyButtonClick()
        {
            // Clicks do nothing outside zoom.
            if (LockOnManager.Instance.IsZoom == false)
            {
                return;
            }

            // 使われているエネミーから何番目か探す
            for (int i = 0; i < QuestManager.Instance.Enemys.Length; i++)
            {
                // The first matching index becomes the detection's EnemyNumber, and break ends the
                // search. If this enemy is not in QuestManager's array, nothing changes and the
                // weapon stays where it is.
                if (enemy == QuestManager.Instance.Enemys[i])
                {
                    // 現在所持しているエネミーの番号を更新
                    LockOnManager.Instance.detection.EnemyNumber = i;

                    // 修正した選択中のエネミーをロックオン状態にする
                    LockOnManager.Instance.SelectEnemy = enemy;

                    // 武器の位置を怪獣の真上に持ってくる
                    weapon.Transform.position = enemy.CenterPosition + new Vector3(-2.0f, -20.0f, -2.0f);

                    // 処理を終了
                    break;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// エネミーの名前を処理する静的クラス
    /// </summary>
    public static class EnemySuffix
    {
        /// <summary> ディクショナリー </summary>
        private static Dictionary<string, EnemyMemo> dictionary = new Dictionary<string, EnemyMemo>();

        /// <summary>
        /// ディクショナリーをクリアする
        /// </summary>
        public static void ClearDictionary()
        {
            // The table is static and kept across calls, so counts from earlier enemies keep
            // adding letters until this is called.
            dictionary.Clear();
        }

        /// <summary>
        /// エネミーの名前に接尾語を追加する
        /// </summary>
        /// <param name="enemy"></param>
        public static void TryAddSuffix(ref Enemy enemy)
        {
            // Counts enemies per base name. The first enemy named X keeps X. When a second one
            // arrives, the first one (held in memo.enemy) becomes XA and the new one XB, since '@'
            // + 1 = 'A' and '@' + 2 = 'B'; a third becomes XC.
            if (dictionary.ContainsKey(enemy.Name) == false)
            {
                dictionary.Add(enemy.Name, new EnemyMemo());
            }

            var memo = dictionary[enemy.Name];
            memo.count++;

            if (memo.count > 1)
            {
                const char firstCharacter = '@';
                if (memo.count == 2)
                {
                    // Only on the second sighting is the stored earlier enemy renamed; later
                    // sightings leave it alone.
                    memo.enemy.Name += (char)(firstCharacter + memo.count - 1);
                }
                enemy.Name += (char)(firstCharacter + memo.count);
            }
            // memo.enemy now points to the newest enemy. The memo is also filed under that enemy's
            // suffixed name, and since EnemyMemo is a class, both keys share one object, so a
            // later enemy whose name equals that suffixed name shares this count.
            memo.enemy = enemy;
            dictionary[enemy.Name] = memo;
        }


        /// <summary>
        /// エネミーの名前を管理するクラス
        /// </summary>
        private class EnemyMemo
        {
            /// <summary> カウント数 </summary>
            public int count;

            /// <summary> エネミー </summary>
            public Enemy enemy;
        }
    }
}
