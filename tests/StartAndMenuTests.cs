/*
 * Checks start-up and menu behaviour: Bootstrap loading its first scene or logging an error for an
 * unknown one, and the quit button's click.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartAndMenuTests : EngineTest
{
    [Fact]
    public void BootstrapLoadsItsFirstScene()
    {
        bool menuBuilt = false;
        EngineHost.RegisterScene("MainMenu", () => menuBuilt = true);
        EngineHost.Build(() => new GameObject("Bootstrap").AddComponent<Bootstrap>());
        EngineHost.Step();

        // By default Bootstrap loads MainMenu, runs its registered builder and removes its own
        // object.
        Assert.True(menuBuilt);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Null(GameObject.Find("Bootstrap"));
    }

    [Fact]
    public void UnknownFirstSceneLogsAnErrorAndLoadsNothing()
    {
        EngineHost.Build(() => new GameObject("Bootstrap").AddComponent<Bootstrap>().firstScene = "Nowhere");
        EngineHost.Step();

        Assert.Contains(EngineHost.Errors, e => e.Contains("Nowhere"));
        // An unregistered scene logs an error naming it, and the Bootstrap object stays.
        Assert.NotNull(GameObject.Find("Bootstrap"));
    }

    [Fact]
    public void QuitButtonClickQuitsAndIsLogged()
    {
        GameObject quit = null;
        EngineHost.Build(() =>
        {
            quit = new GameObject("QuitButton");
            var button = quit.AddComponent<Button>();
            button.onClick.AddListener(quit.AddComponent<ExitGame>().QuitGame);
            quit.AddComponent<ButtonDebug>();
        });
        EngineHost.Step();
        Assert.False(EngineHost.QuitRequested);

        // One click calls QuitGame through onClick, and ButtonDebug logs the click message exactly
        // once.
        EngineHost.Click(quit);

        Assert.True(EngineHost.QuitRequested);
        Assert.Single(EngineHost.Log, l => l.message == "POINTER CLICK ON BUTTON");
    }
}
