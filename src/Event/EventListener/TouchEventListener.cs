/*
 * Polls mouse button 0 each frame and raises exactly one of four events: press, hold, release or
 * no input.
 */
using System;

namespace Metal.Event.EventListener
{
  public class TouchEventListener : SingletonBehaviour<TouchEventListener>
  {
    public event Action OnTouchBegan = delegate(){};

    public event Action OnTouchHeld = delegate(){};

    public event Action OnTouchEnded = delegate(){};

    public event Action NoTouchedScreen = delegate(){};

  
    private void Awake()
    {
      Instance = this;
    }

    void Update () {
      // Press is tested before hold because GetMouseButton is also true on the press frame.
      if(UnityEngine.Input.GetMouseButtonDown(0)){
        OnTouchBegan();
      }else if(UnityEngine.Input.GetMouseButton(0)){
        OnTouchHeld();
      }else if(UnityEngine.Input.GetMouseButtonUp(0)){
        OnTouchEnded();
      }else{
        NoTouchedScreen();
      }
    }
  }
}
