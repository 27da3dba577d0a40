/*
 * Dialogue about the fifth boss, gated on a saved CrushLevel of at least 49 and on this type's key
 * being unsaved. Its Sequence writes the key, waits one second and shows four pages, the second
 * being a single line with no line break.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss5Floor1 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "ポーク・ミディアム１週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      // With a saved CrushLevel of 48 this returns false; at 49 it returns true unless the
      // type-name key already exists.
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 49 && !SecurePrefs.HasKey(GetType().ToString())) {
        return true;
      }
      
      return false;
    }

    /// <summary>
    /// チュートリアルシーケンス
    /// </summary>
    protected override IEnumerator Sequence()
    {
      // 再呼び出しはしない
      SecurePrefs.SetInt(GetType().ToString(), 0);

      yield return new WaitForSeconds(1.0f);

      Text = "王様\n「おお　まほうつかい！" + 
        "\n　みごとにまおうを　たおしたようじゃの！";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「ごにんめのまおう　ポーク・ミディアム。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「ぶたにくをなまでたべ　しょくあたりをおこした" + 
        "\n　ひとびとのあくむから　うまれたものなのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「ぶたにくをなまでたべるのは　きけんなのじゃ！" + 
        "\n　よいこもわるいこも　まねするでないぞ。";
      yield return WaitMouseUp(0.1f);
    }
  }
}
