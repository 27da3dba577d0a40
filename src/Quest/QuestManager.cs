/*
 * Runs one timed battle session: enemies spawn and die in waves until the shared timer falls to
 * the end time, and then the results screen is shown. The Start coroutine polls TryBornEnemy and
 * TryDieEnemy every frame. Two flags, isRunningBorn and isRunningDie, keep spawning and killing
 * from overlapping while their coroutines play out. When no real enemy is left, experience is paid
 * out, the quest advances, and either a normal wave or a staged boss entrance starts. Boss kills
 * and encounters are saved as the highest quest level reached, which decides whether a boss gets
 * the staged entrance and death. Update watches the timer and calls End, which stops the shared
 * running flags, records the session and tears down other singletons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Metal.Ad;
using UnityEngine;
using Metal.Audio;
using Metal.Enemys;
using Metal.Event.EventListener;
using Metal.Gui;
using Metal.Network.Social;
using Metal.Player;
using Metal.Resource;
using Metal.Scene;
using Metal.Security;
using Metal.Time;
using Metal.Zoom;

namespace Metal.Quest
{
    /// <summary>
    /// クエスト管理者。
    /// </summary>
    public class QuestManager : SingletonBehaviour<QuestManager>
    {
        /// <summary>
        /// ボスの名前。
        /// </summary>
        private readonly string[] bossName = { "ゆうおう", "ブシドー", "ぞううま", "エスマーク", "ポークミディアム", "だるまです", "プラソーン" };

        /// <summary>
        /// ボスごとの初戦闘時のメッセージ。
        /// </summary>
        private readonly string[] firstEncountBossMessage = { "？？？「わたしが　おうのなかの　ゆうしゃだ。」", "？？？「だれじゃ？　わたしのしゅぎょうを　じゃまするものは？」", "？？？「ぞうこそ　わが よろこび。うまこそ　うつくしい。」", "？？？「いまおきた！」", "？？？「わたしは　はかいと　さつりくの　にく」", "？？？「ころがしい。　ころがしいなぁ。」", "？？？「おれがたたかうのは　ゆうしゃじゃなかった。\n　まほうつかい　だったのだ。」" };
        
        /// <summary>
        /// 背景描画インスタンス。
        /// </summary>
        [SerializeField]
        protected Background background;

        /// <summary>
        /// シェイカー。。
        /// </summary>
        [SerializeField]
        private CameraShaker cameraShaker;

        /// <summary>
        /// 爆発エフェクト。
        /// </summary>
        [SerializeField]
        private GameObject explosionPrefab;

        /// <summary>
        /// 爆発エフェクトインスタンス。
        /// </summary>
        private ParticleSystem explosionEffect;

        /// <summary>
        /// スラッシュエフェクトプール。
        /// </summary>
        [SerializeField]
        private ObjectPool slashEffectPool;

        /// <summary>
        /// 強烈なスラッシュエフェクトプール。
        /// </summary>
        [SerializeField]
        private ObjectPool slashStrongEffectPool;

        /// <summary>
        /// ルーム上に存在する武器インスタンス。
        /// </summary>
        [SerializeField]
        protected Weapon weapon;

        /// <summary>
        /// エネミー発生インスタンス。
        /// </summary>
        [SerializeField]
        protected EnemyCreator enemyCreator;

        /// <summary>
        /// エネミーの配列。
        /// </summary>
        [SerializeField]
        private Enemy[] enemys;

        /// <summary>
        /// クエスト情報。
        /// </summary>
        [SerializeField]
        public Quest quest;

        /// <summary>
        /// 進入撃破してから累計した経験値。
        /// </summary>
        private int experience;

        /// <summary>
        /// エネミーの発生中かどうか。
        /// </summary>
        private bool isRunningBorn;

        /// <summary>
        /// エネミーの撃破中かどうか。
        /// </summary>
        private bool isRunningDie;

        /// <summary>
        /// 走っているかどうかを取得または設定する。
        /// </summary>
        /// <value><c>true</c> if running; otherwise, <c>false</c>.</value>
        public static bool running = true;

        /// <summary>
        /// エネミーの配列を取得する。
        /// </summary>
        /// <value>The enemys.</value>
        public Enemy[] Enemys
        {
            get
            {
                return enemys;
            }
        }

        /// <summary>
        /// 一度でも出逢ったボスのレベルを取得する。
        /// </summary>
        /// <returns>The boss contact level.</returns>
        private Dictionary<string, int> BossContactLevels
        {
            get
            {
                // Created on first read; OnDestroy copies every entry into SecurePrefs under its
                // own key.
                if (bossContactLevels == null)
                {
                    bossContactLevels = new Dictionary<string, int>();
                }
                return bossContactLevels;
            }
        }
        private Dictionary<string, int> bossContactLevels;

        /// <summary>
        /// 一度でも戦ったボスのレベルを取得する。
        /// </summary>
        /// <returns>The boss contact level.</returns>
        private Dictionary<string, int> BossCrushLevels
        {
            get
            {
                // Created on first read like BossContactLevels.
                if (bossCrushLevels == null)
                {
                    bossCrushLevels = new Dictionary<string, int>();
                }
                return bossCrushLevels;
            }
        }
        private Dictionary<string, int> bossCrushLevels;

        /// <summary>
        /// プレイヤーの開始時点でのレベルを取得する。
        /// </summary>
        /// <value>The start level.</value>
        private int playerStartLevel;

        /// <summary>
        /// クエストの終了時間。
        /// </summary>
        private float questEndTime;

        /// <summary>
        /// 結果ダイアログのプレハブ。
        /// </summary>
        [SerializeField]
        protected GameObject resultDialogPrefab;

        /// <summary>
        /// 敵を殴ったときに呼び出されるコールバック。
        /// </summary>
        public event Action<Enemy, float> OnHeroActing = (Enemy a, float b) => { };

        /// <summary>
        /// ボスワープ時に呼び出されるコールバック。
        /// </summary>
        public event Action<Enemy> OnWarpToBoss = (Enemy a) => { };

        /// <summary>
        /// 開始時初期化。
        /// </summary>
        private void Awake()
        {
            // Registered in Awake so other objects can reach the manager through Instance from
            // their own Start.
            SingletonBehaviour<QuestManager>.Instance = this;
            #region FirstQuest
            // While the "FirstQuest" key is missing, the quest ends when the timer reaches 32
            // instead of 0, which makes the session shorter.
            if (!SecurePrefs.HasKey("FirstQuest"))
            {
                questEndTime = 32f;
            }
            #endregion
        }

        /// <summary>
        /// 最初の初期化。
        /// </summary>
        /// <returns>The start.</returns>
        private IEnumerator Start()
        {
            // The first wave is created right away without BornEnemy, so the first party's
            // entrance has no delay or boss staging.
            enemyCreator.CreateEnemys();
            playerStartLevel = SingletonBehaviour<Player.Player>.Instance.Level;
            // Resets the ad-view flag to 0 at the start; End deletes the key.
            SecurePrefs.SetInt(Const.KEY_VIEW_AD, 0);

            SingletonBehaviour<AudioManager>.Instance.PlayMusic("bgm_btl_01");
            // Loops while the timer is above the end time, and also while there is no TimeManager,
            // so spawning continues without a timer; the loop ends once the timer reaches
            // questEndTime.
            while ((SingletonBehaviour<TimeManager>.Instance != null && SingletonBehaviour<TimeManager>.Instance.Timer.Second > questEndTime) || SingletonBehaviour<TimeManager>.Instance == null)
            {
                TryBornEnemy();
                TryDieEnemy();
                yield return null;
            }
        }

        protected void End()
        {
            // Counts finished quests in SecurePrefs, starting from 0 when the key is missing.
            SecurePrefs.SetInt("QuestClearCount", SecurePrefs.GetInt("QuestClearCount", 0) + 1);
            SecurePrefs.DeleteKey(Const.KEY_VIEW_AD);

            gameObject.AddComponent<Screenshot>();

            // These static flags stop the manager, enemies, weapon and options together; clearing
            // QuestManager.running is what keeps Update from calling End again.
            QuestManager.running = false;
            Enemy.running = false;
            Weapon.running = false;
            Option.running = false;
            weapon.witch.AttackSpeed = 0;

            // The money picked up this session is handed to the share and reward-ad systems before
            // the result dialog opens.
            TweetConnector.PickUpMoney = SingletonBehaviour<Player.Player>.Instance.PickUpMoney;

            Advertiser.Reward = Player.Player.Instance.PickUpMoney;

            SingletonBehaviour<AudioManager>.Instance.StopMusic();
            // Called directly so boss contact levels are saved and the lock-on, touch, message and
            // timer singletons are destroyed before the result dialog appears.
            OnDestroy();
            
            Instantiate(resultDialogPrefab);
        }

        private void OnDestroy()
        {
            // Writes each recorded boss contact level to SecurePrefs under the dictionary key.
            foreach(var key in BossContactLevels.Keys)
            {
                SecurePrefs.SetInt(key, BossContactLevels[key]);
            }

            // Each singleton is destroyed only if it still exists, because End may already have
            // run this teardown.
            if (SingletonBehaviour<LockOnManager>.Instance != null)
            {
                Destroy(SingletonBehaviour<LockOnManager>.Instance.gameObject);
            }
            
            if (SingletonBehaviour<TouchEventListener>.Instance != null)
            {
                Destroy(SingletonBehaviour<TouchEventListener>.Instance.gameObject);
            }
            
            if (SingletonBehaviour<MessageManager>.Instance != null)
            {
                Destroy(SingletonBehaviour<MessageManager>.Instance.gameObject);
            }
            
            if (SingletonBehaviour<TimeManager>.Instance != null)
            {
                Destroy(SingletonBehaviour<TimeManager>.Instance.gameObject);
            }
        }
        #region

        /// <summary>
        /// 更新。
        /// </summary>
        void Update()
        {
            // Without a TimeManager there is no background progress and no time-up.
            if (SingletonBehaviour<TimeManager>.Instance == null)
            {
                return;
            }

            // 背景の更新
            background.T = SingletonBehaviour<TimeManager>.Instance.Timer.Second / TimeManager.LIMIT;

            // Fires once the timer falls to questEndTime, and only while running is true, since
            // End sets it to false.
            if (SingletonBehaviour<TimeManager>.Instance.Timer.Second <= questEndTime && running)
            {
                // エフェクトが残らないように今表示されているメッセージを全てクリアする
                MessageQueueClear();

                BackHomeMessage();
                End();
            }
        }

        /// <summary>
        /// Receive☆
        /// </summary>
        private void Reward()
        {
            // Adds the wave's experience to the player and zeroes it, so calling it twice in a row
            // pays only once.
            SingletonBehaviour<Player.Player>.Instance.Experience += experience;
            experience = 0;
        }

        /// <summary>
        /// すべてのエネミーを非アクティブにする。
        /// </summary>
        public void DeactiveAllEnemys()
        {
            for (int i = 0; i < Enemys.Length; i++)
            {
                // Deactivates every slot, treasure boxes included, so the next wave starts with no
                // leftovers.
                Enemys[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// エネミーの発生を試みる。
        /// </summary>
        private void TryBornEnemy()
        {
            // Spawning waits for any running spawn or death sequence, so a wave is never rebuilt
            // while an enemy is still exploding.
            if (isRunningBorn) { return; }
            if (isRunningDie) { return; }

            // Treasure boxes don't count as enemies here, so a wave that only has boxes left
            // counts as cleared.
            if (!HasEnemys())
            {
                // Usually a no-op, because PlayerLevelUpMessage already paid out; it still pays
                // out when there is no MessageManager.
                Reward();

                DeactiveAllEnemys();
                weapon.Stun(0);

                // Once the ending has started, the scene fades to "Ending" and the manager is
                // destroyed instead of advancing the quest.
                if (EndingQuestManager.Running)
                {
                    SingletonBehaviour<TransitionManager>.Instance.Fade("Ending", 1f);
                    Destroy(gameObject);
                    return;
                }
                
                // The quest advances before the boss check, so quest.Current and quest.Level below
                // describe the party about to spawn.
                quest.Next();

                // クエストのラストに殺したボスでない場合は、ボスを呼ぶ
                if (quest.Current.IsBoss && GetBossCrushLevel() < quest.Level)
                {
                    // StartCoroutine runs the coroutine up to its first yield at once, so
                    // isRunningBorn is already true when this returns and the next frame's call is
                    // blocked.
                    StartCoroutine(DramaBornBoss(3.2f, 1.6f));
                }
                else
                {
                    // 再び生まれる時間
                    StartCoroutine(BornEnemy(0.25f));
                }
            }
        }

        /// <summary>
        /// エネミーの撃破を試みる。
        /// </summary>
        private void TryDieEnemy()
        {
            // No kills are processed while a wave is still spawning, so new enemies can't be
            // killed before they have appeared.
            if (isRunningBorn)
            {
                return;
            }

            foreach (Enemy enemy in Enemys)
            {
                // DieEnemy and DramaDieBoss disable the enemy before their first yield, so an
                // enemy that was just killed fails this check and can't be killed twice.
                if (!enemy.isActiveAndEnabled) { continue; }
                if (enemy as TreasureBox) { continue; }

                // An enemy dies once its share of remaining life reaches its own DieHealthRatio,
                // not only at zero.
                if (enemy.Life / enemy.Health <= enemy.DieHealthRatio)
                {
                    SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_ene_freeze_all_01");
                    experience += enemy.Experience;

                    // クエストのラストに殺したボスの場合は、特殊演出
                    if (quest.Current.IsBoss && GetBossCrushLevel() < quest.Level && enemy.IsBoss)
                    {
                        StartCoroutine(DramaDieBoss(enemy, 2f, 2f, 0.3f));
                    }
                    else
                    {
                        StartCoroutine(DieEnemy(enemy));
                    }

                    // 通常の敵なら 5 レベル前まで搭破済み扱い
                    // ボスならその階は搭破済み扱い
                    if (!HasEnemys() && quest.Level % 5 == 4 && quest.AchieveLevel < quest.Level - 4)
                    {
                        quest.AchieveLevel = quest.Level - 4;
                    }
                }
            }
        }

        /// <summary>
        /// エネミーを発生させる。
        /// </summary>
        /// <returns>The enemy.</returns>
        private IEnumerator BornEnemy(float delay)
        {
            // Set before the delay so TryBornEnemy and TryDieEnemy stay idle until the wave
            // exists.
            isRunningBorn = true;
            yield return new WaitForSeconds(delay);
            enemyCreator.CreateEnemys();

            // Levels 4, 14, 24 and so on play the mid-boss jingle when their wave appears.
            if (quest.Level % 10 == 4)
            {
                SingletonBehaviour<AudioManager>.Instance.PlaySound("jingle_btl_boss_mid_app_01");
            }

            // The battle music is restarted only when it is not already playing, e.g. after a boss
            // theme.
            if (!SingletonBehaviour<AudioManager>.Instance.Playing("bgm_btl_01"))
            {
                SingletonBehaviour<AudioManager>.Instance.PlayMusic("bgm_btl_01");
            }

            if (quest.Current.IsBoss)
            {
                background.IsBoss = true;
            }

            // The new wave's level-up report starts from the player's current level.
            playerStartLevel = SingletonBehaviour<Player.Player>.Instance.Level;
            isRunningBorn = false;
        }

        /// <summary>
        /// ボスを出現させるとき特殊演出。
        /// </summary>
        /// <returns>The boss.</returns>
        /// <param name="musicDelay">Music delay.</param>
        /// <param name="intervalOfJingleAndMusic">Interval of jingle and music.</param>
        private IEnumerator DramaBornBoss(float musicDelay, float intervalOfJingleAndMusic = 1.6f)
        {
            isRunningBorn = true;
            // The countdown is paused for the whole entrance, so staging time does not use up
            // quest time.
            PauseTime();
            weapon.Pause(musicDelay);
            SingletonBehaviour<LockOnManager>.Instance.CanZoomOut = true;

            // The fade length is musicDelay × 60 cast to int, e.g. 3.2 gives 192, the same span as
            // the wait below.
            SingletonBehaviour<AudioManager>.Instance.StopMusic((int)(musicDelay * 60));
            background.IsBoss = true;

            // エフェクトが残らないように今表示されているメッセージを全てクリアする
            MessageQueueClear();

            yield return new WaitForSeconds(musicDelay);
            // The boss wave is created only after the music has faded out.
            enemyCreator.CreateEnemys();

            ResumeTime();
            SingletonBehaviour<LockOnManager>.Instance.CanZoomOut = false;

            FirstEncountBoss();
            // Saved when the boss appears, not when it dies, so an encounter counts even if time
            // runs out.
            SetBossContactLevel();

            SingletonBehaviour<AudioManager>.Instance.PlaySound("jingle_btl_boss_app_01");
            yield return new WaitForSeconds(intervalOfJingleAndMusic);

            // The boss theme starts only after the jingle's interval has passed.
            SingletonBehaviour<AudioManager>.Instance.PlayMusic("bgm_btl_boss_01", 30);
            playerStartLevel = SingletonBehaviour<Player.Player>.Instance.Level;
            isRunningBorn = false;
        }

        /// <summary>
        /// エネミーを撃破する。
        /// </summary>
        /// <returns>The enemy.</returns>
        /// <param name="enemy">Enemy.</param>
        private IEnumerator DieEnemy(Enemy enemy)
        {
            // Blocks TryBornEnemy until the explosion, money and messages are done.
            isRunningDie = true;

            // The enemy is disabled at once so TryDieEnemy skips it from the next frame and
            // HasEnemys counts it as gone.
            enemy.enabled = false;
            enemy.Destroy();

            enemy.Gloss(15);
            //  エネミーに攻撃。
            OnHeroActing.Invoke(enemy, 0);
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_sword_sla_normal_01");
            GameObject slashEffect = slashEffectPool.GetInstance();
            // The slash effect is placed 2 units lower on z than the enemy's centre.
            slashEffect.transform.position = enemy.CenterPosition - new Vector3(0, 0, 2f);
            slashEffect.SetActive(true);

            DamageMessage(enemy);
            yield return new WaitForSeconds(0.25f);

            enemy.gameObject.SetActive(false);
            // The enemy is re-enabled after being deactivated, so the slot is enabled when the
            // creator reactivates it for the next wave.
            enemy.enabled = true;

            // A normal death emits half as many particles as the enemy has pixels, over half its
            // pixel width; a boss death uses the full count.
            ExplosionEnemy(enemy.CenterPosition, enemy.PixelManager.Count / 2, enemy.PixelManager.Width / 2f);
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_ene_dead_01");

            if (quest.Current.IsBoss && enemy.IsBoss)
            {
                background.IsBoss = false;
            }

            Player.Player.Instance.PickUpMoney += enemy.Money;
            // Reports experience and level-ups only once the wave is cleared.
            PlayerLevelUpMessage();
            isRunningDie = false;
        }

        /// <summary>
        /// エネミーを撃破する。
        /// </summary>
        /// <returns>The enemy.</returns>
        /// <param name="enemy">Enemy.</param>
        /// <param name="bossMusicDelay">Boss music delay.</param>
        /// <param name="explosionLatency">Explosion latency.</param>
        private IEnumerator DramaDieBoss(Enemy enemy, float interval, float bossMusicDelay, float bossFlush, float explosionLatency = 0.25f, float heroActionTime = 1.5f)
        {
            // The countdown is paused for the whole death sequence and resumed only at the end,
            // after the level-up jingle and hero action.
            isRunningDie = true;
            PauseTime();
            SingletonBehaviour<LockOnManager>.Instance.CanZoomOut = true;

            // For a flash start of 0.3 this gives 0.3 × (0.3 / 0.01 / 2) = 4.5 seconds, close to
            // the sum of the shrinking waits in the flash loop.
            float bossFlushPeriod = bossFlush * (bossFlush / 0.01f / 2f);
            // With the call from TryDieEnemy the weapon pauses for 2 + 4.5 + 0.25 + 1.5 = 8.25
            // seconds.
            weapon.Pause(bossMusicDelay + bossFlushPeriod + explosionLatency + heroActionTime);

            enemy.enabled = false;
            enemy.Destroy();

            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_ene_freeze_all_01");

            enemy.Gloss(15);
            // Saved before the first yield, so the crush level matches quest.Level from this frame
            // on and the boss is not staged again at this level.
            SetBossCrushLevel();

            SingletonBehaviour<AudioManager>.Instance.StopMusic((int)(bossMusicDelay * 60));
            yield return new WaitForSeconds(bossMusicDelay);

            // Each flash waits a hundredth of a second less than the one before, so the blasts
            // speed up until bossFlush falls to zero or below.
            while (bossFlush > 0)
            {
                SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_ene_attack_blow_02");
                background.Flush(0.1f);
                ExplosionEnemy(enemy.CenterPosition, 10, enemy.PixelManager.Width / 2f);

                yield return new WaitForSeconds(bossFlush);
                bossFlush -= 0.01f;
            }

            //  エネミーに攻撃。
            OnHeroActing.Invoke(enemy, heroActionTime);
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_sword_sla_mighty_01");
            GameObject slashEffect = slashStrongEffectPool.GetInstance();
            slashEffect.transform.position = enemy.CenterPosition - new Vector3(0, 0, 2f);
            slashEffect.SetActive(true);

            DamageMessage(enemy);
            yield return new WaitForSeconds(explosionLatency);

            enemy.gameObject.SetActive(false);
            enemy.enabled = true;

            // The final blast uses the full pixel count, twice the particles of a normal death.
            ExplosionEnemy(enemy.CenterPosition, enemy.PixelManager.Count, enemy.PixelManager.Width / 2f);
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_boss_dead_01");
            
            DestroyBossLog();
            Player.Player.Instance.PickUpMoney += enemy.Money;

            PlayerLevelUpMessage();

            // Waits until the level-up jingle finishes so the hero action and the resumed timer
            // don't overlap it.
            while (SingletonBehaviour<AudioManager>.Instance.Playing("jingle_lv_up_01"))
            {
                yield return null;
            }
            
            yield return new WaitForSeconds(heroActionTime);

            background.IsBoss = false;
            SingletonBehaviour<LockOnManager>.Instance.CanZoomOut = false;

            ResumeTime();

            isRunningDie = false;
        }

        /// <summary>
        /// 出逢った敵で一番レベルが高い敵のレベルを取得する。
        /// 出逢っていない場合は、-1を返す。
        /// </summary>
        /// <returns>The boss level.</returns>
        public int GetBossContactLevel()
        {
            // Returns -1 when no boss encounter has ever been saved.
            int level = SecurePrefs.GetInt("ContactLevel", -1);

            return level;
        }

        /// <summary>
        /// 出逢ったボスのクエストレベルを記録する。
        /// 全てのボスで取得する必要はない。
        /// </summary>
        private void SetBossContactLevel()
        {
            // Stores only a higher level than the saved one, so the value never goes down.
            if (SecurePrefs.GetInt("ContactLevel", -1) < quest.Level)
            {
                SecurePrefs.SetInt("ContactLevel", quest.Level);
            }
        }

        /// <summary>
        /// 撃破した敵で一番レベルが高い敵のレベルを取得する。
        /// 撃破していない場合は、-1を返す。
        /// </summary>
        /// <returns>The boss level.</returns>
        public int GetBossCrushLevel()
        {
            // Returns -1 when no boss has ever been crushed, so any boss party at level 0 or above
            // is staged.
            var level = SecurePrefs.GetInt("CrushLevel", -1);

            return level;
        }

        /// <summary>
        /// 撃破したボスのクエストレベルを記録する。
        /// 全てのボスで取得する必要はない。
        /// </summary>
        private void SetBossCrushLevel()
        {
            // Like SetBossContactLevel, this keeps only the highest quest level reached.
            if(SecurePrefs.GetInt("CrushLevel", -1) < quest.Level)
            {
                SecurePrefs.SetInt("CrushLevel", quest.Level);
            }
        }
        #endregion

        /// <summary>
        /// どれか一つでも敵が存在するかどうかを返す。
        /// </summary>
        /// <returns><c>true</c> if this instance has enemys; otherwise, <c>false</c>.</returns>
        public bool HasEnemys()
        {
            for (int i = 0; i < Enemys.Length; i++)
            {
                if (HasEnemy(i))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 指定したインデックスの敵が存在するかどうかを返す。
        /// </summary>
        /// <returns><c>true</c> if this instance has enemy the specified i; otherwise, <c>false</c>.</returns>
        /// <param name="i">The alpha component.</param>
        public bool HasEnemy(int i)
        {
            // A null slot, an inactive or disabled enemy, or a treasure box all count as no enemy.
            if (Enemys[i] == null) { return false; }
            if (!Enemys[i].isActiveAndEnabled) { return false; }
            if (Enemys[i] as TreasureBox) { return false; }

            return true;
        }

        /// <summary>
        /// エネミーを爆発させる。
        /// </summary>
        /// <param name="position">Position.</param>
        protected void ExplosionEnemy(Vector3 position, int maxParticles, float radius)
        {
            // One particle system is created on first use and reused, so each explosion moves it
            // and emits again.
            if (explosionEffect == null)
            {
                explosionEffect = Instantiate(explosionPrefab).GetComponent<ParticleSystem>();
            }
            ParticleSystem.ShapeModule shape = explosionEffect.shape;
            shape.radius = radius;
            explosionEffect.transform.position = position;
            explosionEffect.Emit(maxParticles);
            cameraShaker.Shake(0.1f);
        }

        /// <summary>
        /// 時間の一時停止。
        /// </summary>
        private void PauseTime()
        {
            // Pause and resume do nothing without a TimeManager.
            if (SingletonBehaviour<TimeManager>.Instance != null)
            {
                SingletonBehaviour<TimeManager>.Instance.Pause();
            }
        }

        /// <summary>
        /// 時間の再開。
        /// </summary>
        private void ResumeTime()
        {
            if (SingletonBehaviour<TimeManager>.Instance != null)
            {
                SingletonBehaviour<TimeManager>.Instance.Resume();
            }
        }

        #region Message
        /// <summary>
        /// ボス初戦闘時のメッセージを取得する。
        /// </summary>
        /// <returns>The boss message.</returns>
        private string GetBossMessage()
        {
            // Only the first enemy slot is checked, so the boss must be created in slot 0 for its
            // line to show.
            for (int i = 0; i < bossName.Length; i++)
            {
                if (Enemys[0].Name.Equals(bossName[i]))
                {
                    return firstEncountBossMessage[i];
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// ボスと初登場した時のみ表示するメッセージ。
        /// </summary>
        private void FirstEncountBoss()
        {
            // Nothing is queued for a boss whose name is not in the list, or when there is no
            // MessageManager.
            if (string.IsNullOrEmpty(GetBossMessage()) || SingletonBehaviour<MessageManager>.Instance == null)
            {
                return;
            }

            SingletonBehaviour<MessageManager>.Instance.Enqueue(GetBossMessage());
            SingletonBehaviour<MessageManager>.Instance.Enqueue("まおう " + Enemys[0].Name + " があらわれた");
        }

        /// <summary>
        /// ダメージを与えたメッセージを送る。
        /// </summary>
        private void DamageMessage(Enemy enemy)
        {
            if (SingletonBehaviour<MessageManager>.Instance == null)
            {
                return;
            }

            // The damage shown comes from the player's attack against the enemy's level, not from
            // the enemy's remaining life.
            SingletonBehaviour<MessageManager>.Instance.Enqueue(enemy.Name + "に" + SingletonBehaviour<MessageManager>.Instance.ConvertToFullWidth(SingletonBehaviour<Player.Player>.Instance.AttackDamage(enemy.Level)) + "のダメージをあたえた！");
        }

        /// <summary>
        /// エネミーが消えたメッセージを送る。
        /// </summary>
        private void DestroyBossLog()
        {
            if (SingletonBehaviour<MessageManager>.Instance == null)
            {
                return;
            }

            // Uses the name in slot 0, as GetBossMessage does, not the enemy that was passed to
            // the death sequence.
            SingletonBehaviour<MessageManager>.Instance.Enqueue(Enemys[0].Name + " をたおした！");
        }

        /// <summary>
        /// 経験値を得たメッセージを送る。
        /// </summary>
        private void GetExperienceMessage()
        {
            if (SingletonBehaviour<MessageManager>.Instance == null)
            {
                return;
            }

            SingletonBehaviour<MessageManager>.Instance.Enqueue("けいけんち" + SingletonBehaviour<MessageManager>.Instance.ConvertToFullWidth(experience) + "をかくとく！");
        }

        /// <summary>
        /// 勇者がレベルアップしたメッセージを送る。
        /// </summary>
        private void PlayerLevelUpMessage()
        {
            // Nothing is reported or paid while a real enemy remains, so experience builds up over
            // the whole wave.
            if (HasEnemys())
            {
                return;
            }

            if (SingletonBehaviour<MessageManager>.Instance == null)
            {
                return;
            }

            // The experience message is queued before Reward because Reward zeroes the amount it
            // shows.
            GetExperienceMessage();
            Reward();

            // Compares with the level saved when the wave spawned, e.g. 5 then 7 reports a gain of
            // 2.
            if (playerStartLevel < Player.Player.Instance.Level)
            {
                SingletonBehaviour<MessageManager>.Instance.Enqueue("ゆうしゃはレベルが上がった！");
                SingletonBehaviour<MessageManager>.Instance.Enqueue("レベルが" + SingletonBehaviour<MessageManager>.Instance.ConvertToFullWidth(SingletonBehaviour<Player.Player>.Instance.Level - playerStartLevel) + "あがった！");
            }
        }

        /// <summary>
        /// 勇者が帰宅したメッセージを送る。
        /// </summary>
        private void BackHomeMessage()
        {
            if (SingletonBehaviour<MessageManager>.Instance == null)
            {
                return;
            }

            // This message is queued by Update just before End.
            SingletonBehaviour<MessageManager>.Instance.Enqueue("よるになったため ゆうしゃはかえった");

        }

        /// <summary>
        /// メッセージ待ちのキューを空にする。
        /// </summary>
        protected void MessageQueueClear()
        {
            // Without a MessageManager there is no queue to clear.
            if (SingletonBehaviour<MessageManager>.Instance == null)
            {
                return;
            }

            SingletonBehaviour<MessageManager>.Instance.QueueClear();
        }
        #endregion
    }
}
