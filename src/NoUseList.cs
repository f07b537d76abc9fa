/*
 * Declares serializable, otherwise empty subclasses of Dictionary and List. The dictionary keeps
 * the SerializationInfo constructor that runtime deserialization of a Dictionary calls.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

[Serializable]
public class NoUseDictionary<TKey,TValue> : Dictionary<TKey,TValue>
{
    [HideInInspector]
    public bool hi;
    private NoUseDictionary(SerializationInfo info, StreamingContext context) : base (info, context) { }
}

[Serializable]
public class NoUseList<T> : List<T>
{}
