/*
 * Reads a UTF-8 CSV file into a two-dimensional string array. Blank and comma-only lines are
 * dropped, and the first line is treated as a header that sets the column count. Every double
 * quote is removed from the values.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Metal.Data
{
	public static class CsvParser
	{
		/// <summary>
		/// For example, "a,b\r\n,,\r\n\r\nc,d\r\n" becomes "a,b\nc,d", which gives a 1 by 2 array
		/// holding c and d. A row with more fields than the header throws IndexOutOfRangeException,
		/// a shorter row leaves nulls, and commas inside quotes still split the field.
		/// </summary>
		public static string[,] Load(string path)
		{
			using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
			{
				//  CSVの全テキストを取得
				string contents = sr.ReadToEnd();

				//  CSVでの改行がCR(\r)、LF(\n)等のComputerで異なると困るので、改行はすべてLF(\n)なるように変換
				contents = Regex.Replace(contents, "\r\n|\r|\n", "\n");

				//  カンマだけの空行を削除
				contents = Regex.Replace(contents, @"\n,*(?=\n)", string.Empty);

				//  連続する改行を1つにまとめる
				contents = Regex.Replace(contents, @"\n{2,}", "\n");

				//  末尾の改行を削除
				contents = Regex.Replace(contents, @"\n$", string.Empty);

				//  改行区切りで行の配列にする
				string[] lines = contents.Split('\n');

				//  表の大きさ（行数、列数）は1行目を見ればわかる
				//  表の大きさの２次元配列を用意。
				string[,] field = new string[lines.Length - 1, lines[0].Split(',').Length];

				//  フィールドを頭から順に解析して二次元配列で返す
				for (int y = 0; y < lines.Length - 1; y++)
				{
					//  行をカンマで分割
					string[] rows = lines[y + 1].Split(',');

					//  解析した文字列を入れているフィールドを取得
					for (int x = 0; x < rows.Length; x++)
					{
						//  フィールドに値を代入
						field[y, x] = rows[x].Replace("\"", string.Empty);
					}
				}

				return field;
			}
		}
	}
}
