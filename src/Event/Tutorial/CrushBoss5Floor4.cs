/*
 * Fourth-round dialogue about the fifth boss and roast pork, eligible at a saved CrushLevel of 259
 * or more while this type's key is unsaved. Sequence saves the key, waits one second and runs six
 * pages.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss5Floor4 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "ポーク・ミディアム４週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      // 259 is the highest threshold here below CrushBoss7Floor4's 279, so a save that reaches 279
      // first makes both eligible together.
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 259 && !SecurePrefs.HasKey(GetType().ToString())) {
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

      // This page ends mid-sentence; the following page continues it after the click.
      Text = "王様\n「しかし　ポーク・ミディアムは";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「たべれないとはいえ" + 
        "\n　みてると　おなかがすいてくるのう。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「にたような　たべもので" + 
        "\n　ロースト・ポーク　というものがあるのじゃが";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「あれは　なかまで　ひがとおっているので" + 
        "\n　たべても　だいじょうぶなのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「ごかていで　つくるときは" + 
        "\n　なかまでしっかり　むしやきにするのじゃ！";
      yield return WaitMouseUp(0.1f);
    }
  }
}
