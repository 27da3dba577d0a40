/*
 * Dialogue about the second boss, offered once the saved CrushLevel reaches 19 and this type's
 * name key is unsaved. Sequence saves the key, pauses one second and shows three pages.
 */
using System.Collections;

using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss2Floor1 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "ブシドー１週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      // A level that jumps from below 9 straight to 19 or more makes both this and
      // CrushBoss1Floor1 eligible at the same time.
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 19 && !SecurePrefs.HasKey(GetType().ToString())) {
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

      Text = "王様\n「ふたりめのまおう　ブシドーは" + 
        "\n　しゅぎょうをじゃまされ　おこったようじゃの。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「こんど　おわびのしなでも　おくっておくかの" + 
        "\n　ハーゴンダッツアイス　などはどうじゃろう？";
      yield return WaitMouseUp(0.1f);
    }
  }
}
