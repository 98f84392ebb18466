/*
 * Global publish/subscribe keyed by event name. Subscribe adds a callback at most once per name.
 * Raise calls a snapshot of the listeners and logs each callback's exception separately. Clear
 * drops every subscription. The map is static, so it outlives any single scene until Clear is
 * called.
 */
using System;
using System.Collections.Generic;

namespace PSXGame.Triggers
{
    public static class GameEventBus
    {
        private static readonly Dictionary<string, List<Action<object>>> _listeners = new();

        public static void Subscribe(string eventName, Action<object> callback)
        {
            if (!_listeners.ContainsKey(eventName))
                _listeners[eventName] = new List<Action<object>>();

            // Delegate equality compares target and method, so subscribing the same instance
            // method twice has no effect.
            if (!_listeners[eventName].Contains(callback))
                _listeners[eventName].Add(callback);
        }

        public static void Unsubscribe(string eventName, Action<object> callback)
        {
            // Unknown names are ignored. An emptied list stays in the map.
            if (_listeners.TryGetValue(eventName, out var list))
                list.Remove(callback);
        }

        public static void Raise(string eventName, object data = null)
        {
            // Raising an event with no subscribers does nothing.
            if (!_listeners.TryGetValue(eventName, out var list)) return;

            // Копия списка — безопасно при Unsubscribe во время вызова
            foreach (var cb in list.ToArray())
            {
                try { cb(data); }
                catch (Exception e)
                { UnityEngine.Debug.LogError($"[GameEventBus] Error in '{eventName}': {e}"); }
            }
        }

        /// <summary>
        /// Removes all listeners for every event.
        /// </summary>
        public static void Clear() => _listeners.Clear();
    }
}
