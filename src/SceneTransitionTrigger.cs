/*
 * Loads nextSceneName when the player stands in this trigger and presses the Interact action,
 * after storing return data in PlayerPrefs. Entering and leaving the trigger toggle the hint and
 * vignette on transitionUI. Transition saves the player's position and reversed yaw under keys
 * prefixed by the current scene name. It also saves the fired trigger IDs as JSON and the active
 * quest's objective progress, then waits for transitionUI.FadeIn to finish before loading.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using PSXGame.Triggers;
using PSXGame.Quests;

public class SceneTransitionTrigger : MonoBehaviour
{
    [Header("Scene")]
    public string nextSceneName;

    [Header("UI")]
    public TransitionUI transitionUI;

    [Header("Sound")]
    public AudioClip transitionSound;
    [Range(0f, 1f)] public float soundVolume = 1f;

    bool playerInside;
    bool transitioning;
    Transform player;
    AudioSource _audioSource;

    void Start()
    {
        _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.playOnAwake = false;
        _audioSource.spatialBlend = 0f;
        AudioRouter.RouteToSFX(_audioSource);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        player = other.transform;
        playerInside = true;
        transitionUI.ShowHint(true);
        transitionUI.SetVignette(true);
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        playerInside = false;
        transitionUI.ShowHint(false);
        transitionUI.SetVignette(false);
    }

    void Update()
    {
        if (!playerInside || transitioning) return;
        if (SettingsManager.Instance.GetKeyDown("Interact"))
        {
            // Setting the flag before the coroutine starts keeps presses in later frames from
            // starting a second transition.
            transitioning = true;
            StartCoroutine(Transition());
        }
    }

    IEnumerator Transition()
    {
        transitionUI.ShowHint(false);

        if (transitionSound != null)
            _audioSource.PlayOneShot(transitionSound, soundVolume);

        string currentScene = SceneManager.GetActiveScene().name;
        // Keys carry the name of the scene being left, e.g. scene Forest gives Forest_px,
        // Forest_py, Forest_pz and Forest_ry, so each scene keeps its own return point.
        PlayerPrefs.SetFloat(currentScene + "_px", player.position.x);
        PlayerPrefs.SetFloat(currentScene + "_py", player.position.y);
        PlayerPrefs.SetFloat(currentScene + "_pz", player.position.z);
        PlayerPrefs.SetFloat(currentScene + "_ry", player.eulerAngles.y + 180f); // +180 — развернуть игрока при возвращении
        SaveTriggerState();
        SaveQuestState();
        // Save writes the pending values to storage before the scene load.
        PlayerPrefs.Save();

        yield return StartCoroutine(transitionUI.FadeIn());
        SceneManager.LoadScene(nextSceneName);
    }

    void SaveTriggerState()
    {
        TriggerSaveData data = TriggerManager.Instance.GetSaveData();
        Debug.Log("[Save] Fired triggers: " + string.Join(", ", data.firedIDs));
        PlayerPrefs.SetString("trigger_save", JsonUtility.ToJson(data));
    }

    void SaveQuestState()
    {
        QuestSO activeQuest = QuestManager.Instance.ActiveQuest;
        if (activeQuest == null)
        {
            // Deleting the key keeps a quest ID from an earlier save from remaining when no quest
            // is active.
            PlayerPrefs.DeleteKey("active_quest_id");
            return;
        }

        PlayerPrefs.SetString("active_quest_id", activeQuest.questID);
        for (int i = 0; i < activeQuest.objectives.Count; i++)
        {
            QuestObjective objective = activeQuest.objectives[i];
            // Progress is stored per objective index. For example, quest q1 with two objectives
            // writes quest_q1_obj_0_count and quest_q1_obj_0_complete, then the same pair for
            // obj_1, with completion stored as 1 or 0.
            PlayerPrefs.SetInt($"quest_{activeQuest.questID}_obj_{i}_count", objective.currentCount);
            PlayerPrefs.SetInt($"quest_{activeQuest.questID}_obj_{i}_complete", objective.isComplete ? 1 : 0);
        }
    }
}
