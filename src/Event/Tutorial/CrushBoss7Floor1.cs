/*
 * Dialogue after the seventh boss revealing that the earlier bosses were not the true ones,
 * offered once the saved CrushLevel reaches 69 and this type's key is unsaved. After storing the
 * key and a one-second wait, it shows eight pages, one of which inserts Message.Slime into the
 * text.
 */
using System.Collections;

using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss7Floor1 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "プラソーン１週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      // 69 is the highest of the first-round thresholds. CrushBoss7Floor2's threshold of 139 and
      // its key are checked separately, so neither class blocks the other.
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 69 && !SecurePrefs.HasKey(GetType().ToString())) {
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

      Text = "王様\n「ななにんめのまおう　プラソーン。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「やみのせかいの　せんじょうで" + 
        "\n　ぐんそうをし　たたかっていたものじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「プラソーン" + 
        "\n　こやつでさいごな　はずだったのじゃが…";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「なんと！　これまでたおしてきたまおうは" + 
        "\n　すべてまおうの　しねんたい　だったのじゃ！";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「つぎは　しんのまおうとたたかう" + 
        "\n　かこくなたびに　なるじゃろう。";
      yield return WaitMouseUp(0.1f);

      // Message.Slime is concatenated at run time, so the page reads whatever that member holds.
      Text = "王様\n「なんと" + Message.Slime + "も　ほんきモードなのじゃ！" + 
        "\n　やつらから　えがおがきえたのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「まほうつかいよ！　そしてゆうしゃよ！" + 
        "\n　しんのまおうを　たおすのじゃ！";
      yield return WaitMouseUp(0.1f);
    }
  }
}
