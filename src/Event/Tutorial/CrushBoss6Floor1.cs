/*
 * Dialogue about the sixth boss that ends by saying the next boss is the last. It is available
 * once the saved CrushLevel reaches 59 and this type's key is unsaved. Sequence saves the key,
 * waits one second and shows five pages.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss6Floor1 : Message
  {
    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "だるまです１週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      // Both conditions are needed: once the key exists, a higher CrushLevel alone cannot bring
      // the dialogue back.
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 59 && !SecurePrefs.HasKey(GetType().ToString())) {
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

      Text = "王様\n「ろくにんめのまおう　だるまですは" + 
        "\n　よくみると　そこまでだるまではないのじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「です　とだんげんしてしまう　そのいきおい" + 
        "\n　あのまおうの　おそろしいところじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「さて　まほうつかいよ" + 
        "\n　つぎがさいごの　まおうじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「こころして　かかるのじゃ！";
      yield return WaitMouseUp(0.1f);
    }
  }
}
