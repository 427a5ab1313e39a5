/*
 * Keeps a static registry that maps a Type to a list of objects, so code can register an object
 * under an interface and look it up later. Registering appends to that type's list, duplicates
 * included. Both lookups return only the first object registered, cast with as, or null when the
 * list is empty or the cast fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class InterfaceTable {

    static public void RegisterObject(Type interfaceType, object obj) {
        List<object> objects;
        if (m_objectsByInterface.ContainsKey(interfaceType)) {
            objects = m_objectsByInterface[interfaceType];
            objects.Add(obj);
            return;
        }

        objects = new List<object>(1) {obj};

        m_objectsByInterface.Add(interfaceType, objects);
    }

    static public T GetInterface<T>() where T : class {
        List<object> objects = null;
        m_objectsByInterface.TryGetValue(typeof(T), out objects);
        if (objects == null || objects.Count <= 0) {
            return null;
        }

        return objects[0] as T;
    }

    static public TObject GetObject<TObject, TInterface>() where TObject : class {
        List<object> objects = null;
        m_objectsByInterface.TryGetValue(typeof(TInterface), out objects);
        if (objects == null || objects.Count <= 0) {
            return null;
        }

        return objects[0] as TObject;
    }

    private static Dictionary<Type, List<object>> m_objectsByInterface = new Dictionary<Type, List<object>>();
}
