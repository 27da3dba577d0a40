/*
 * One-time king's dialogue about the painting, the 40-second day and touching the treasure box for
 * gold. It ends by masking input to a fixed area and waiting for adButton to be pressed. Sequence
 * writes the type-name key before its first pause, so even an interrupted run is not offered
 * again.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;
using UnityEngine.UI;

namespace Metal.Event.Tutorial
{
  /// <summary>
  /// 広告チュートリアル
  /// </summary>
  public class AdTutorial : Message
  {
    /// <summary>
    /// 広告ボタン
    /// </summary>
    [SerializeField]
    private Button adButton = null;

    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name
    {
      get{
        return "動画広告";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      // This is an equality test, not a minimum: if the saved count goes from 1 to 3 without a
      // check at 2, this never becomes eligible.
      if (SecurePrefs.GetInt("QuestClearCount", 0) == 2 && !SecurePrefs.HasKey(GetType().ToString()))
      {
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

      Text = "王様\n「まほうのふでで　" + Message.Slime + "をメタルに" + 
        "\n　ぬってしまう！　イカしたまほうじゃのう。";

      yield return WaitMouseUp(0.1f);

      Text = "王様\n「ダメゆうしゃは　よるになると" + 
        "\n　かえってしまうのじゃ。";

      yield return WaitMouseUp(0.1f);

      Text = "王様\n「よるになるまでの　４０びょうかん" + 
        "\n　ひたすらぬるのじゃ！";

      yield return WaitMouseUp(0.1f);

      Text = "王様\n「さて　そこにたからばこが" + 
        "\n　みえるじゃろう？";

      yield return WaitMouseUp(0.1f);

      Text = "王様\n「たからばこをタッチして　えいぞうをみると" + 
        "\n　ゴールドがもらえるのじゃ！";

      yield return WaitMouseUp(0.1f);

      Text = "王様\n「なに？　わけがわからんじゃと！？" + 
        "\n　よのなかとは　そういうものじゃ。";

      yield return WaitMouseUp(0.1f);

      Text = "王様\n「スポンサーさまが　いてこそなのじゃ！" + 
        "\n　ふかくは　かんがえないことじゃ。";

      yield return WaitMouseUp(0.1f);

      // The rectangle is fixed at (570, 855), 110 by 110, and is not computed from adButton's
      // position.
      inputMask.Mask(new Rect(570f, 855f, 110f, 110f), true);

      yield return WaitButtonPress(adButton, 0.1f);
    }
  }
}
