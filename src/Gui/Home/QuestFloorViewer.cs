using UnityEngine;
using UnityEngine.UI;
using Metal.Animation;
using Metal.Player;
using Metal.Scene;

namespace Metal.Gui.Home {
	/// <summary>
	/// Shows the deepest floor reached on the home screen.
	/// </summary>
	public class QuestFloorViewer : MonoBehaviour{

        [SerializeField]
        private Text questFloor;


        private void Start(){
            // Offers the current arrival floor as the maximum; the setter keeps a higher record.
            Metal.Player.Player.Instance.MaximumArrivalFloor = Metal.Player.Player.Instance.ArrivalFloor;
            this.questFloor.text = Metal.Player.Player.Instance.MaximumArrivalFloor.ToString();
        }
    }
}
