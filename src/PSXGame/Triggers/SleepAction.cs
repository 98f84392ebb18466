/*
 * Plays a sleep cutscene. It locks controls, fades out and frees the camera from Cinemachine. It
 * then loads an outside scene additively, places the camera at a named camera there, fades in and
 * fast-forwards the clock to targetTime. It fades out, unloads the scene, sets a flag, fires a
 * trigger and raises "player_slept". Last, it puts the player back at the saved pose, eases the
 * camera to CameraRoot, re-enables the brain, fades in and restores control. _isSleeping blocks
 * overlapping runs.
 */
using System.Collections;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PSXGame.Triggers
{
    public class SleepAction : MonoBehaviour, IAction
    {
        [Header("Время")]
        [SerializeField] private float targetTime = 6f;
        /// <summary>
        /// Real seconds the fast-forward takes on screen.
        /// </summary>
        [SerializeField] private float timeSkipDuration = 2f;

        [Header("Сцена снаружи")]
        [SerializeField] private string outsideSceneName;
        [SerializeField] private string outsideCamName = "OutsideCam";

        [Header("UI")]
        [SerializeField] private TransitionUI transitionUI;

        [Header("Звук")]
        [SerializeField] private AudioClip sleepSound;
        [SerializeField, Range(0f, 1f)] private float soundVolume = 1f;

        [Header("Триггер-система")]
        [SerializeField] private string onSleepFlagKey;
        [SerializeField] private string onSleepTriggerID;

        private AudioSource _audioSource;
        private CinemachineBrain _brain;
        private MouseLook _mouseLook;
        private PlayerMovement _playerMovement;
        /// <summary>
        /// Set by Execute and cleared only at the very end of SleepSequence, so repeated calls
        /// while asleep are ignored.
        /// </summary>
        private bool _isSleeping = false;

        void Awake()
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.spatialBlend = 0f;
            _audioSource.playOnAwake = false;
        }

        public void Execute(GameObject source)
        {
            if (_isSleeping) return;
            _isSleeping = true;
            StartCoroutine(SleepSequence());
        }

        public void Undo() { }

        IEnumerator SleepSequence()
        {
            GameObject player = GameObject.FindWithTag("Player");
            _brain = Camera.main?.GetComponent<CinemachineBrain>();
            _mouseLook = Camera.main?.GetComponent<MouseLook>();
            _playerMovement = player?.GetComponent<PlayerMovement>();
            // Saved so the player can be put back exactly after the cutscene.
            Vector3 savedPos = player.transform.position;
            Quaternion savedRot = player.transform.rotation;
            var cameraRoot = GameObject.Find("CameraRoot")?.transform;
            
            if (_playerMovement != null) _playerMovement.canMove = false;
            if (_mouseLook != null) _mouseLook.canLook = false;

            if (sleepSound != null)
                _audioSource.PlayOneShot(sleepSound, soundVolume);

            // Затемнение
            if (transitionUI != null)
                yield return StartCoroutine(transitionUI.FadeIn());
            else
                yield return new WaitForSeconds(1f);

            // Отключаем камеру
            if (_brain != null) _brain.enabled = false;

            // Загружаем OutsideScene
            if (!string.IsNullOrEmpty(outsideSceneName))
            {
                // The additive load keeps the current scene, and the coroutine waits until loading
                // finishes.
                yield return SceneManager.LoadSceneAsync(
                    outsideSceneName, LoadSceneMode.Additive);

                // GameObject.Find searches every loaded scene, and the main camera copies that
                // object's pose.
                var outsideCam = GameObject.Find(outsideCamName);
                if (outsideCam != null)
                {
                    Camera.main.transform.position = outsideCam.transform.position;
                    Camera.main.transform.rotation = outsideCam.transform.rotation;
                }
            }

            // Открываем экран
            if (transitionUI != null)
                yield return StartCoroutine(transitionUI.FadeOut());
            else
                yield return new WaitForSeconds(0.5f);

            // Быстрая прокрутка времени
            if (EnvironmentController.Instance != null)
            {
                // Captured once, so each frame interpolates from the original hour and not from
                // the last written value.
                float currentTime = EnvironmentController.Instance.currentTime;
                float elapsed = 0f;
                while (elapsed < timeSkipDuration)
                {
                    elapsed += Time.deltaTime;
                    float fraction = elapsed / timeSkipDuration;
                    // Runs forward through midnight. From 22 to target 6 it lerps 22 to 30, so
                    // halfway gives 26 % 24 = 2. From 3 it runs straight to 6.
                    float newTime = Mathf.Lerp(currentTime, targetTime + (targetTime > currentTime ? 0f : 24f), fraction) % 24f;
                    EnvironmentController.Instance.currentTime = newTime;
                    yield return null;
                }
                // Snaps to the exact target, because the last frame can pass fraction 1.
                EnvironmentController.Instance.SetTime(targetTime, false);
            }
            else
                yield return new WaitForSeconds(timeSkipDuration);

            // Блэкаут
            if (transitionUI != null)
                yield return StartCoroutine(transitionUI.FadeIn());
            else
                yield return new WaitForSeconds(1f);

            // Выгружаем OutsideScene
            if (!string.IsNullOrEmpty(outsideSceneName))
                yield return SceneManager.UnloadSceneAsync(outsideSceneName);
            // Ставим флаг
            if (!string.IsNullOrEmpty(onSleepFlagKey))
                GameFlags.Set(onSleepFlagKey, true);

            // Запускаем триггер через TriggerManager
            if (!string.IsNullOrEmpty(onSleepTriggerID))
                TriggerManager.Instance.TryFire(onSleepTriggerID, null);

            // The payload is the target hour.
            GameEventBus.Raise("player_slept", targetTime);

            // Возвращаем игрока на место
            var cc = player.GetComponent<CharacterController>();
            // The CharacterController is disabled around the direct transform writes so the
            // teleport takes effect.
            if (cc != null) cc.enabled = false;
            player.transform.position = savedPos;
            player.transform.rotation = savedRot;
            if (cc != null) cc.enabled = true;

            // Возвращаем камеру к игроку
            if (cameraRoot != null)
            {
                float t = 0f;
                Vector3 fromPos = Camera.main.transform.position;
                Quaternion fromRot = Camera.main.transform.rotation;
                while (t < 1f)
                {
                    // About 0.2 seconds at 5 per second. CameraRoot is read every frame, so the
                    // camera follows it if it moves.
                    t += Time.deltaTime * 5f;
                    Camera.main.transform.position = Vector3.Lerp(fromPos, cameraRoot.position, t);
                    Camera.main.transform.rotation = Quaternion.Slerp(fromRot, cameraRoot.rotation, t);
                    yield return null;
                }
                Camera.main.transform.SetParent(cameraRoot);
                Camera.main.transform.localPosition = Vector3.zero;
                Camera.main.transform.localRotation = Quaternion.identity;
            }

            // Re-enabled only after the camera is parented back under CameraRoot.
            if (_brain != null) _brain.enabled = true;
            if (transitionUI != null)
                yield return StartCoroutine(transitionUI.FadeOut());
            else
                yield return new WaitForSeconds(0.5f);

            // Control returns only after the final fade, so the player cannot move during the
            // blackout.
            if (_playerMovement != null) _playerMovement.canMove = true;
            if (_mouseLook != null) _mouseLook.canLook = true;

            _isSleeping = false;
        }
    }
}
