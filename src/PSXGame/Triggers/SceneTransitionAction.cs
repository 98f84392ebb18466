/*
 * Saves game state and loads another scene. Execute picks the player and starts Transition.
 * Transition hides the hint, plays a sound and applies time and weather at once. It then toggles
 * the listed triggers and writes the player's pose, the trigger save data and quest progress into
 * PlayerPrefs. Finally it flushes PlayerPrefs, fades out and loads sceneName. Every save is
 * written before the fade starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PSXGame.Quests;
using UnityEngine.SceneManagement;

namespace PSXGame.Triggers
{
    public class SceneTransitionAction : MonoBehaviour, IAction
    {
        [Header("Сцена")]
        [SerializeField] private string sceneName;

        [Header("UI")]
        [SerializeField] private TransitionUI transitionUI;

        [Header("Звук")]
        [SerializeField] private AudioClip transitionSound;
        [SerializeField, Range(0f, 1f)] private float soundVolume = 1f;

        [Header("Окружение")]
        [SerializeField] private bool changeTime;
        /// <summary>
        /// Used only when changeTime is set, and applied without animation.
        /// </summary>
        [SerializeField] private float targetTime;
        [SerializeField] private bool changeWeather = false;
        [SerializeField] private EnvironmentController.WeatherType targetWeather;

        [Header("Триггеры после перехода")]
        [SerializeField] private List<string> enableTriggersOnTransition = new List<string>();
        [SerializeField] private List<string> disableTriggersOnTransition = new List<string>();

        private AudioSource _audioSource;
        private Transform _player;

        void Awake()
        {
            // A non-spatial AudioSource so the transition sound plays at full volume regardless of
            // position.
            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _audioSource.spatialBlend = 0f;
        }

        public void Execute(GameObject source)
        {
            // The triggering object takes precedence over the object tagged Player.
            _player = source != null ? source.transform : GameObject.FindWithTag("Player")?.transform;
            StartCoroutine(Transition());
        }

        public void Undo() { }

        IEnumerator Transition()
        {
            if (transitionUI != null)
                transitionUI.ShowHint(false);

            // Звук
            if (transitionSound != null)
                _audioSource.PlayOneShot(transitionSound, soundVolume);

            // Время и погода
            if (changeTime && EnvironmentController.Instance != null)
                EnvironmentController.Instance.SetTime(targetTime, false);
            if (changeWeather && EnvironmentController.Instance != null)
                EnvironmentController.Instance.SetWeatherImmediate(targetWeather);


            // Toggled before GetSaveData, so the saved trigger state already contains these
            // changes.
            foreach (var id in enableTriggersOnTransition)
                TriggerManager.Instance.Enable(id);
            foreach (var id in disableTriggersOnTransition)
                TriggerManager.Instance.Disable(id);

            if (_player != null)
            {
                // Keys are prefixed with the name of the scene being left. A scene named "Forest"
                // stores "Forest_px", "Forest_py", "Forest_pz" and "Forest_ry".
                string scene = SceneManager.GetActiveScene().name;
                PlayerPrefs.SetFloat(scene + "_px", _player.position.x);
                PlayerPrefs.SetFloat(scene + "_py", _player.position.y);
                PlayerPrefs.SetFloat(scene + "_pz", _player.position.z);
                // 180 degrees is added, so a player at yaw 30 is stored as 210, facing away from
                // the direction they were heading. The value can exceed 360.
                PlayerPrefs.SetFloat(scene + "_ry", _player.eulerAngles.y + 180f);
            }

            var saveData = TriggerManager.Instance.GetSaveData();
            PlayerPrefs.SetString("trigger_save", JsonUtility.ToJson(saveData));
            SaveQuestState();
            // Flushes PlayerPrefs to storage before the scene is replaced.
            PlayerPrefs.Save();

            // UI
            if (transitionUI != null)
                yield return StartCoroutine(transitionUI.FadeIn());
            else
                yield return new WaitForSeconds(0.5f);

            SceneManager.LoadScene(sceneName);
        }


        /// <summary>
        /// With no active quest it removes "active_quest_id". Otherwise it stores the quest ID and
        /// each objective's count and completion by index, for example "quest_q1_obj_0_count" and
        /// "quest_q1_obj_0_complete" (1 or 0).
        /// </summary>
        void SaveQuestState()
        {
            var quest = QuestManager.Instance.ActiveQuest;
            if (quest == null) { PlayerPrefs.DeleteKey("active_quest_id"); return; }
            PlayerPrefs.SetString("active_quest_id", quest.questID);
            for (int i = 0; i < quest.objectives.Count; i++)
            {
                var obj = quest.objectives[i];
                PlayerPrefs.SetInt($"quest_{quest.questID}_obj_{i}_count", obj.currentCount);
                PlayerPrefs.SetInt($"quest_{quest.questID}_obj_{i}_complete", obj.isComplete ? 1 : 0);
            }
        }
    }
}
