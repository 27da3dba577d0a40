/*
 * Second-round dialogue for the first boss, shown once when the saved CrushLevel is at least 79
 * and the key equal to this type's full name, "Metal.Event.Tutorial.CrushBoss1Floor2", is absent.
 * Sequence writes that key first, waits one second, then shows five pages, each held by
 * WaitMouseUp(0.1f).
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss1Floor2 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "ゆうおう２週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      // This checks only its own key, so it does not require CrushBoss1Floor1 to have run first.
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 79 && !SecurePrefs.HasKey(GetType().ToString())) {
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

      Text = "王様\n「じゅんちょうな　でだしのようじゃの。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「ところで　ゆうおうには" + 
        "\n　おとうとが　いるのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「たしか　”みやてい”" + 
        "\n　という　なまえじゃったかの。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「まほうつかいよ！　このちょうしで" + 
        "\n　しんのまおうを　たおしてゆくのじゃ！";
      yield return WaitMouseUp(0.1f);
    }
  }
}
