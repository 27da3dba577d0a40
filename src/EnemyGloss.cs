/*
 * Drives a gloss sweep on a child mesh. SetTexture fits the mesh to an enemy texture and sets the
 * shader value `_t` to -1, then Gloss raises `_t` once per frame.
 */
using System.Collections;
using UnityEngine;

public class EnemyGloss : MonoBehaviour
{
	[SerializeField]
	private MeshRenderer mesh;

	private void Awake()
	{
		mesh.sortingLayerName = "EnemyGloss";
	}

	public void SetTexture(Texture2D texture)
	{
		mesh.material.SetTexture("_MainTex", texture);
		mesh.material.SetFloat("_t", -1);
		mesh.transform.localPosition = new Vector3(0, texture.height / 2f, -1);
		mesh.transform.localScale = new Vector3(texture.width, texture.height, 1);
	}

	public void Gloss(int frame)
	{
		StartCoroutine(AnimationGloss(frame));
	}

	private IEnumerator AnimationGloss(int frame)
	{
		// `_t` rises by 2/frame from -1, one step each frame; for example, frame 4 sets -1, -0.5,
		// 0 and 0.5.
		float delta = 2f / frame;
		float t = -1;
		while (frame > 0) {
			mesh.material.SetFloat("_t", t);
			t += delta;
			frame--;
			yield return null;
		}
	}
}
