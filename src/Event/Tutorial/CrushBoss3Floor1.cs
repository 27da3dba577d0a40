/*
 * Dialogue about the third boss and the fairy, available once the saved CrushLevel reaches 29 and
 * before this type's key exists. The key is saved at the start of Sequence, followed by a
 * one-second wait and four pages.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss3Floor1 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "ぞううま１週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 29 && !SecurePrefs.HasKey(GetType().ToString())) {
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

      // The key is already saved before this wait, so leaving the scene during it still counts the
      // dialogue as shown.
      yield return new WaitForSeconds(1.0f);

      Text = "王様\n「おお　まほうつかい！" + 
        "\n　みごとにまおうを　たおしたようじゃの！";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「さんにんめのまおう　ぞううまは" + 
        "\n　ソレフガルド　というくにからきたのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「ところで　まほうつかいよ" + 
        "\n　ようせいは　そだてておるかの？";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「はじめは　たよりないかもしれぬが" + 
        "\n　ひめたるちからは　ぜつだいなのじゃ！";
      yield return WaitMouseUp(0.1f);
    }
  }
}
