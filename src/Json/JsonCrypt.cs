/*
 * Reversibly scrambles strings for the server exchange. Each character is XORed with a fixed
 * character, the result is Base64-encoded, padding is moved from the end to the front, and the
 * Base64 characters '+', '/' and '=' are swapped for '-', '_' and '.'. Decode undoes these steps
 * in reverse order after first dropping a four-character prefix from its input.
 */
using UnityEngine;
using System;
using System.Text;

namespace Metal.Json
{
	public static class JsonCrypt
	{
		private static readonly char xorKey = 'U';

		/// <summary>
		/// Jsonエンコード関数.
		/// </summary>
		/// <returns>エンコードした文字列.</returns>
		/// <param name="str">対象の文字列.</param>
		public static string Encode(string str)
		{
			// XOR runs before UTF-8 encoding here and after UTF-8 decoding in Decode, so the two
			// XORs cancel out.
			str = XorShift(str);
			var bytes = Encoding.UTF8.GetBytes(str);
			str = Convert.ToBase64String(bytes);
			str = EndWithEqual(str);
			//暗号化に+/=を使えないので変更する
			str = str.Replace("+", "-");
			str = str.Replace("/", "_");
			str = str.Replace("=", ".");

			return str;
		}

		/// <summary>
		/// Jsonデコード関数.
		/// </summary>
		/// <returns>デコードした文字列.</returns>
		/// <param name="str">対象の文字列.</param>
		public static string Decode(string str)
		{
			// Input must be at least four characters long; Remove throws otherwise.
			str = str.Remove(0, 4);
			//変更した文字列を暗号化に可能な文字列に戻す
			str = str.Replace("-", "+");
			str = str.Replace("_", "/");
			str = str.Replace(".", "=");
			str = StartWithEqual(str);
			var bytes = Convert.FromBase64String(str);
			str = Encoding.UTF8.GetString(bytes);
			str = XorShift(str);

			return str;
		}

		/// <summary>
		/// 文字列チェック.
		/// '='が先頭にあったら排除して文字列末尾につける.
		/// </summary>
		/// <returns>=を先頭に持たない文字列.</returns>
		/// <param name="str">対象.</param> 
		private static string StartWithEqual(string str)
		{
			// "===" is the marker EndWithEqual adds when the Base64 text had no padding, so it is
			// simply dropped.
			if(str.StartsWith("==="))
			{
				return str = str.Remove(0, 3);
			}
			
			if(str.StartsWith("="))
			{
				// str.Length is the length before Remove, so Insert lands at the new end; "==QQ"
				// becomes "=QQ=" and then "QQ==".
				str = str.Remove(0, 1).Insert(str.Length - 1, "=");
				str = StartWithEqual(str);
				return str;
			}

			return str;	
		}

		/// <summary>
		/// 文字列の後に'='をくっ付ける.
		/// </summary>
		/// <returns>文字列.</returns>
		/// <param name="str">対象.</param>
		private static string EndWithEqual(string str)
		{
			if(!str.StartsWith("=") && !str.EndsWith("="))
			{
				// Base64 without padding, such as "QUJD", gets "===" in front so Decode can tell
				// it apart; "QUI=" instead becomes "=QUI" through the branch below.
				return str = str.Insert(0, "===");
			}
			
			if(str.EndsWith("="))
			{
				str = str.Remove(str.Length - 1, 1);
				str = str.Insert(0, "=");
				str = EndWithEqual(str);
				return str;
			}
			
			return str;	
		}

		/// <summary>
		/// XORの排他処理.
		/// </summary>
		/// <returns>XORした文字列.</returns>
		/// <param name="str">対象.</param>
		private static string XorShift(string str)
		{
			var chara = str.ToCharArray();
			for(var i = 0; i < str.Length; i++)
			{
				chara[i] ^= xorKey;
			}
			return new string(chara);
		}
	}
}
