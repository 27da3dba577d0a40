/*
 * Changes one part of a Transform's position or scale and keeps the others. Position and scale are
 * struct values read from properties, and C# rejects assigning to a field of such a value in
 * place. So each method copies the value into a local, edits the one part and assigns the whole
 * value back; SetLocalScale rebuilds the vector and keeps z.
 */
using UnityEngine;

namespace Metal
{
	/// <summary>
	/// Transformの一成分だけを変える拡張メソッド.
	/// </summary>
	public static class TransformExtensions
	{
		public static void SetPositionZ(this Transform transform, float z)
		{
			var position = transform.position;
			position.z = z;
			transform.position = position;
		}

		public static void SetLocalPositionY(this Transform transform, float y)
		{
			var position = transform.localPosition;
			position.y = y;
			transform.localPosition = position;
		}

		public static void SetLocalPositionZ(this Transform transform, float z)
		{
			var position = transform.localPosition;
			position.z = z;
			transform.localPosition = position;
		}

		public static void AddLocalPositionX(this Transform transform, float x)
		{
			var position = transform.localPosition;
			position.x += x;
			transform.localPosition = position;
		}

		public static void SetLocalScale(this Transform transform, float x, float y)
		{
			transform.localScale = new Vector3(x, y, transform.localScale.z);
		}
	}
}
