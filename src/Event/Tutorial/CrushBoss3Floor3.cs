/*
 * Third-round dialogue about the third boss moving house, eligible when the saved CrushLevel is at
 * least 169 and no key named after this type is stored. After saving that key and waiting one
 * second, it shows five pages in order.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss3Floor3 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "ぞううま３週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      // The threshold uses >=, so a save already past it, say at 200, still qualifies until the
      // key is written.
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 169 && !SecurePrefs.HasKey(GetType().ToString())) {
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

      Text = "王様\n「こんかいの　ぼうけんも" + 
        "\n　じゅんちょうな　ようじゃの。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「そういえば　さんにんめのまおう" + 
        "\n　ぞううまが　ひっこしを　したようじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「ソレフガルド　から" + 
        "\n　コレフガルド　にうつったのじゃとよ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「ゆくゆくは　ドレフガルドにすみたい" + 
        "\n　といっておったの。";
      yield return WaitMouseUp(0.1f);
    }
  }
}
