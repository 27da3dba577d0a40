/*
 * Reuses copies of one prefab, keeping at most maxCount of them. GetInstance hands out an existing
 * inactive copy, or creates a new copy while under the limit. OnDestroy destroys the copies this
 * pool made.
 */
namespace Metal.Resource
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class ObjectPool : MonoBehaviour
	{
		[SerializeField]
		private GameObject prefab;

		[SerializeField]
		private int maxCount = 100;

		private List<GameObject> pooledObjectList = new List<GameObject>();

		private static GameObject poolAttachedObject = null;

		public void OnDestroy()
		{
			if (poolAttachedObject == null)
			{
				return;
			}

			// The shared static reference is cleared only when this is the last ObjectPool on that
			// object.
			if (poolAttachedObject.GetComponents<ObjectPool>().Length == 1)
			{
				poolAttachedObject = null;
			}

			foreach (var pooled in this.pooledObjectList)
			{
				Destroy(pooled);
			}

			this.pooledObjectList.Clear();
		}

		/// <summary>
		/// Destroyed entries compare equal to null under Unity and are dropped first. Copies come
		/// back inactive, so a second call made before the caller activates the first result
		/// returns the same object.
		/// </summary>
		public GameObject GetInstance()
		{
			this.pooledObjectList.RemoveAll(obj => obj == null);

			foreach (var pooled in this.pooledObjectList)
			{
				if (!pooled.activeSelf)
				{
					return pooled;
				}
			}

			if (this.pooledObjectList.Count < this.maxCount)
			{
				var ret = GameObject.Instantiate(this.prefab) as GameObject;
				ret.SetActive(false);
				this.pooledObjectList.Add(ret);
				return ret;
			}

			// Reached only when every one of maxCount copies is active.
			throw new NullReferenceException();
		}
	}
}
