/*
 * Runs the ending battle, a single boss whose remaining life paces the staff credits. Awake
 * registers this object as the QuestManager instance and loads the EndingGui scene additively.
 * Start plays the boss entrance, then runs Credit alongside a loop that copies the boss's Life /
 * Health ratio into background.T every frame. Credit queues groups of credit lines as that ratio
 * falls past fixed thresholds, and at 0 plays the defeat sequence, destroys this object and calls
 * End. Update recharges the quest timer whenever it stops.
 */
using Metal.Zoom;
using Metal.Gui;
using Metal.Enemys;
using Metal.Audio;
using Metal.Time;
using Metal.Security;
using Metal.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

namespace Metal.Quest
{
    public class EndingQuestManager : QuestManager
    {
        /// <summary>
        /// 実行中なのか取得する
        /// </summary>
        public static bool Running
        {
            get
            {
                // True only while the saved CrushLevel is exactly 349 and no CrushHero key exists;
                // DramaDieBoss writes CrushHero, so this turns false once the boss dies.
                return SecurePrefs.GetInt("CrushLevel", -1) == 349 && !SecurePrefs.HasKey("CrushHero");
            }
        }

        /// <summary>
        /// ボスとの遭遇演出
        /// </summary>
        /// <param name="musicDelay">ジングルが終了するまでの時間</param>
        /// <param name="intervalOfJingleAndMusic">ジングルと曲の間隔</param>
        protected IEnumerator DramaBornBoss(float musicDelay, float intervalOfJingleAndMusic = 1.6f)
        {
            // The weapon is paused for the whole wait and zoom-out is allowed only during the
            // intro; IsBoss false keeps the boss background faded out.
            this.weapon.Pause(musicDelay);
            LockOnManager.Instance.CanZoomOut = true;
            this.background.IsBoss = false;
            this.MessageQueueClear();

            yield return new WaitForSeconds(musicDelay);
            // Creates the enemy from the current quest's first entry and activates it with its
            // MeshRenderer off; Start and Credit read Enemys[0] only after this coroutine
            // finishes.
            this.enemyCreator.CreateEnemy(QuestManager.Instance.quest.Current.enemyInformations[0], 0, null, true);
            this.Enemys[0].MeshRenderer.enabled = false;
            this.Enemys[0].gameObject.SetActive(true);
            this.Enemys[0].enabled = true;

            AudioManager.Instance.PlaySound("jingle_btl_boss_mid_app_01");
            AudioManager.Instance.PlayMusic("bgm_btl_01", 30);

            LockOnManager.Instance.CanZoomOut = false;
        }

        /// <summary>
        /// ボス敵を倒した時の演出
        /// </summary>
        /// <param name="enemy">敵インスタンス</param>
        /// <param name="interval">ボスが遊びやすいように間隔</param>
        /// <param name="bossMusicDelay">ボスのフェードアウトが終了するまでの時間</param>
        /// <param name="bossFlush">ボス爆発の時間</param>
        /// <param name="explosionLatency">爆発遅延</param>
        /// <param name="heroActionTime">勇者の動作を待つ時間</param>
        /// <param name="endInterval">お金が加算された後に進むまで</param>
        private IEnumerator DramaDieBoss(Enemy enemy, float interval, float bossMusicDelay, float bossFlush, float explosionLatency = 0.25f, float heroActionTime = 1.5f, float endInterval = 2f)
        {
            LockOnManager.Instance.CanZoomOut = true;

            // Estimates the explosion loop below, whose waits shrink by 0.01 each time: with
            // bossFlush 0.3 this gives 0.3 × (0.3 / 0.01 / 2) = 4.5 seconds, close to the loop's
            // actual sum of about 4.65.
            float bossDestroyPeriod = bossFlush * (bossFlush / 0.01f / 2);
            // The pause covers the music fade, explosions, latency, hero action and end interval;
            // with Credit's arguments 2 + 4.5 + 0.25 + 1.5 + 2 = 10.25 seconds.
            weapon.Pause(bossMusicDelay + bossDestroyPeriod + explosionLatency + heroActionTime + endInterval);

            enemy.enabled = false;
            enemy.Destroy();

            // Saved before any waiting; writing CrushHero also makes Running false.
            SecurePrefs.SetInt("CrushHero", 1);
            SecurePrefs.SetInt("AchieveLevel", 350);

            // Passes bossMusicDelay scaled by 60, which is 120 for the 2-second delay Credit uses.
            AudioManager.Instance.StopMusic((int)(bossMusicDelay * 60.0f));
            yield return new WaitForSeconds(bossMusicDelay);

            // Each pass plays a sound, flashes the background for 0.1 seconds and spawns
            // explosions around the enemy's center, then waits bossFlush, which shrinks by 0.01
            // until it is no longer positive.
            while (bossFlush > 0)
            {
                AudioManager.Instance.PlaySound("se_btl_ene_attack_blow_02");
                this.background.Flush(0.1f);
                ExplosionEnemy(enemy.CenterPosition, 10, enemy.PixelManager.Width / 2f);

                yield return new WaitForSeconds(bossFlush);
                bossFlush -= 0.01f;
            }

            AudioManager.Instance.PlaySound("se_btl_ene_freeze_all_01");
            enemy.Gloss(30);

            // The enemy's money is credited to the player after the explosions end.
            Metal.Player.Player.Instance.PickUpMoney += enemy.Money;

            yield return new WaitForSeconds(endInterval);

            LockOnManager.Instance.CanZoomOut = false;
        }

        /// <summary>
        /// メッセージを送る
        /// </summary>
        /// <param name="message">綴る英単語</param>
        private void Message(string message)
        {
            // Drops the line when no MessageManager instance exists.
            if (MessageManager.Instance == null)
            {
                return;
            }

            MessageManager.Instance.Enqueue(message);
        }

        private void Awake()
        {
            // Makes this object the instance behind QuestManager.Instance, which DramaBornBoss
            // reads for the quest data.
            SingletonBehaviour<QuestManager>.Instance = this;

            SceneManager.LoadScene("EndingGui", LoadSceneMode.Additive);
        }

        private IEnumerator Credit()
        {
            // Each WaitUntil rechecks the ratio every frame; 1.00 passes at full life, so the
            // title is queued at once. A hit that drops the ratio past several thresholds releases
            // those groups back to back.
            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 1.00f);
            Message("\t\t\t\tスタッフロール");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.98f);
            Message("プロジェクトマネージャー\tやまもと いちろう");
            Message("ディレクター\t\t\t\tかわかみ じろう");
            Message("プランナー\t\t\t\t\tもりした さぶろう");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.90f);
            Message("バトルプログラマー\t\t\tはやせ しろう");
            Message("ＵＩプログラマー\t\t\tいけがみ ごろう");
            Message("デザイナー\t\t\t\t\tさくらい はなこ");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.80f);
            Message("アドバイザー\t\t\t\tあおやま けんた");
            Message("アドバイザー\t\t\t\tほしの しょうた");
            Message("アドバイザー\t\t\t\tみどりかわ だいき");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.70f);
            Message("アドバイザー\t\t\t\tすぎもと はると");
            Message("アドバイザー\t\t\t\tあさくら こうじ");
            Message("アドバイザー\t\t\t\tゆきむら そうた");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.60f);
            Message("サウンド\t\t\tかぶしきがいしゃ ダミーサウンド");
            Message("\t\t\t\t\t\t\tおかもと れん");
            Message("\t\t\t\t\t\t\tいしだ みお");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.50f);
            Message("\t\t\tデバッグきょうりょく");
            Message("ふるかわ ひなた\t\t\tしらいし あおい");
            Message("にしの かいと\t\t\tまえだ ゆい");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.45f);
            Message("きたむら はやと\t\t\tたけうち めい");
            Message("いのうえ りょう\t\t\tのむら さくら");
            Message("あらき しゅん\t\tおのでら みく");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.40f);
            Message("ひらの とうま\t\t\tこばやし あかり");
            Message("すがわら そら\t\t\t\tもちづき ねね");
            Message("うめだ ゆうま\t\t\tしまだ ひかり");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.35f);
            Message("\t\t\tスペシャルサンクス");
            Message("かねこ たいが\t\tつじ ゆずき");
            Message("まつもと けい\t\t\tおおの なぎさ");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.30f);
            Message("さかい いつき\t\t\tひがし まなと");
            Message("ほんだ ゆきと");
            Message("サンプルスタジオ プロマネ塾のみなさん");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.25f);
            Message("かぶしきがいしゃ ＥＸＡＭＰＬＥ");
            Message("\t\t\t\t\t\t\tやぎ たくみ");
            Message("\t\t\t\t\t\t\tくりた しおん");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.20f);
            // Pending lines are discarded before this one is queued.
            MessageManager.Instance.QueueClear();
            Message("プロデューサー\t\t\t\tながお しんじ");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.10f);
            Message("\t\t\tＰｒｅｓｅｎｔｅｄ　ｂｙ");
            Message("\tＳＡＭＰＬＥ　ＳＴＵＤＩＯ");

            yield return
                new WaitUntil(() => Enemys[0].Life / Enemys[0].Health <= 0.00f);
            Message("ゆうしゃをたおした");

            // Runs the defeat sequence with an interval of 2, a 2-second music fade and explosion
            // waits starting at 0.3 seconds.
            yield return DramaDieBoss(this.Enemys[0], 2.0f, 2.0f, 0.3f);

            // Unity defers Destroy to the end of the frame, so End still runs on this object.
            Destroy(this.gameObject);
            End();
        }

        private IEnumerator Start()
        {
            yield return DramaBornBoss(3.2f, 1.6f);

            // Credit starts only after the entrance, once Enemys[0] exists.
            StartCoroutine(Credit());

            // Runs until Destroy removes this object.
            while (true)
            {
                // Example: Life 300 of Health 600 sets T to 0.5, and Background derives each
                // layer's alpha from 0.5 through that layer's ratio range.
                background.T = Enemys[0].Life / Enemys[0].Health;
                yield return null;
            }
        }

        private void Update()
        {
            if (TimeManager.Instance.Timer.IsStop)
            {
                // Recharges to TimeManager.LIMIT each time the timer stops.
                TimeManager.Instance.Timer.Charge(TimeManager.LIMIT);
            }
        }
    }
}
