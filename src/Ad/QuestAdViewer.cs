/*
 * Shows the quest screen's top banner on Start by registering it and then showing it, and removes
 * it through Advertiser.Delete when the object is destroyed.
 */
using UnityEngine;

namespace Metal.Ad
{
	public class QuestAdViewer : MonoBehaviour
	{
		private void Start()
		{
			QuestSceneAd();
		}

		private void OnDestroy()
		{
			Advertiser.Delete(Advertiser.QUEST_UPPER_SMALL);
		}

		//クエスト画面のバナー広告
		private void QuestSceneAd()
		{
			Advertiser.Register(Advertiser.QUEST_UPPER_SMALL, Advertiser.AdType.Normal, AMoAdUnityPlugin.VerticalAlign.TOP, AMoAdUnityPlugin.RotateTransition.ROTATE_RIGHT);

			Advertiser.Show(Advertiser.QUEST_UPPER_SMALL);
		}
	}
}
