/*
 * Coroutines for one-shot emphasis effects on UI Graphics and TextMeshes. After an optional delay
 * the target shrinks from scaleMax to scaleMin over period seconds while its alpha rises; in
 * MovePlay it also slides its local Y between two values. Each effect ends by snapping to its
 * final scale and value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Metal.Animation
{
	public static class GraphicEmphasis
	{
		// GUI用の強調アニメーション.
		public static IEnumerator Play(Graphic graphic, float scaleMin = 1.0f, float scaleMax = 2.0f, float alphaMin = 0f, float alphaMax = 1.0f, float period = 1.0f, float delay = 0.0f)
		{
			// The delay and each step use scaled time, so the effect stalls while timeScale is 0.
			yield return new WaitForSeconds(delay);

			float time = 0;

			float scale = scaleMax;

			Color color = graphic.color;

			// Lerp clamps time at 1, so scale reaches scaleMin exactly and the loop ends after
			// about period seconds, for example 60 frames for a period of 1 at 60 fps. If scaleMax
			// is not above scaleMin, the loop is skipped.
			while (scale > scaleMin)
			{
				//変化時間
				time += UnityEngine.Time.deltaTime / period;

				//求める値＝Lerp（開始値、終了値、時間（0〜1））
				scale = Mathf.Lerp(scaleMax, scaleMin, time);
				//オブジェクト拡大率に代入
				graphic.transform.localScale = new Vector3(scale, scale, scale);

				//求める値＝Lerp（開始値、終了値、時間（0〜1））
				color.a = Mathf.Lerp(alphaMin, alphaMax, time);
				graphic.color = color;

				yield return null;
			}

			//初期化
			graphic.transform.localScale = new Vector3(scaleMin, scaleMin, scaleMin);

			color.a = alphaMax;
			graphic.color = color;
		}

		public static IEnumerator Play(TextMesh textMesh, float scaleMin = 1.0f, float scaleMax = 2.0f, float alphaMin = 0f, float alphaMax = 1.0f, float period = 1.0f, float delay = 0.0f)
		{
			yield return new WaitForSeconds(delay);

			float time = 0;

			float scale = scaleMax;

			Color color = textMesh.color;

			while (scale > scaleMin)
			{
				//変化時間
				time += UnityEngine.Time.deltaTime / period;

				//求める値＝Lerp（開始値、終了値、時間（0〜1））
				scale = Mathf.Lerp(scaleMax, scaleMin, time);
				//オブジェクト拡大率に代入
				textMesh.transform.localScale = new Vector3(scale, scale, scale);

				//求める値＝Lerp（開始値、終了値、時間（0〜1））
				color.a = Mathf.Lerp(alphaMin, alphaMax, time);
				textMesh.color = color;

				yield return null;
			}

			//初期化
			textMesh.transform.localScale = new Vector3(scaleMin, scaleMin, scaleMin);

			color.a = alphaMax;
			textMesh.color = color;
		}

		// GUI用の強調アニメーション.
		public static IEnumerator MovePlay(Graphic graphic, float scaleMin = 1f, float scaleMax = 2.0f, float alphaMin = 0f, float alphaMax = 1.0f, float startPosition = 1f, float endPosition = 0f, float period = 1.0f, float delay = 0.0f)
		{
			yield return new WaitForSeconds(delay);

			float time = 0f;

			float scale = scaleMax;

			float position = startPosition;

			while (scale > scaleMin)
			{
				//変化時間
				time += UnityEngine.Time.deltaTime / period;

				//求める値＝Lerp（開始値、終了値、時間（0〜1））
				scale = Mathf.Lerp(scaleMax, scaleMin, time);
				//オブジェクト拡大率に代入
				graphic.transform.localScale = new Vector3(scale, scale, scale);

				// Uses the same time as the scale, so the object reaches endPosition as it reaches
				// scaleMin.
				position = Mathf.Lerp(startPosition, endPosition, time);
				graphic.transform.SetLocalPositionY(position);

				yield return null;
			}

			//初期化
			graphic.transform.localScale = new Vector3(scaleMin, scaleMin, scaleMin);
			graphic.transform.SetLocalPositionY(endPosition);
		}
	}
}
