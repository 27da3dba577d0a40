/*
 * Gives each derived component type T one shared instance. The first to wake registers itself,
 * later copies destroy their own GameObject, and the instance getter finds or creates one on
 * demand. The static reference is cleared only when the registered object itself is destroyed or
 * the application quits.
 */
using UnityEngine;
using System;

namespace Metal
{
	public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
	{
		protected static T _instance;
		private bool isQuitting = false;

		private void Awake()
		{
			if(isQuitting)
			{
				return;
			}

			if(_instance != null)
			{
				Destroy(gameObject);
				return;
			}

			_instance = GetComponent<T>();
			OnAwake();
		}

		/// <summary>
		/// インスタンスの取得.
		/// </summary>
		/// <value>The instance.</value>
		public static T instance
		{
			get
			{
				if(_instance == null)
				{
					// When nothing has registered yet, an existing T in the scene is used before a
					// new GameObject is created.
					_instance = (T)FindObjectOfType(typeof(T));
					if(_instance == null)
					{
						var gameObj = new GameObject("_Singleton " + typeof(T)) { transform = { parent = null } };
						_instance = gameObj.AddComponent<T>();
					}
				}

				return _instance;
			}
		}

		/// <summary>
		/// アプリケーション終了時.
		/// </summary>
		/// <remarks>
		/// Mecanimの遅延呼び出しがリスクらしいので、終了フラグを立ててスルー
		/// </remarks>
		private void OnApplicationQuit()
		{
			isQuitting = true;
			Destroying(this as T);
		}

		/// <summary>
		/// インスタンスの破棄時の処理.
		/// </summary>
		private void OnDestroy()
		{
			if(isQuitting)
			{
				return;
			}
			Destroying(this as T);
		}

		private static void Destroying(T instance)
		{
			// Destroying a rejected duplicate leaves the registered instance in place, because
			// only the matching object clears it.
			if(_instance == instance)
			{
				_instance.OnDestroying();
				_instance = null;
				GC.Collect();
			}
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		protected virtual void OnAwake()
		{
		}

		/// <summary>
		/// 破棄される際の終了処理.
		/// </summary>
		public virtual void OnDestroying()
		{
		}
	}
}
