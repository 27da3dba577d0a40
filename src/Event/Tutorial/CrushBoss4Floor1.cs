/*
 * Dialogue about the fourth boss waking from a long sleep, shown once when the saved CrushLevel
 * reaches 39 and this type's key is absent. Sequence stores the key, pauses one second, then shows
 * three pages.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss4Floor1 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "エスマーク１週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 39 && !SecurePrefs.HasKey(GetType().ToString())) {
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
      // Each Text assignment replaces the previous page; WaitMouseUp(0.1f) holds it on screen
      // before the next one.
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「よにんめのまおう　エスマークは" + 
        "\n　ながきねむりから　めざめたばかりなのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「めざめたばかりで　ぬられてしまうとは" + 
        "\n　やつも　はじめてのことだったじゃろうの。";
      yield return WaitMouseUp(0.1f);
    }
  }
}
