/*
 * Loads the scene named by firstScene on the first frame, handing off control immediately.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour
{
    [Tooltip("Название сцены которая загрузится после Bootstrap")]
    public string firstScene = "MainMenu";

    void Start()
    {
        SceneManager.LoadScene(firstScene);
    }
}
