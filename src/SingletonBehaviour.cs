/*
 * Holds one static instance per T. The protected setter keeps the first value, marks it
 * DontDestroyOnLoad, and destroys the game object of any later one.
 */
namespace Metal
{
	using UnityEngine;

	public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;
		
		public static T Instance
		{
			get
			{
				return instance;
			}
			protected set
			{
				if (instance == null)
				{
					instance = value;
					DontDestroyOnLoad(value);
				}
				else
				{
					Destroy(value.gameObject);
				}
			}
		}
	}
}
