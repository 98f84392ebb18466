using System;
using System.Collections.Generic;
using UnityEngine;

namespace PSXGame.Triggers
{
    /// <summary>
    /// Serializable lists of trigger IDs, split into fired, disabled and enabled, in a form Unity
    /// can serialize.
    /// </summary>
    [Serializable]
    public class TriggerSaveData
    {
        public List<string> firedIDs    = new();
        public List<string> disabledIDs = new();
        public List<string> enabledIDs  = new();
    }
}
