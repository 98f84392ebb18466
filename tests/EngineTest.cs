/*
 * Resets the shared static engine host and event bus before each test and the host after it, and
 * runs tests one at a time because they share that state.
 */
using System;
using PSXGame.Triggers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on a clean engine.</summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        EngineHost.Reset();
        EngineHost.Echo = false;
        GameEventBus.Clear();
    }

    public void Dispose() => EngineHost.Reset();
}
