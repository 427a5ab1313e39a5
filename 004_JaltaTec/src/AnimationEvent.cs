/*
 * Keeps named callback lists that animation events run by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationEvent : MonoBehaviour
{
    private Dictionary<string, Action> eventsByName = new Dictionary<string, Action>();
    
    public void Subscribe(string eventName, Action action)
    {
        if (!eventsByName.ContainsKey(eventName))
        {
            // Seeding each name with an empty delegate lets += add to an existing entry.
            eventsByName.Add(eventName, () => { });
        }

        eventsByName[eventName] += action;
    }

    public void Unsubscribe(string eventName, Action action)
    {
        if (!eventsByName.ContainsKey(eventName))
        {
            // Unsubscribing from a name never subscribed throws, while running an unknown name
            // does nothing.
            throw new Exception($"{typeof(AnimationEvent)} does not containt event {eventName}");
        }

        eventsByName[eventName] -= action;
    }

    /// <summary>
    /// Being private, it is reachable from outside only through Unity's by-name calls, such as
    /// animation clip events.
    /// </summary>
    private void RunEvent(string eventName)
    {
        if (eventsByName.TryGetValue(eventName, out Action action))
        {
            action.InvokeIfNotNull();
        }
    }
}
