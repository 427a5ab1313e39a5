// Stand-in for Unity's Animator, AnimationClip and RuntimeAnimatorController (engine host; see README).
// No controller assets exist, so the plain rule is: a trigger (or Play) starts a state of that name which
// ends after a short fixed time; when it ends, the clip-end events the project's receivers expect are sent
// to the Animator's GameObject by method name, as Unity's animation events are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimationClip : Object
    {
    }

    /// <summary>Keeps its parameters and the state it plays; runs a state's end event after StateLength seconds.</summary>
    public class Animator : MonoBehaviour
    {
        /// <summary>Seconds every state lasts.</summary>
        public const float StateLength = 0.25f;

        /// <summary>
        /// The animation events fired at the end of a state, by state name: the method the clip's event
        /// calls and its string argument. From the callers: AnimatedWindow's close and hide clips fire
        /// AnimationEvent.RunEvent("close"); PopupWindow's closing clip calls DisableWindow; YesNoDialogBox's
        /// close clip calls CloseWindow; a scene element's (SceneElementView) removal clip calls OnDisabled. Hosts may
        /// add more.
        /// </summary>
        public static readonly Dictionary<string, (string method, string argument)> ClipEndEvents = new Dictionary<string, (string, string)>
        {
            ["close"] = ("RunEvent", "close"),
            ["hide"] = ("RunEvent", "close"),
            ["WindowClose"] = ("DisableWindow", null),
            ["WindowCloseAnimation"] = ("CloseWindow", null),
            ["Removal"] = ("OnDisabled", null),
        };

        private static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private readonly List<int> triggers = new List<int>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private string state;
        private float stateTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name)
                {
                    h = (h ^ c) * 16777619;
                }
                lock (names)
                {
                    names[h] = name;
                }
                return h;
            }
        }

        private static string NameOf(int hash)
        {
            lock (names)
            {
                return names.TryGetValue(hash, out var n) ? n : hash.ToString();
            }
        }

        /// <summary>An inactive Animator ignores triggers, as in Unity.</summary>
        public void SetTrigger(int id)
        {
            if (isActiveAndEnabled)
            {
                triggers.Remove(id);
                triggers.Add(id);
            }
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => triggers.RemoveAll(t => t == id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void SetBool(int id, bool value) => bools[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void Play(string stateName)
        {
            state = stateName;
            stateTime = 0f;
        }

        /// <summary>Calls the named method (any access, no or one string parameter) on each behaviour of this object.</summary>
        private void SendEvent(string method, string argument)
        {
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1);
                    if (m != null)
                    {
                        try
                        {
                            m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { argument });
                        }
                        catch (TargetInvocationException ex)
                        {
                            Debug.LogException(ex.InnerException ?? ex);
                        }
                        break;
                    }
                }
            }
        }

        private void Update()
        {
            if (triggers.Count > 0)
            {
                int id = triggers[triggers.Count - 1];
                triggers.Clear();
                Play(NameOf(id));
            }
            if (state == null)
            {
                return;
            }
            stateTime += Time.deltaTime * speed;
            if (stateTime >= StateLength)
            {
                string ended = state;
                state = null;
                if (ClipEndEvents.TryGetValue(ended, out var e))
                {
                    SendEvent(e.method, e.argument);
                }
            }
        }
    }
}
