/*
 * Evaluates a quadratic Bézier curve from begin to end, with center as its control point.
 */
using UnityEngine;

namespace Metal.Animation.Tween
{
	public class Bezier
	{
		private Vector3 begin;

		private Vector3 center;

		private Vector3 end;

		private Vector3 tween;

		public Bezier(Vector3 begin, Vector3 center, Vector3 end)
		{
			this.begin = begin;

			this.center = center;

			this.end = end;

			this.tween = new Vector3();
		}

		public Vector3 Tween(float t)
		{
			// At t = 0.5 the point is 0.25 begin + 0.5 center + 0.25 end; t is not clamped, so
			// values outside 0–1 extrapolate.
			tween.x = (1 - t) * (1 - t) * begin.x + 2 * (1 - t) * t * center.x + t * t * end.x;

			tween.y = (1 - t) * (1 - t) * begin.y + 2 * (1 - t) * t * center.y + t * t * end.y;

			tween.z = (1 - t) * (1 - t) * begin.z + 2 * (1 - t) * t * center.z + t * t * end.z;

			return tween;
		}
	}
}
