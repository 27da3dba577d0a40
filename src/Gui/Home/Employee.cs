/*
 * Base for shop items. All items share one cost table, loaded lazily from a CSV under the
 * persistent data path. Each frame Update calls the item's CanBuy, so its button and labels follow
 * the player's gold. Subclasses read prices through LoadCost and give them to the shop through
 * GetCost.
 */
using UnityEngine;
using Metal.Audio;
using Metal.Data;
using Metal.Player;

namespace Metal.Gui.Home {
    public abstract class Employee : MonoBehaviour {

        private static string[,] data = null;

        public static string[,] Data {

            get {
                if (data == null) {
                    data = CsvParser.Load(Application.persistentDataPath + "/Parameter/Shop.csv");
                }
                return data;
            }
        }


        protected virtual void Update() {
            CanBuy();
        }


        /// <summary>
        /// Rereads the file every time it is called, replacing the cache that Data would otherwise
        /// keep.
        /// </summary>
        public static void LoadCsv() {
            data = CsvParser.Load(Application.persistentDataPath + "/Parameter/Shop.csv");
        }


        /// <summary>
        /// Reads row costType, column level + 1. An empty cell yields int.MaxValue, so the item
        /// never looks affordable. Otherwise the text is parsed as a float and rounded, so "1049.6"
        /// gives 1050.
        /// </summary>
        protected static int LoadCost(int costType, int level) {

            if (string.IsNullOrEmpty(Data[costType, level + 1])) {
                return int.MaxValue;
            }

            float cost = float.Parse(Data[costType, level + 1]);

            return Mathf.RoundToInt(cost);
        }


        protected enum CostType {
            Power,   // ちから
            Rapid,
            Wide,
            Option,  // ようせい
            Follow   // 追跡
        }


        public abstract void Upgrade();

        public abstract void ItemCharging();

        protected abstract void CanBuy();

        protected abstract void ResetParameter();

        protected abstract bool IsFull();

        protected abstract bool IsCharged();

        public abstract int GetCost();
    }
}
