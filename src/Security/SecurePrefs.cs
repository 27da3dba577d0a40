/*
 * Wraps PlayerPrefs so each value is saved as a CryptUtility string. The entry is stored under the
 * decimal text of the name's GetHashCode. Each getter writes its default when the entry is
 * missing, so reading also creates the entry. HasKey and DeleteKey use the same derived key.
 */
namespace Metal.Security
{
	using VALTEVAN.Common;
	using UnityEngine;

	public static class SecurePrefs
	{
		public static int GetInt(string key, int defaultValue = 0)
		{
			// On a fresh install GetInt("X", 5) saves an encrypted 5 and returns 5, and
			// HasKey("X") is true afterwards.
			if (!HasKey(key))
			{
				SetInt(key, defaultValue);

				return defaultValue;
			}

			// Two names with equal hash codes map to the same stored entry.
			return CryptUtility.DecryptIntValue(PlayerPrefs.GetString(key.GetHashCode().ToString()));
		}

		public static void SetInt(string key, int value)
		{
			PlayerPrefs.SetString(key.GetHashCode().ToString(), CryptUtility.CryptIntValue(value));
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			if (!HasKey(key))
			{
				SetFloat(key, defaultValue);

				return defaultValue;
			}

			return CryptUtility.DecryptFloatValue(PlayerPrefs.GetString(key.GetHashCode().ToString()));
		}

		public static void SetFloat(string key, float value)
		{
			PlayerPrefs.SetString(key.GetHashCode().ToString(), CryptUtility.CryptFloatValue(value));
		}

		public static long GetLong(string key, long defaultValue = 0)
		{
			if (!HasKey(key))
			{
				SetLong(key, defaultValue);

				return defaultValue;
			}

			return CryptUtility.DecryptLongValue(PlayerPrefs.GetString(key.GetHashCode().ToString()));
		}

		public static void SetLong(string key, long value)
		{
			PlayerPrefs.SetString(key.GetHashCode().ToString(), CryptUtility.CryptLongValue(value));
		}

		public static string GetString(string key, string defaultValue = "")
		{
			if (!HasKey(key))
			{
				SetString(key, defaultValue);

				return defaultValue;
			}

			return CryptUtility.DecryptString(PlayerPrefs.GetString(key.GetHashCode().ToString()));
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key.GetHashCode().ToString(), CryptUtility.CryptString(value));
		}

		public static bool HasKey(string key)
		{
			// Reports only that an entry exists, whatever type was written. Reading it with
			// another getter parses the decrypted text as that type.
			return PlayerPrefs.HasKey(key.GetHashCode().ToString());
		}

		public static void DeleteKey(string key)
		{
			PlayerPrefs.DeleteKey(key.GetHashCode().ToString());
		}
	}
}
