/*
 * Places a world-space error canvas in front of the head and shows messages in one of two dialogs.
 * Awake stores the component in the static Instance, so the static Show methods work only after it
 * has run. ShowError first aims the canvas along world forward. ShowMCError uses the login-failed
 * dialog and does not move the canvas.
 */
using UnityEngine;

public class ErrorCanvasController : MonoBehaviour
{
   public static ErrorCanvasController Instance;
   public ErrorDialog _dialog;
   public float NonVRPositionOffset = 1.4f;
   public float SYVITIXPositionOffset = 1.4f;
   public float GVRPositionOffset = 1f;
   public Transform HeadTransform;
   public LoginFailedDialog FailedDialog;

   private void Awake()
   {
      Instance = this;
   }

   public static void ShowError(string errorMessage)
   {
      Instance.UpdatePosition(Vector3.forward);
      Instance._dialog.Show(errorMessage);
   }

   public static void ShowMCError(string errorMessage)
   {
      Instance.FailedDialog.Show(errorMessage, false);
   }

   public void UpdatePosition(Vector3? offset = null)
   {
      Vector3 horOffset = offset ?? HeadTransform.forward;
      // Flattening the direction keeps the canvas level, and NonVRPositionOffset alone sets its
      // distance, e.g. 1.4 units ahead.
      horOffset.y = 0;
      horOffset = horOffset.normalized;
      horOffset *= NonVRPositionOffset;

      transform.position = HeadTransform.position + horOffset;
      transform.rotation = Quaternion.LookRotation(horOffset, Vector3.up);
   }
}
