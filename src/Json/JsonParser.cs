using UnityEngine;

namespace Metal.Json
{
	/// <summary>
	/// Wrappers over JsonUtility. Only public or [SerializeField] fields of a serializable T are
	/// written or read.
	/// </summary>
	public static class JsonParser
	{
		/// <summary>
		/// Jsonにシリアライズ.
		/// </summary>
		/// <returns>Jsonにした文字列.</returns>
		/// <param name="obj">送りたいデータが入った変数.</param>
		public static string Serialize<T>(T obj)
		{
			return JsonUtility.ToJson(obj);
		}

		/// <summary>
		/// Jsonのデータを解析に見やすいデータにする(デシリアライズ).
		/// </summary>
		/// <returns>キーと値になっている文字列.</returns>
		/// <param name="text">Jsonの文字列.</param>
		public static T Deserialize<T>(string text)
		{
			return JsonUtility.FromJson<T>(text);
		}
	}
}
