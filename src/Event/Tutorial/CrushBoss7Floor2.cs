/*
 * Dialogue for a saved CrushLevel of 139 or more, shown once per save because Sequence first
 * writes a key named after this type. It tells of peace restored, reads out a letter from the
 * bosses and ends by sending the player to train them. This takes nine pages after a one-second
 * wait.
 */
using System.Collections;

using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss7Floor2 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "プラソーン２週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 139 && !SecurePrefs.HasKey(GetType().ToString())) {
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
        "\n　みごとにまおうたちを　たおしたようじゃの！";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「すべての　しんのまおうをたおしたことで" + 
        "\n　せかいに　へいわがもどったのじゃ！";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「まほうつかいよ　そしてダメゆうしゃよ" + 
        "\n　よくやったのじゃ！";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「ところで　まおうから" + 
        "\n　こんなてがみが　とどいてのう。";
      yield return WaitMouseUp(0.1f);

      // The leading full-width spaces push the signature line to the right; changing the first
      // line's length may call for retuning them.
      Text = "まおうからのてがみ\n「まほうつかい　つよい。われらきたえてほしい。" + 
               "\n　　　　　　　　　　　　まおういちどう　より」";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「なんと　まおうたちから" + 
        "\n　しゅぎょうのいらいが　きているのじゃ！";
      yield return WaitMouseUp(0.1f);

      // Message.Slime appears in two consecutive pages here, each built by concatenation.
      Text = "王様\n「まおうのはいかの　" + Message.Slime + "たちも" + 
        "\n　まおうのやるきをみて　よろこんでいるのじゃ！";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「" + Message.Slime + "たちに　えがおがもどってきたのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「まほうつかいよ" + 
        "\n　まおうたちを　きたえにいくのじゃ！";
      yield return WaitMouseUp(0.1f);
    }
  }
}
