/*
 * Final dialogue in this set, eligible at a saved CrushLevel of 279 or more while this type's key
 * is unsaved; 279 is the highest threshold among these classes. After storing the key and waiting
 * a second, it shows seven pages telling the king's story of the first boss's origin, ending on a
 * page of dots.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss7Floor4 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "プラソーン４週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 279 && !SecurePrefs.HasKey(GetType().ToString())) {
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

      Text = "王様\n「さて　まおうたちも" + 
        "\n　かいしんした　ようじゃし";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「すこし　むかしばなしでも　するかのう。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「そのむかし　おうぞくのうまれでありながら" + 
        "\n　ゆうしゃをめざし　しろをでたおとこがおった。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「そのおとこは　まおうのちからにみいられ" + 
        "\n　そのみをささげ　おおきなちからをえたのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「それが　ゆうおうの　しょうたいじゃ" + 
        "\n　ほんとうに　ばかなおとこなのじゃ。";
      yield return WaitMouseUp(0.1f);

      // The closing page holds only an ellipsis, yet it still waits for a click like the others
      // before Sequence returns.
      Text = "王様\n「・・・";
      yield return WaitMouseUp(0.1f);
    }
  }
}
