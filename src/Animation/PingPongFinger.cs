/*
 * Pulses the object's scale between 0.7 and 1.3 with the sine of a counter that grows by 0.1 each
 * frame, so one pulse takes about 63 frames.
 */
using UnityEngine;

namespace Metal.Animation
{
	public class PingPongFinger : MonoBehaviour
	{
		private float t = 0.0f;

		private Transform transform_;

		public Transform Transform
		{
			get
			{
				if (transform_ == null) transform_ = transform;
				return transform_;
			}
		}

		private void Update()
		{
			t += 0.1f;
			var s = 1 + Mathf.Sin(t) * 0.3f;
			Transform.localScale = new Vector3(s, s, s);
		}
	}
}
