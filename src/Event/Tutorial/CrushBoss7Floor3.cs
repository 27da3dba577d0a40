/*
 * Third-round dialogue at a saved CrushLevel of 209 or more, shown once per save since Sequence
 * stores this type's key before its first pause. It has seven pages, including another letter from
 * the bosses and a page built with Message.Slime.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss7Floor3 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "プラソーン３週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      // Between 139 and 208, CrushBoss7Floor2 is the only Boss7 class here that can qualify. At
      // 209 and above this one joins it if both keys are unsaved.
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 209 && !SecurePrefs.HasKey(GetType().ToString())) {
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

      Text = "王様\n「だが　まだぼうけんは　おわらんのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「じつはまおうから　こんなてがみが" + 
        "\n　とどいてのう。";
      yield return WaitMouseUp(0.1f);

      // The letter page uses the same full-width-space layout as CrushBoss7Floor2's letter.
      Text = "まおうからのてがみ\n「ふで　きもちいい。　もっとぬって。" + 
               "\n　　　　　　　　　　　　まおういちどう　より」";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「これには　まおうのはいかの" + 
        "\n　" + Message.Slime + "たちも　どんびきなのじゃ！";

      yield return WaitMouseUp(0.1f);
      Text = "王様\n「またえがおが　きえてしまったのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「まほうつかいよ　まおうたちのしょうねを" + 
        "\n　たたきなおしにいくのじゃ！";
      yield return WaitMouseUp(0.1f);
    }
  }
}
