/*
 * Holds the player's persistent progress (level, money and floors in SecurePrefs) and the
 * run-local picked-up money and experience, and registers itself as the singleton in Awake. The
 * Experience setter turns every 100 points into levels, raises OnLevelUp and plays a jingle. Both
 * money values are clamped to PLAYER_MONEY_MAX.
 */
using System;
using Metal.Audio;
using Metal.Security;
using UnityEngine;

namespace Metal.Player
{

    /**
     * プレイヤークラス. 
     */
    public class Player : SingletonBehaviour<Player>
    {

		/**
		 * レベルアップ時のイベント. 
		 */
        public event Action OnLevelUp = () => { };

        /// <summary>
        /// Kept in memory only, unlike Money, which is written to SecurePrefs on every set.
        /// </summary>
        private int pickUpMoney = 0;

        /// <summary>
        /// Remainder toward the next level, reduced modulo 100 whenever a set crosses 100.
        /// </summary>
        private int experience = 0;


        /**
		 * レベルプロパティ. 
		 * @return  レベル
		 */
        public int Level {
            get
            {
                // Falls back to 1 when no level has been saved.
                return SecurePrefs.GetInt(Const.KEY_PLAYER_LEVEL, 1);
            }
            private set
            {
                SecurePrefs.SetInt(Const.KEY_PLAYER_LEVEL, value);
            }
        }

        public int Money {
            get
            {
                return SecurePrefs.GetInt(Const.KEY_PLAYER_MONEY, 0);
            }
            set
            {
                // At or above the cap, the cap is stored and no coin sound plays.
                if (value >= Const.PLAYER_MONEY_MAX)
                {
                    SecurePrefs.SetInt(Const.KEY_PLAYER_MONEY, Const.PLAYER_MONEY_MAX);
                    return;
                }
                SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_coin_get_01");
                SecurePrefs.SetInt(Const.KEY_PLAYER_MONEY, value);
            }
        }

        public int ArrivalFloor {
            get
            {
                return SecurePrefs.GetInt(Const.KEY_ARRIVAL_FLOOR, 0);
            }
            set
            {
                SecurePrefs.SetInt(Const.KEY_ARRIVAL_FLOOR, value);
            }
        }

        public int MaximumArrivalFloor {
            get
            {
                return SecurePrefs.GetInt(Const.KEY_MAXIMUM_ARRIVAL_FLOOR, 0);
            }
            set
            {
                // Only ever grows: with 12 stored, setting 9 leaves 12 in place.
                if (value > SecurePrefs.GetInt(Const.KEY_MAXIMUM_ARRIVAL_FLOOR, 0)) SecurePrefs.SetInt(Const.KEY_MAXIMUM_ARRIVAL_FLOOR, value);
            }
        }

        public int PickUpMoney {
            get
            {
                return pickUpMoney;
            }
            set
            {
                // The sound plays on any increase, including one that is then clamped to the cap.
                if (pickUpMoney < value)
                {
                    SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_coin_get_01");
                }
                if (value > Const.PLAYER_MONEY_MAX)
                {
                    pickUpMoney = Const.PLAYER_MONEY_MAX;
                    return;
                }
                pickUpMoney = value;
            }
        }

        public int Experience {
            get
            {
                return experience;
            }
            set
            {
                experience = value;
                // For example, 40 stored plus 230 added gives 270, so gain is 2, 70 remains and
                // Level rises by 2. Values below 100, including negatives, are stored as they are.
                int gain = experience / 100;
                if (gain > 0)
                {
                    experience = experience % 100;
                    Level += gain;
                    // Invoked once per set, however many levels were gained; the empty default
                    // handler means there is no null check.
                    OnLevelUp();
                    SingletonBehaviour<AudioManager>.Instance.PlaySound("jingle_lv_up_01");
                }
            }
        }


        /**
		 * 初期化. 
		 */
        private void Awake()
        {
            Instance = this;
        }

        public int AttackDamage(int level)
        {
            // Damage is ceil((Level − level + 5) × r) with r in [0.8, 1.25]. At Level 10 against
            // level 7 that is 8 × r, between 6.4 and 10, so 7 to 10. It is zero or less once the
            // target's level is 5 or more above the player's.
            return Mathf.CeilToInt((Level - level + 5) * UnityEngine.Random.Range(0.8f, 1.25f));
        }
    }
}
