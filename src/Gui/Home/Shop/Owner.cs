/*
 * Routes shop button presses by array index to one Employee, calling either its money upgrade or
 * its paid charge.
 */
using UnityEngine;

namespace Metal.Gui.Home.Shop
{
    /// <summary>
    /// アップグレード管理クラス
    /// </summary>
    public class Owner : MonoBehaviour
    {
        [SerializeField]
        private Employee[] emplpyee;

        /// <summary>
        /// number must be a valid index into emplpyee, and the same index picks the same item for
        /// both calls.
        /// </summary>
        public void Upgrade(int number)
        {
            emplpyee[number].Upgrade();
        }
        public void ItemCharging(int number)
        {
            
            emplpyee[number].ItemCharging();
            Debug.Log("isFinish");
            
        }
    }
}
