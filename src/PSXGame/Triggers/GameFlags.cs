/*
 * Session-wide boolean flags keyed by string. Set writes a value and raises "flag_changed" on
 * GameEventBus with a FlagChangedData payload. Get reads a missing key as false. Reset and
 * ResetAll remove keys without raising any event.
 */
using System.Collections.Generic;

namespace PSXGame.Triggers
{
    public static class GameFlags
    {
        private static readonly Dictionary<string, bool> _flags = new();

        public static void Set(string key, bool value)
        {
            _flags[key] = value;
            // Raised on every Set, even when the value does not change.
            GameEventBus.Raise("flag_changed", new FlagChangedData(key, value));
        }

        /// <summary>
        /// A missing key reads as false, so a GameFlagCondition expecting false passes for a flag
        /// that was never set. Use Has to tell the two apart.
        /// </summary>
        public static bool Get(string key) => _flags.TryGetValue(key, out var v) && v;

        public static bool Has(string key) => _flags.ContainsKey(key);

        public static void Reset(string key) => _flags.Remove(key);

        public static void ResetAll() => _flags.Clear();

        public readonly struct FlagChangedData
        {
            public readonly string Key;
            public readonly bool   Value;
            public FlagChangedData(string k, bool v) { Key = k; Value = v; }
        }
    }
}
