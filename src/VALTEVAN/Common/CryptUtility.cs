/*
 * Turns values into text and encodes the UTF-8 bytes with a chained XOR. The result is uppercase
 * hex with the random seed byte appended, and decryptString reverses it. Int and long values are
 * padded to 10 digits and floats use the "G" format. The typed Decrypt methods parse the decoded
 * text back.
 */
namespace VALTEVAN.Common
{
	using System;
	using System.Text;
	using UnityEngine;

	public static class CryptUtility
	{
		public static int DecryptIntValue(string value)
		{
			var r = decryptString(value);

			return int.Parse(r);
		}

		public static string CryptIntValue(int v)
		{
			// 42 becomes "0000000042". Values with more than 10 digits are not cut.
			var value = v.ToString("D10");

			return cryptString(value);
		}

		public static long DecryptLongValue(string value)
		{
			var r = decryptString(value);

			return long.Parse(r);
		}

		public static string CryptLongValue(long v)
		{
			var value = v.ToString("D10");

			return cryptString(value);
		}

		public static float DecryptFloatValue(string value)
		{
			var r = decryptString(value);

			return float.Parse(r);
		}

		public static string CryptFloatValue(float v)
		{
			var value = v.ToString("G");

			return cryptString(value);
		}

		public static string DecryptString(string value)
		{
			return decryptString(value);
		}

		public static string CryptString(string v)
		{
			return cryptString(v);
		}

		//---------------
		// Common methods
		//---------------
		private static string cryptString(string org)
		{
			// Random.Range with ints excludes the upper bound, so the seed is 1 to 126. The same
			// value therefore encrypts to different text on different calls.
			string ret = string.Empty;

			// 初期暗号化鍵
			Byte _KEYBASE = (byte)UnityEngine.Random.Range(1, 127);

			// 暗号化に使用される鍵
			Byte _KEY = _KEYBASE;

			// 暗号化対象の文字列取得＆暗号化文字列格納バイト配列設定
			Byte[] _StrBuffer = Encoding.UTF8.GetBytes(org);
			// One extra byte holds the seed, so the output is 2×(n+1) hex characters.
			Byte[] _CryptBuffer = new Byte[_StrBuffer.Length + 1];

			// 暗号化処理
			int i;
			for (i = 0; i < _StrBuffer.Length; ++i)
			{
				// Each byte is XORed with the previous cipher byte, the first with the seed. Seed
				// 0x10 and "AB" (0x41, 0x42) give 0x51, then 0x42^0x51=0x13, then the seed:
				// "511310".
				_CryptBuffer[i] = (Byte)((_StrBuffer[i] ^ _KEY) & 0xFFu);
				_KEY = _CryptBuffer[i];
			}

			// 暗号化キー設定
			_CryptBuffer[i] = _KEYBASE;

			// 文字列変換
			ret = BitConverter.ToString(_CryptBuffer).Replace("-", string.Empty);

			// 終了処理
			_CryptBuffer = null;

			return ret;
		}

		private static string decryptString(string crypted)
		{
			string ret = string.Empty;

			// 暗号化された文字列
			Byte[] _StrBuffer = new Byte[crypted.Length / 2];
			// Reads the hex two characters at a time, base 16.
			for (int i = 0; i < crypted.Length; i += 2)
			{
				_StrBuffer[i / 2] = Convert.ToByte(crypted.Substring(i, 2), 16);
			}

			// 復号化に使用される鍵取得
			Byte _KEY = _StrBuffer[_StrBuffer.Length - 1];

			// 復号化対象の文字列取得＆復号化文字列格納バイト配列設定
			Byte[] _CryptBuffer = new Byte[_StrBuffer.Length - 1];

			// 復号化処理
			for (int i = 0; i < _StrBuffer.Length - 1; ++i)
			{
				// Key starts as the last byte, the seed. For "511310": 0x10^0x51=0x41, then
				// 0x51^0x13=0x42, giving "AB".
				_CryptBuffer[i] = (Byte)(((_KEY & 0xFFu) ^ _StrBuffer[i]) & 0xFFu);
				_KEY = _StrBuffer[i];
			}

			// 文字列取得
			ret = Encoding.UTF8.GetString(_CryptBuffer);

			// 終了処理
			_StrBuffer = null;
			_CryptBuffer = null;

			return ret;
		}
	}
}
