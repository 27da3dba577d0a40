/*
 * Turns a table of enemy parties into a looping floor-by-floor quest and tracks how far the player
 * has got in it. Partys loads one party per CSV row the first time it is read, and the row count
 * becomes the length of one floor. Floor and FloorLevel are restored once from the saved
 * AchieveLevel, then only Next moves them, and Level folds both into one running number. Next
 * wraps FloorLevel back to zero at the end of a floor, moves to the next floor, then raises OnNext
 * and stores Level on the player. Party answers whether its first member is a boss, using the
 * enemy table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Metal.Data;
using Metal.Enemys;
using Metal.Network;
using Metal.Network.Social;
using Metal.Player;
using Metal.Scene;
using Metal.Security;
using Metal.Zoom;
namespace Metal.Quest
{
    /// <summary>
    /// クエスト挑戦情報
    /// </summary>
    [Serializable]
    public class Quest
    {
        /// <summary>
        /// 階層ごとのパーティ情報。
        /// </summary>
        [SerializeField]
        private Party[] partys;

        /// <summary>
        /// パーティを取得する。
        /// </summary>
        /// <value>The partys.</value>
        public Party[] Partys
        {
            get
            {
                // The file is read only when the serialized array is null or empty, so an array
                // already filled in the inspector is returned as is and the CSV is never touched.
                if (partys == null || partys.Length <= 0)
                {
                    var csv = CsvParser.Load(Application.persistentDataPath + "/Parameter/Quest.csv");
                    // Each CSV row becomes one Party, and the row index is the step within a
                    // floor, so the row count sets the floor length that Level, Floor and
                    // FloorLevel divide and multiply by.
                    partys = new Party[csv.GetLength(0)];
                    for (int i = 0; i < partys.Length; i++)
                    {
                        var ids = new List<string>();
                        var levels = new List<int>();
                        // Columns 1, 3, 5, 7 and 9 hold enemy ids and the column right after each
                        // holds that enemy's level, giving at most five members per party.
                        var Indexs = new[] { 1, 3, 5, 7, 9 };
                        foreach (var j in Indexs)
                        {
                            // A pair is kept only when both its id cell and its level cell are
                            // non-empty, so a row with only columns 1–2 and 5–6 filled yields a
                            // two-member party.
                            if (csv[i, j] != string.Empty && csv[i, j + 1] != string.Empty)
                            {
                                ids.Add(csv[i, j]);
                                // int.Parse throws a FormatException on a non-numeric level cell,
                                // which aborts the whole load.
                                levels.Add(int.Parse(csv[i, j + 1]));
                            }
                        }
                        partys[i] = new Party();
                        partys[i].enemyInformations = new Party.EnemyRegister[ids.Count];
                        for (int j = 0; j < partys[i].enemyInformations.Length; j++)
                        {
                            partys[i].enemyInformations[j] = new Party.EnemyRegister();
                            partys[i].enemyInformations[j].id = ids[j];
                            partys[i].enemyInformations[j].level = levels[j];
                        }
                        // Columns 11 and 12 must be present and hold floats in every row, even
                        // rows with no enemies, or the parse throws.
                        partys[i].treasureBoxPercent = float.Parse(csv[i, 11]);
                        partys[i].happeningPercent = float.Parse(csv[i, 12]);
                    }
                }
                return partys;
            }
        }

        /// <summary>
        /// クエストの始まりから通算した現在挑戦しているクエストのレベルを算出する。
        /// </summary>
        /// <value>The level.</value>
        public int Level
        {
            get
            {
                // For example, with 12 rows per floor, Floor 2 and FloorLevel 6 give 6 + 2 × 12 =
                // 30.
                return FloorLevel + (Floor * Partys.Length);
            }
        }

        /// <summary>
        /// 次のクエストに進んだときに呼び出されるコールバック。
        /// </summary>
        public event Action OnNext = () => { };

        /// <summary>
        /// 道中で最高に到達したクエストのレベルを算出する。
        /// </summary>
        /// <value>The level.</value>
        public int AchieveLevel
        {
            get
            {
                // Stored through SecurePrefs so it outlives the session; 0 is returned when the
                // key has never been written.
                return SecurePrefs.GetInt("AchieveLevel", 0);
            }
            set
            {
                SecurePrefs.SetInt("AchieveLevel", value);
            }
        }

        /// <summary>
        /// 階層を取得する。
        /// </summary>
        /// <value>The Floor.</value>
        public int Floor
        {
            get
            {
                // -1 marks "not yet restored"; the first read derives the floor from the saved
                // AchieveLevel, and after that only Next changes it.
                if (floor < 0)
                {
                    // With 12 rows per floor and AchieveLevel 30, the quest resumes on floor 30 /
                    // 12 = 2.
                    floor = AchieveLevel / Partys.Length;
                }
                return floor;
            }
        }

        /// <summary>
        /// 階層。
        /// </summary>
        private int floor = -1;

        /// <summary>
        /// 階層での進行度を取得する。
        /// </summary>
        /// <value>The FloorLevel.</value>
        public int FloorLevel
        {
            get
            {
                if (floorLevel < 0)
                {
                    // With 12 rows per floor and AchieveLevel 30, progress within the floor
                    // resumes at 30 % 12 = 6, so Level recomputes to 30.
                    floorLevel = AchieveLevel % Partys.Length;
                }
                return floorLevel;
            }
        }

        /// <summary>
        /// 階層での進行度。
        /// </summary>
        private int floorLevel = -1;

        /// <summary>
        /// ボスのレベルを取得する。
        /// </summary>
        /// <value>The boss level.</value>
        public int BossLevel
        {
            get
            {
                // The boss is taken to be the first member of the last row, so this throws if that
                // row has no enemies.
                return Partys[Partys.Length - 1].enemyInformations[0].level;
            }
        }

        /// <summary>
        /// 現在進行形のメンバーを取得する。
        /// </summary>
        /// <value>The current.</value>
        public Party Current
        {
            get
            {
                // FloorLevel stays in 0 to Partys.Length − 1 because Next wraps it, so this index
                // stays in range.
                return Partys[FloorLevel];
            }
        }

        /// <summary>
        /// 次のクエストに進む。
        /// </summary>
        public void Next()
        {
            // Reading FloorLevel and Floor restores them from the save before they are
            // incremented.
            floorLevel = FloorLevel + 1;
            // With 12 rows, moving from FloorLevel 11 gives 12, which wraps to 0 and advances the
            // floor by one.
            if (floorLevel >= Partys.Length)
            {
                floorLevel = 0;
                floor = Floor + 1;
            }

            // Listeners run after both counters have moved, so Level and Current already describe
            // the new step when they are called.
            OnNext();
            SingletonBehaviour<Player.Player>.Instance.ArrivalFloor = Level;
        }

        /// <summary>
        /// クエストの各レベルでのパーティ情報。
        /// </summary>
        [Serializable]
        public class Party
        {
            /// <summary>
            /// メンバー情報
            /// </summary>
            [SerializeField]
            public EnemyRegister[] enemyInformations;

            /// <summary>
            /// 戦うパーティにボスを含んでいるかどうかを取得する。
            /// </summary>
            /// <value><c>true</c> if this instance is boss; otherwise, <c>false</c>.</value>
            public bool IsBoss
            {
                get
                {
                    // An empty party never counts as a boss, and otherwise only its first member
                    // is checked.
                    if (enemyInformations.Length <= 0) { return false; }
                    int index = Enemy.SearchTableIndex(enemyInformations[0].id);
                    // The first member's id is looked up in the shared enemy table, and the boss
                    // column is parsed as a boolean.
                    return BoolParser.Parse(Enemy.Table[index, (int)Enemy.TableItem.IsBoss]);
                }
            }

            /// <summary>
            /// 戦闘真っただ中のパーティを取得する。
            /// </summary>
            /// <value>The middle.</value>
            public string Current
            {
                get
                {
                    // Returns the first member's id and throws for an empty party, unlike IsBoss.
                    return enemyInformations[0].id.ToString();
                }
            }

            /// <summary>
            /// 宝箱初期化時に使用。
            /// 出現確率。
            /// </summary>
            [SerializeField]
            public float treasureBoxPercent;

            /// <summary>
            /// 突発イベント初期化時に使用。
            /// 出現確率。
            /// </summary>
            [SerializeField]
            public float happeningPercent;

            /// <summary>
            /// パーティメンバーの情報。
            /// </summary>
            [Serializable]
            public class EnemyRegister
            {
                /// <summary>
                /// 敵のID。
                /// </summary>
                [SerializeField]
                public string id;

                /// <summary>
                /// 敵のレベル。
                /// </summary>
                [SerializeField]
                public int level;
            }
        }
    }
}
