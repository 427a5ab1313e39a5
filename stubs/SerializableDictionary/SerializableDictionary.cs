// Stand-in for the SerializableDictionary helper (a Dictionary that Unity's inspector can serialize).
using System;
using System.Collections.Generic;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
