/*
 * Loads Player.csv from the persistent data path into a string table and parses weapon stats from
 * it on each call. Row 0 is power, row 1 rapid, and rows 2 and 3 are scale x and y. Weapon getters
 * read column level + 1. Option getters map the option level onto a weapon column and multiply by
 * a factor interpolated over the option level range. LoadData must run before any getter.
 */
using Metal.Data;
using UnityEngine;

namespace Metal.Player
{
    public static class WeaponParameter
    {
        private static string[,] data = null;

        public static void LoadData()
        {
            data = CsvParser.Load(Application.persistentDataPath + "/Parameter/Player.csv");
        }

        public static float GetPower(int level)
        {
            // Beyond the table, power grows by 10 per level from the last column. Level MAX−1
            // reads column MAX, level MAX gives that value plus 10, and level MAX+1 gives plus 20.
            if (level > Const.WEAPON_POWER_LEVEL_MAX - 1)
            {
                return float.Parse(data[0, Const.WEAPON_POWER_LEVEL_MAX]) + 10 * (level - (Const.WEAPON_POWER_LEVEL_MAX - 1));
            }
            return float.Parse(data[0, level + 1]);
        }

        public static float GetRapid(int level)
        {
            return float.Parse(data[1, level + 1]);
        }

        public static float GetScaleX(int level)
        {
            return float.Parse(data[2, level + 1]);
        }

        public static float GetScaleY(int level)
        {
            return float.Parse(data[3, level + 1]);
        }

        public static float GetOptionPower(int level)
        {
            // The rate is level / (OPTION_LEVEL_MAX − 1), clamped to 0..1. With a
            // WEAPON_POWER_LEVEL_MAX of 11 and a rate of 0.5, the column is floor(6) = 6 and the
            // factor is 0.55.
            float rate = Mathf.InverseLerp(0, Const.OPTION_LEVEL_MAX - 1, level);
            int optionLevel = Mathf.FloorToInt(Mathf.Lerp(1, Const.WEAPON_POWER_LEVEL_MAX, rate));
            float medium = Mathf.Lerp(0.3f, 0.8f, rate);
            if (optionLevel > Const.WEAPON_POWER_LEVEL_MAX)
            {
                return float.Parse(data[0, Const.WEAPON_POWER_LEVEL_MAX]) + 5 * (optionLevel - Const.WEAPON_POWER_LEVEL_MAX) * medium;
            }

            return float.Parse(data[0, optionLevel]) * medium;
        }

        public static float GetOptionRapid(int level)
        {
            float rate = Mathf.InverseLerp(0, Const.OPTION_LEVEL_MAX - 1, level);
            int optionLevel = Mathf.FloorToInt(Mathf.Lerp(1, Const.WEAPON_RAPID_LEVEL_MAX, rate));
            // The multiplier runs from 2 at the lowest option level to 10 at the highest, so an
            // option's interval is that many times the weapon's interval in the same column.
            float high = Mathf.Lerp(2.0f, 10.0f, rate);
            return float.Parse(data[1, optionLevel]) * high;
        }

        public static float GetOptionScaleX(int level)
        {
            float rate = Mathf.InverseLerp(0, Const.OPTION_LEVEL_MAX - 1, level);
            int optionSize = Mathf.FloorToInt(Mathf.Lerp(1, Const.WEAPON_SIZE_LEVEL_MAX, rate));
            // The factor runs from 0.7 to 0.8, so option bullets are slightly smaller than the
            // weapon's brush in the same column.
            float medium = Mathf.Lerp(0.7f, 0.8f, rate);
            return float.Parse(data[2, optionSize]) * medium;
        }

        public static float GetOptionScaleY(int level)
        {
            float rate = Mathf.InverseLerp(0, Const.OPTION_LEVEL_MAX - 1, level);
            int optionSize = Mathf.FloorToInt(Mathf.Lerp(1, Const.WEAPON_SIZE_LEVEL_MAX, rate));
            float medium = Mathf.Lerp(0.7f, 0.8f, rate);
            return float.Parse(data[3, optionSize]) * medium;
        }
    }
}
