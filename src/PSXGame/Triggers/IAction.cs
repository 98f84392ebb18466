/*
 * Defines an action that runs with a source object and can be undone, a boolean condition, and an
 * All/Any mode.
 */
using UnityEngine;

namespace PSXGame.Triggers
{
    public enum ConditionMode
    {
        All,
        Any,
    }

    public interface IAction
    {
        void Execute(GameObject source);
        void Undo();
    }

    public interface ICondition
    {
        bool Evaluate();
    }
}
