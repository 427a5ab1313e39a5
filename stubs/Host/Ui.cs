// Host side of the UI stand-in (not a Unity API): the user's pointer and keyboard on UI objects, and a text
// dump of the hierarchy. Used by Player and tests.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EngineHost
{
    public static class Ui
    {
        /// <summary>
        /// Clicks the target as a user would: moves the pointer to the centre of its screen rectangle (a UI
        /// rect, or a collider seen by the main camera), presses and releases the left button over frames so
        /// that the EventSystem delivers the events to whatever is on top there. A target with no place on
        /// the screen, or with no EventSystem to deliver, gets enter/down/up/click executed on it directly.
        /// Returns the object the press went to.
        /// </summary>
        public static GameObject Click(GameObject target)
        {
            if (target == null)
            {
                return null;
            }
            if (EventSystem.current != null && EventSystem.current.isActiveAndEnabled
                && EventSystem.current.GetComponent<BaseInputModule>() != null && ScreenPoint(target, out Vector2 point))
            {
                var probe = new PointerEventData(EventSystem.current) { position = point };
                var hits = new List<RaycastResult>();
                EventSystem.current.RaycastAll(probe, hits);
                GameObject top = hits.Count > 0 ? hits[0].gameObject : null;
                if (top != target && (top == null || (!top.transform.IsChildOf(target.transform) && !target.transform.IsChildOf(top.transform))))
                {
                    Debug.LogWarning($"Click: {Path(target)} is not on top at {point} ({(top != null ? Path(top) : "nothing")} is)");
                }
                Engine.Input.MouseMove(point);
                Engine.Frame();
                Engine.Input.MouseDown();
                Engine.Frame();
                var module = EventSystem.current != null ? EventSystem.current.currentInputModule as PointerInputModule : null;
                GameObject pressed = module != null ? module.PressedObject : null;
                Engine.Input.MouseUp();
                Engine.Frame();
                return pressed;
            }
            return ClickDirectly(target);
        }

        /// <summary>Enter, down, up and click executed on the target (the handlers above it for down and click).</summary>
        private static GameObject ClickDirectly(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, eligibleForClick = true, clickCount = 1 };
            data.pointerCurrentRaycast = data.pointerPressRaycast = new RaycastResult { gameObject = target };
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerEnterHandler);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            data.pointerPress = pressed;
            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            if (pressed != null && pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target))
            {
                ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
            }
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerExitHandler);
            Engine.Frame();
            return pressed;
        }

        /// <summary>The screen point at the centre of a UI rect (through its canvas) or of a collider (through Camera.main).</summary>
        public static bool ScreenPoint(GameObject target, out Vector2 point)
        {
            point = Vector2.zero;
            if (target.transform is RectTransform rt && target.GetComponentInParent<Canvas>() is Canvas canvas)
            {
                canvas.rootCanvas.FitScreen();
                Camera cam = canvas.InScreenSpace ? null : canvas.rootCanvas.worldCamera != null ? canvas.rootCanvas.worldCamera : Camera.main;
                if (!canvas.InScreenSpace && cam == null)
                {
                    return false;
                }
                Vector3 centre = rt.TransformPoint(rt.rect.center);
                if (cam != null && cam.WorldToScreenPoint(centre).z <= 0f)
                {
                    return false;   // behind the camera
                }
                point = RectTransformUtility.WorldToScreenPoint(cam, centre);
            }
            else if (target.GetComponentInChildren<Collider>() is Collider col && Camera.main != null)
            {
                Vector3 p = Camera.main.WorldToScreenPoint(col.transform.position);
                if (p.z <= 0f)
                {
                    return false;
                }
                point = p;
            }
            else
            {
                return false;
            }
            return point.x >= 0f && point.y >= 0f && point.x < Screen.width && point.y < Screen.height;
        }

        /// <summary>
        /// Clicks the input field (on the object or below it) to focus it, then types the text in one frame. A
        /// field that does not take the focus (no EventSystem) gets the text appended directly.
        /// </summary>
        public static void TypeText(GameObject inputField, string text)
        {
            var field = inputField.GetComponentInChildren<InputField>() ?? inputField.GetComponentInParent<InputField>();
            if (field == null)
            {
                Debug.LogWarning($"TypeText: no InputField at {Path(inputField)}");
                return;
            }
            if (!field.isFocused)
            {
                Click(field.gameObject);
            }
            if (field.isFocused && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == field.gameObject)
            {
                Engine.Input.Type(text);
                Engine.Frame();
            }
            else
            {
                field.text += text;
            }
        }

        /// <summary>The loaded scenes' hierarchies: one line an object (indented), its active state and its texts.</summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            foreach (var scene in SceneManager.s_Scenes.Where(s => s.m_Loaded).ToArray())
            {
                sb.Append("scene ").Append(scene.m_Name).AppendLine(scene == SceneManager.s_DontDestroy ? " (DontDestroyOnLoad)" : "");
                foreach (var root in scene.m_Roots.Where(g => g.IsAlive).ToArray())
                {
                    Dump(root, 1, sb);
                }
            }
            return sb.ToString();
        }

        private static void Dump(GameObject go, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).Append(go.name);
            if (!go.activeSelf)
            {
                sb.AppendLine(" (inactive)");
                return;
            }
            foreach (var c in go.GetComponents<Component>())
            {
                string text = c is Text t ? t.text : c is InputField f ? f.text : null;
                if (text != null)
                {
                    sb.Append(" [").Append(c.GetType().Name).Append(": \"").Append(text.Replace("\n", "\\n")).Append("\"]");
                }
            }
            sb.AppendLine();
            for (int i = 0; i < go.transform.childCount; i++)
            {
                Dump(go.transform.GetChild(i).gameObject, depth + 1, sb);
            }
        }

        /// <summary>The object's path from its root, as Player's commands name objects.</summary>
        public static string Path(GameObject go)
        {
            var names = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                names.Insert(0, t.name);
            }
            return string.Join("/", names);
        }
    }
}
