/*
 * Runs a scripted monster chase. Execute finds the player, the main camera's look and Cinemachine
 * components and the player's movement, then starts ChaseSequence. That coroutine freezes controls
 * and spawns the monster behind the player. It turns the player to face the monster and back, then
 * takes the camera from the brain and films from a point on the monster while the monster steers
 * toward the player. It ends when time runs out or the end trigger fires, then eases the camera
 * back, restores controls, destroys the monster and may fire a follow-up trigger. Fields set in
 * Execute are shared with ChaseSequence and RestorePlayer.
 */
using System.Collections;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering;

namespace PSXGame.Triggers
{
    public class MonsterChaseAction : MonoBehaviour, IAction
    {
        [Header("Монстр")]
        [SerializeField] private GameObject monsterPrefab;
        /// <summary>
        /// Distance in world units behind the player where the monster appears.
        /// </summary>
        [SerializeField] private float spawnDistance = 3f;
        [SerializeField] private float monsterSpeed = 3f;
        /// <summary>
        /// Seconds the monster stands in its idle animation before the player turns around.
        /// </summary>
        [SerializeField] private float spawnDelay = 2f;

        [Header("Анимация")]
        [SerializeField] private string idleAnimation = "idle";
        [SerializeField] private string runAnimation = "running";

        [Header("Постановка — поворот игрока")]
        [SerializeField] private float lookAtMonsterDuration = 1f;
        /// <summary>
        /// Seconds the player holds still facing the monster before turning back.
        /// </summary>
        [SerializeField] private float lookAtMonsterPause = 1.5f;
        [SerializeField] private float lookReturnDuration = 0.8f;

        [Header("Камера погони")]
        [SerializeField] private string camPointName = "ChaseCamPoint";
        /// <summary>
        /// Only used when endByTrigger is false.
        /// </summary>
        [SerializeField] private float chaseDuration = 8f;

        [Header("После погони")]
        [SerializeField] private float fadeOutTime = 1f;
        [SerializeField] private float soundVolume = 1f;

        [Tooltip("Если true — погоня заканчивается по триггеру, время игнорируется")]
        [SerializeField] private bool endByTrigger = false;
        [Tooltip("ID триггера который заканчивает погоню (если endByTrigger = true) или запускается после")]
        [SerializeField] private string onEndTriggerID;

        [Header("Эффект камеры монстра")]
        [SerializeField] private Volume chaseVolume;

        [Header("Звуки")]
        [SerializeField] private AudioClip spawnSound;
        [SerializeField] private AudioClip chaseMusic;

        /// <summary>
        /// Created once on the first Execute as a non-spatial source and reused for the looping
        /// chase music.
        /// </summary>
        private AudioSource _audioSource;
        private GameObject _monster;
        private Transform _player;
        private MouseLook _mouseLook;
        private PlayerMovement _playerMovement;
        private CinemachineBrain _brain;
        /// <summary>
        /// Written by OnEndTriggerFired and read by the chase loop, and reset at every Execute.
        /// </summary>
        private bool _chaseEnded = false;

        public void Execute(GameObject source)
        {
            _player = GameObject.FindWithTag("Player")?.transform;
            _mouseLook = Camera.main?.GetComponent<MouseLook>();
            _brain = Camera.main?.GetComponent<CinemachineBrain>();
            _playerMovement = _player?.GetComponent<PlayerMovement>();
            _chaseEnded = false;

            // Only added when none is cached, so repeated executions share one AudioSource.
            if (_audioSource == null) _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.spatialBlend = 0f;
            _audioSource.playOnAwake = false;

            if (endByTrigger && !string.IsNullOrEmpty(onEndTriggerID))
                GameEventBus.Subscribe("trigger_fired", OnEndTriggerFired);

            // Without a player or prefab nothing spawns and the controls are left untouched.
            if (_player == null || monsterPrefab == null) return;
            StartCoroutine(ChaseSequence());
        }

        private void OnEndTriggerFired(object data)
        {
            // Ignores payloads that are not strings and any other trigger ID. It unsubscribes
            // after the first match, so it ends at most one chase per subscription.
            if (data is not string id || id != onEndTriggerID) return;
            _chaseEnded = true;
            GameEventBus.Unsubscribe("trigger_fired", OnEndTriggerFired);
        }

        IEnumerator ChaseSequence()
        {
            // Both controls are locked for the staged turn. Movement comes back just before the
            // chase loop, but looking stays off until RestorePlayer.
            if (_playerMovement != null) _playerMovement.canMove = false;
            if (_mouseLook != null) _mouseLook.canLook = false;

            // Монстр появляется сзади игрока
            Vector3 spawnPos = _player.position - _player.forward * spawnDistance;
            // Forcing the player's height keeps a tilted forward vector from placing the monster
            // above or below the player.
            spawnPos.y = _player.position.y;
            // The monster takes the player's rotation, so from behind it faces the player's back.
            _monster = Instantiate(monsterPrefab, spawnPos, _player.rotation);

            // Звук появления
            if (spawnSound != null)
            {
                // The spawn sound is played from a fully 3D source on the monster, so it is heard
                // from behind, and the source goes away with the monster.
                var spawnSource = _monster.AddComponent<AudioSource>();
                spawnSource.spatialBlend = 1f;
                spawnSource.playOnAwake = false;
                spawnSource.PlayOneShot(spawnSound, soundVolume);
            }

            // Idle анимация монстра
            var anim = _monster.GetComponent<Animator>();
            if (anim != null && !string.IsNullOrEmpty(idleAnimation))
                anim.Play(idleAnimation, 0, 0f);

            yield return new WaitForSeconds(spawnDelay);

            // Игрок поворачивается к монстру
            Quaternion startRot = _player.rotation;
            // A 180 degree yaw from the start, so the player ends up facing the spawn point.
            Quaternion targetRot = _player.rotation * Quaternion.Euler(0, 180f, 0);
            float elapsed = 0f;
            while (elapsed < lookAtMonsterDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / lookAtMonsterDuration;
                // Smoothstep easing. For example, t = 0.25 gives 0.15625 and t = 0.5 gives 0.5. On
                // the last frame t can pass 1, so the assignment after the loop snaps to the exact
                // target.
                float smooth = t * t * (3f - 2f * t);
                _player.rotation = Quaternion.Slerp(startRot, targetRot, smooth);
                yield return null;
            }
            _player.rotation = targetRot;
            yield return new WaitForSeconds(lookAtMonsterPause);

            // Возвращается
            elapsed = 0f;
            while (elapsed < lookReturnDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / lookReturnDuration;
                float smooth = t * t * (3f - 2f * t);
                _player.rotation = Quaternion.Slerp(targetRot, startRot, smooth);
                yield return null;
            }
            _player.rotation = startRot;

            // Монстр бежит
            if (anim != null && !string.IsNullOrEmpty(runAnimation))
                anim.Play(runAnimation, 0, 0f);

            // Музыка погони
            if (chaseMusic != null)
            {
                _audioSource.clip = chaseMusic;
                _audioSource.loop = true;
                _audioSource.Play();
            }

            // Ищем ChaseCamPoint на монстре
            var camPoint = FindChildByName(_monster.transform, camPointName);
            // With no camera point the chase cannot be filmed, so the music stops, controls and the
            // brain are handed back and the monster is left standing.
            if (camPoint == null)
            {
                Debug.LogWarning($"[MonsterChase] '{camPointName}' not found!");
                _audioSource.Stop();
                RestorePlayer();
                yield break;
            }

            // Ищем кость головы
            var headBone = FindChildByName(_player, "mixamorig:Head");
            // Falls back to the player root when the rig has no bone with that name.
            var lookTarget = headBone != null ? headBone : _player;

            // Камера по кости — независима от поворотов
            if (_brain != null) _brain.enabled = false;

            // Включаем эффект камеры монстра
            if (chaseVolume != null)
                chaseVolume.gameObject.SetActive(true);

            if (_playerMovement != null) _playerMovement.canMove = true;

            // Ждём конца погони
            elapsed = 0f;
            // Stops early if the monster is destroyed. In trigger mode only the flag ends the
            // loop, and elapsed keeps counting but is ignored.
            while (_monster != null && (endByTrigger ? !_chaseEnded : elapsed < chaseDuration))
            {
                elapsed += Time.deltaTime;

                // Монстр движется к игроку
                Vector3 dir = (_player.position - _monster.transform.position).normalized;
                dir.y = 0;
                if (dir != Vector3.zero)
                    _monster.transform.rotation = Quaternion.Slerp(
                        _monster.transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 5f);
                _monster.transform.position += dir * monsterSpeed * Time.deltaTime;

                // Жесткая привязка камеры к точке на монстре
                Camera.main.transform.position = camPoint.position;
                Camera.main.transform.rotation = Quaternion.LookRotation(
                    (lookTarget.position - camPoint.position).normalized);

                yield return null;
            }

            // Конец погони
            if (_audioSource != null) _audioSource.Stop();
            if (chaseVolume != null)
                chaseVolume.gameObject.SetActive(false);

            yield return new WaitForSeconds(fadeOutTime);

            // Камера обратно к игроку
            var cameraRoot = GameObject.Find("CameraRoot")?.transform;
            if (cameraRoot != null)
            {
                float t = 0f;
                Vector3 fromPos = Camera.main.transform.position;
                Quaternion fromRot = Camera.main.transform.rotation;
                Vector3 toPos = cameraRoot.position;
                Quaternion toRot = cameraRoot.rotation;
                while (t < 1f)
                {
                    // t rises by 5 per second, so the return takes about 0.2 seconds. Lerp and
                    // Slerp clamp t, so an overshoot lands exactly on CameraRoot.
                    t += Time.deltaTime * 5f;
                    Camera.main.transform.position = Vector3.Lerp(fromPos, toPos, t);
                    Camera.main.transform.rotation = Quaternion.Slerp(fromRot, toRot, t);
                    yield return null;
                }
                // Reparenting under CameraRoot with a zeroed local pose makes the camera follow
                // the player again.
                Camera.main.transform.SetParent(cameraRoot);
                Camera.main.transform.localPosition = Vector3.zero;
                Camera.main.transform.localRotation = Quaternion.identity;
            }

            RestorePlayer();
            if (_monster != null) Destroy(_monster);

            // Only in timed mode, because in trigger mode the ID has already served as the end
            // signal.
            if (!endByTrigger && !string.IsNullOrEmpty(onEndTriggerID))
                TriggerManager.Instance.TryFire(onEndTriggerID, null);
        }

        /// <summary>
        /// Shared by the early exit for a missing camera point and by the normal end of the chase.
        /// </summary>
        private void RestorePlayer()
        {
            if (_brain != null) _brain.enabled = true;
            if (_mouseLook != null) _mouseLook.canLook = true;
            if (_playerMovement != null) _playerMovement.canMove = true;
        }

        /// <summary>
        /// Returns the first transform, the parent included, whose name matches exactly, or null.
        /// GetComponentsInChildren without arguments skips inactive children.
        /// </summary>
        private Transform FindChildByName(Transform parent, string name)
        {
            foreach (var t in parent.GetComponentsInChildren<Transform>())
                if (t.name == name) return t;
            return null;
        }
        /// <summary>
        /// A chase cannot be reversed, so Undo does nothing.
        /// </summary>
        public void Undo() { }
    }
}
