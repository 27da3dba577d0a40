/*
 * On scene start, registers a player when none is stored, posts quest progress, and shows the rank
 * in rankingInfo with a "位" suffix.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using Metal.Gui;

namespace Metal.Network.Server
{
	public class HomeConnect : MonoBehaviour
	{
		[SerializeField]
		private UpdateArrivalQuest arrivalQuest;

		[SerializeField]
		private RequestPlayerId playerId = null;

		[SerializeField]
		private Text rankingInfo = null;

		private IEnumerator Start()
		{
			// 初回アクセスの時の処理.
			if(arrivalQuest.PlayerId == 0)
			{
				yield return playerId.Post(5f);
			}

			yield return arrivalQuest.Post(5f);

			// The stored rank is overwritten only when the post fully succeeded; otherwise the
			// previously stored UserRank is shown.
			if(!arrivalQuest.IsTimeOut && !arrivalQuest.IsResponceError && !arrivalQuest.HasErrorCode)
			{
				arrivalQuest.UserRank = arrivalQuest.rank;
			}
			
			rankingInfo.text = arrivalQuest.UserRank + "位";
		}
	}
}
