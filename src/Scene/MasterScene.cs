/*
 * At start, caps the frame rate at 60 and loads the Quest and Gui scenes on top of the current
 * scene.
 */
namespace Metal.Scene
{
	using UnityEngine;
	using UnityEngine.SceneManagement;

	public class MasterScene : MonoBehaviour
	{
		private void Start()
		{
			Application.targetFrameRate = 60;
			SceneManager.LoadScene("Quest", LoadSceneMode.Additive);
			SceneManager.LoadScene("Gui", LoadSceneMode.Additive);
		}
	}
}
