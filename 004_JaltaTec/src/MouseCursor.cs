/*
 * Shows a software cursor texture while the input manager reports the pointer over interactive UI,
 * and the system cursor otherwise. Start picks cursorS for a screen height below 2160 and cursorM
 * otherwise, so 1080 gives cursorS. The static isInteractive flag makes SetCursor run only when
 * that state changes, not on every frame.
 */
using UnityEngine;

public class MouseCursor : MonoSingleton<MouseCursor> {

    [SerializeField] public Texture2D cursorL;
    [SerializeField] public Texture2D cursorM;
    [SerializeField] public Texture2D cursorS;

    private Texture2D cursor;

    private static bool isInteractive;

    // Use this for initialization
    public void Start() {
        if (Screen.currentResolution.height < 2160)
            cursor = cursorS;
        else
            cursor = cursorM;
    }

    public static void ShowInteractiveCursor(bool show) {
	    if (show && !isInteractive) {
            Cursor.SetCursor(MouseCursor.Instance.cursor, Vector2.zero, CursorMode.ForceSoftware);
            isInteractive = true;
	    } else if (!show && isInteractive) {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            isInteractive = false;
		}
    }

    public void Update() {
	    // Special UI counts like ordinary UI, but non-interactive UI overrides both and keeps the
	    // default cursor.
	    if ((JaltaTec.InputManagement.InputManager.Instance.IsOverUI || JaltaTec.InputManagement.InputManager.Instance.IsOverSpecialUI) && !JaltaTec.InputManagement.InputManager.Instance.IsOverNonInteractiveUI) {
		    ShowInteractiveCursor (true);
		    return;
	    }

	    ShowInteractiveCursor (false);
    }
}
