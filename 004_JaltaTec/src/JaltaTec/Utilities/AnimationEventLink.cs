/*
 * Lets animation events call registered actions by name. AddEvent stores an action under its
 * target GameObject's name and the action's method name. It returns the "object|method" string,
 * which an animation event passes as its string argument when it calls CallEvent, the method named
 * by FunctionName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JaltaTec.Utilities
{
    /// <summary>Exposing all callbacks in Unity's animation system to the registered MonoBehaviours.</summary>
    public class AnimationEventLink : MonoBehaviour
    {
        public const string FunctionName = "CallEvent";

        private Dictionary<string, Dictionary<string, Action>> actions = new Dictionary<string, Dictionary<string, Action>>();

        public string AddEvent(GameObject targetObject, Action action)
        {
            if (!actions.ContainsKey(targetObject.name))
            {
                actions.Add(targetObject.name, new Dictionary<string, Action>());
            }

            // A second action with the same object name and method name is ignored and the first
            // one stays registered, even when it comes from a different object that shares the
            // name.
            if (!actions[targetObject.name].ContainsKey(action.Method.Name))
            {
                actions[targetObject.name].Add(action.Method.Name, action);
            }

            return GetEventCallArgumentString(targetObject, action);
        }

        public void CallEvent(string args)
        {
            // Object and method names must not contain '|'; a key that was never registered makes
            // the dictionary lookup throw.
            string[] components = args.Split('|');
            if (actions[components[0]][components[1]] != null)
            {
                actions[components[0]][components[1]]();
            }
        }

        public static string GetEventCallArgumentString(GameObject targetObject, Action action)
        {
            string objectName = targetObject.name;
            string actionName = action.Method.Name;

            return string.Format("{0}|{1}", objectName, actionName);
        }
    }
}
