/*
 * Lazy registry keyed by event class, so every caller asking for the same class gets one shared
 * instance, created on first request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;


namespace EventSystem
{
  public class GlobalEvents
  {
    private static readonly Dictionary<Type, EventBase> eventMap = new Dictionary<Type, EventBase>();

    /// <summary>
    /// Both overloads share one map keyed by T alone; U only constrains T.
    /// </summary>
    public static T GetEvent<T, U>() where T : EventBase<U>, new()
    {
      var type = typeof(T);
      if (!eventMap.TryGetValue(type, out var output))
      {
        output = new T();
        eventMap[type] = output;
      }
      return (T)output;
    }
    
    public static T GetEvent<T>() where T : EventBase, new()
    {
      var type = typeof(T);
      if (!eventMap.TryGetValue(type, out var output))
      {
        output = new T();
        eventMap[type] = output;
      }
      return (T)output;
    }
    
  }
}
