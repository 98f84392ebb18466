/*
 * Plays a monologue only once across sessions: the first Player entry sets a PlayerPrefs flag and
 * starts it, and on later loads a flagged trigger destroys itself.
 */
using UnityEngine;

public class MonologueTrigger : MonoBehaviour
{
    public MonologueSystem monologueSystem;
    public string monologueID; // уникальный ID

    private string GetKey()
    {
        // The key is the ID appended to a fixed prefix, so triggers sharing an ID share one flag.
        return "Monologue" + monologueID;
    }

    void Start()
    {
        // Уже проигрывался → уничтожаем триггер
        if (PlayerPrefs.GetInt(GetKey(), 0) == 1)
        {
            Destroy(gameObject);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") &&
            PlayerPrefs.GetInt(GetKey(), 0) == 0)
        {
            // Помечаем как проигранный
            PlayerPrefs.SetInt(GetKey(), 1);
            // Written to disk right away rather than left until quit.
            PlayerPrefs.Save();

            monologueSystem.StartMonologue();
        }
    }
}
