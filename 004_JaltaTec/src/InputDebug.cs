/*
 * Calls PrintState on the assigned input module on every frame with at least one touch, and on
 * frames where the left mouse button is pressed or released.
 */
using UnityEngine;

public class InputDebug : MonoBehaviour
{
  [SerializeField] private HaxRaycaster   _mainCanvasRaycaster;
  [SerializeField] private HaxInputModule _haxModule;

  void Update()
  {
    if (Input.touchCount > 0)
    {
      _haxModule.PrintState();

      Touch touch = Input.GetTouch(0);

      if (touch.phase == TouchPhase.Began)
      {
      }

      if (touch.phase == TouchPhase.Ended)
      {
      }

    }

    if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
    {
      _haxModule.PrintState();
    }
  }
}
