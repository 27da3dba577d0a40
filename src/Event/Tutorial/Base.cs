/*
 * Common driver for tutorials: OnClick runs Execute only when the subclass's CanExecute allows it.
 * Execute records a begin analytics event, enables the canvas, runs the subclass Sequence to
 * completion, then records completion. While the canvas is enabled, Update keeps the current event
 * system object disabled each frame. OnDestroy re-enables it unless a screen fade is in progress.
 */
using Metal.Gui;
using Metal.Scene;
using System.Collections;
using TapjoyUnity;
using UnityEngine;

namespace Metal.Event.Tutorial
{
  /// <summary>
  /// チュートリアルクラス
  /// </summary>
  public abstract class Base : MonoBehaviour
  {
    /// <summary>
    /// メッセージウィンドウにも表示するキャンバス
    /// </summary>
    [SerializeField]
    protected Canvas canvas = null;

    /// <summary>
    /// 入力マスクオブジェクト
    /// </summary>
    [SerializeField]
    protected InputMask inputMask = null;

    /// <summary>
    /// メッセージオブジェクト
    /// </summary>
    [SerializeField]
    protected GameObject message = null;

    /// <summary>
    /// チュートリアルの名前(解析用)
    /// </summary>
    protected abstract string Name
    {
      get;
    }

    /// <summary>
    /// 更新
    /// </summary>
    protected virtual void Update()
    {
      if (!canvas.enabled) {
        return;
      }

      // Skipping when it is already disabled avoids rewriting the flag every frame.
      if (!SingletonBehaviour<EventSystemManager>.Instance.current.enabled) {
        return;
      }
      SingletonBehaviour<EventSystemManager>.Instance.current.enabled = false;
    }

    protected virtual void OnDestroy()
    {
      // If IsFade is true at destruction, the event system object stays disabled.
      if (!SingletonBehaviour<TransitionManager>.Instance.IsFade) {
        SingletonBehaviour<EventSystemManager>.Instance.current.enabled = true;
      }
    }

    /// <summary>
    /// 計測開始
    /// </summary>
    private void TrackEventBegin()
    {
      if (Name != null) {
        Tapjoy.TrackEvent("チュートリアル", "開始", Name, null, 0);
      }
    }

    /// <summary>
    /// 計測完了
    /// </summary>
    private void TrackEventEnd()
    {
      if (Name != null) {
        Tapjoy.TrackEvent("チュートリアル", "完了", Name, null, 0);
      }
    }

    /// <summary>
    /// クリック時の処理
    /// </summary>
    public void OnClick()
    {
      if (CanExecute()) {
        StartCoroutine(Execute());
      }
    }

    /// <summary>
    /// 実行できるかどうかを返す
    /// </summary>
    /// <returns>実行できるかどうか</returns>
    public abstract bool CanExecute();

    /// <summary>
    /// チュートリアルシーケンス
    /// </summary>
    public virtual IEnumerator Execute()
    {
      TrackEventBegin();

      canvas.enabled = true;
      yield return StartCoroutine(Sequence());

      // This is reached only after Sequence's last step finishes; if the object is destroyed
      // mid-run, a begin event is recorded with no completion.
      TrackEventEnd();
    }

    /// <summary>
    /// チュートリアルシーケンス
    /// </summary>
    protected abstract IEnumerator Sequence();

  }
}
