/*
 * One-time king's dialogue after the first boss, eligible once the saved CrushLevel reaches 9 and
 * no key named after this type exists. Unlike its sibling classes, it overrides Execute to wait
 * one frame at a time until shopCanvas is inactive before handing off to the base Execute. That
 * way analytics, the canvas and the dialogue start only after the shop closes.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  public class CrushBoss1Floor1 : Message
  {
    [SerializeField]
    private GameObject shopCanvas = null;

    /// <summary>
    /// 名前
    /// </summary>
    protected override string Name {
      get {
        return "ゆうおう１週目";
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public override bool CanExecute()
    {            
      // With the fallback of -1, a missing CrushLevel fails the >= 9 test.
      if (SecurePrefs.GetInt("CrushLevel", -1) >= 9 && !SecurePrefs.HasKey(GetType().ToString())) {
        return true;
      }
      
      return false;
    }

    public override IEnumerator Execute()
    {
      while (shopCanvas.activeSelf) {
        yield return null;
      }

      yield return base.Execute();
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

      Text = "王様\n「ひとりめのまおう　ゆうおうは" + 
        "\n　まおうにあこがれた　あるくにのゆうしゃが";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「コスプレをしたすがた　じゃとのことじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「まだ　ななにんのまおうのうちの" + 
        "\n　ひとりめを　たおしたところじゃ。";
      yield return WaitMouseUp(0.1f);

      Text = "王様\n「これからも　がんばるのじゃ！";
      yield return WaitMouseUp(0.1f);
    }
  }
}
