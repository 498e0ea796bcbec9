/*
 * Drives a grid-based hero. Each frame it reads directional input, raycasts along the chosen
 * direction to find how far the hero slides, and tweens it there with DOTween. Input pressed while
 * a move is still running goes into one of four buffer flags, and ChoosePath replays it once
 * CanMove allows. Active enemies along a slide get delayed hits, and enemies adjacent at the end
 * of a move are queued in enemiesToDamage for a single area punch. On arrival,
 * OnCompleteMovePosition attacks first and then checks switches, secrets, doors and collectibles
 * through InteractionsManager, while health, damage feedback, death and checkpoint or door
 * highlighting are also kept here.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using Keen.Utils;
using Keen.Utils.Audio;
using Keen.Map;
using Keen.Element;
using Keen.Enemy;
using Keen.SaveLoad;
using Keen.Screen;
using Keen.Sound;

namespace Keen.Player
{
    /// <summary>
    /// Move(direction) only computes newPosition and ends the turn; the public parameterless Move()
    /// performs the tween toward that target, so it must run after Move(direction) has set
    /// newPosition.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {

        /// <summary>
        /// Set in _PickCollectible from the reached checkpoint element's currentCheckpoint.
        /// </summary>
        public CheckpointStateSerializable lastCheckpoint;

        [Header("Damage Text")]
        public GameObject damagePrefab;
        /// <summary>
        /// Found by the name "TextFeedback" in OnEnable; ShowTextDamage parents floating texts
        /// under it and uses its RectTransform size to place them.
        /// </summary>
        private GameObject textParent;

        public LayerOrganizer layerOrganizer;

        /// <summary>
        /// shakeForce/shakeTime are used when the hero is damaged; the Hit pair when a struck enemy
        /// survives and the Kill pair when it will die (see ShakeCamera).
        /// </summary>
        [Header("Camera Shake")]
        public float shakeForce;
        public float shakeTime;

        [Space(10)]
        public float shakeForceHit;
        public float shakeTimeHit;

        public float shakeForceKill;
        public float shakeTimeKill;

        [Header("Player Properties")]
        public TrailRenderer trail;
        /// <summary>
        /// Renderer of the current walk-trail instance; RearrangeOrder writes its sortingOrder.
        /// </summary>
        private ParticleSystemRenderer particleRenderer;
        /// <summary>
        /// Room index, checked only on map "1", where UpdateWalkTrail hides the sword.
        /// </summary>
        public int swordRoom;

        public GameObject swordSprite;
        public Ease easeKimMove;
        public Ease easeKimBuffer;
        /// <summary>
        /// Switched to easeKimBuffer when an input is buffered and reset to easeKimMove after every
        /// tween, so the buffer ease affects exactly one move.
        /// </summary>
        private Ease currentEase;
        /// <summary>
        /// Kept as a float but cast to int for the HUD and checked against 0 for death.
        /// </summary>
        public float healthPoints = 10;
        public Material blinkMaterial;
        /// <summary>
        /// With these values one blink is two 0.05 s steps (flash on, flash off), 0.1 s in total.
        /// </summary>
        private int totalBlinks = 1;
        private float blinkTime = 0.05f;
        private float blinkWeight = 1f;

        [Header("SoundFX")]
        public SoundClips[] _moveFree;
        public SoundClips[] _moveAtk;
        public SoundClips[] _dies;
        public SoundClips[] _takeDmg;
        public SoundClips[] _omni;

        private MapController mapController;
        /// <summary>
        /// The foreach in OnEnable leaves this at the last child of the hero; _DoBlinks reactivates
        /// that child's children after blinking.
        /// </summary>
        private Transform childTransform;

        [HideInInspector]
        public GameObject walkTrail;
        /// <summary>
        /// Prefab the current walkTrail was cloned from; comparing against it lets a room change
        /// that uses the same prefab keep the existing instance.
        /// </summary>
        private GameObject walkTrailSource;
        [HideInInspector]
        public int maxParticles;
        [HideInInspector]
        public bool isAlive = true, canMove = true, isMoving = false, isAttacking = false, firstStep = true;
        [HideInInspector]
        public Vector2 newPosition;
        [HideInInspector]
        public bool takingDamage = false;

        public Animator _kimAnimator;
        public GameObject effects;
        public Material defaultMaterial;

        public float timeWalk = 0.3f, timeAfterOmni = 0.5f, timeToDamage = 0.01f;

        private ObjectProperties lastDoorOpen;
        /// <summary>
        /// Each canMoveX is an edge latch: firing a direction clears it, and Update re-arms it only
        /// when that axis drops below 0.4, so holding a stick gives one move per push. The buffer
        /// flags hold at most one direction at a time.
        /// </summary>
        private bool bufferUp, bufferLeft, bufferRight, bufferDown, canMoveUp = true, canMoveDown = true, canMoveLeft = true, canMoveRight = true;
        /// <summary>
        /// An axis must exceed 0.7 to count as pressed but fall below 0.4 to re-arm, so values
        /// between the two never re-trigger.
        /// </summary>
        private float controllersensitivity = 0.7f;
        /// <summary>
        /// Reposition clears it; StartWalk and OnCompleteMovePosition set it. VerifyInteractions
        /// only auto-enters an autothru door while it is true.
        /// </summary>
        private bool canEnterAutoDoor;
        /// <summary>
        /// waitOmni blocks movement from the start of a punch until OmniFinished or
        /// FinishPlayerOmni. willSlashEnemy picks the attack move sound. ignoreOmni is set when a
        /// slide stops on a trap and skips the end-of-slide adjacency check for that one move.
        /// </summary>
        private bool waitOmni = false, willSlashEnemy, ignoreOmni;

        /// <summary>
        /// Adjacent enemies marked WillTakeDamage at the end of a move; AttackEnemy prunes it and
        /// PlayerStartOmni hits and clears it.
        /// </summary>
        private List<EnemyBehaviour> enemiesToDamage = new List<EnemyBehaviour>();
        /// <summary>
        /// Collects enemies slashed while the hero slides past them in MovePlayer.
        /// </summary>
        private List<EnemyBehaviour> enemiesStraight = new List<EnemyBehaviour>();

        /// <summary>
        /// Door the hero last stopped beside. The next move that actually travels closes its
        /// animation and drops its highlight.
        /// </summary>
        private DoorBehaviour lastDoor;
        /// <summary>
        /// Checkpoint currently highlighted ("Top" glow); the next Move resets its glow.
        /// </summary>
        private CheckpointElement lastCheckpointElement;
        public GameObject omniPrefab;
        public bool usingOmni = false;

        /// <summary>
        /// Counts walks started by StartWalk; Clear resets it only when the map changed.
        /// </summary>
        private int movesUsed = 0;

        private InteractionsManager IM;
        public Transform _Transform;
        public AudioListener _AudioListener;

        private InputManager InputManager;

        /// <summary>
        /// Caches the transform and the two singletons before OnEnable and Start use them.
        /// </summary>
        private void Awake()
        {
            _Transform = transform;
            IM = InteractionsManager.instance;
            InputManager = global::InputManager.instance;
        }

        public void GameStart()
        {
        }

        private LayerOrganizer senseiLO;

        /// <summary>
        /// Resolves scene references by object name, takes the Animator from the first child, then
        /// sets sorting and the trail/sword state for the current room.
        /// </summary>
        private void OnEnable()
        {
            layerOrganizer = GetComponent<LayerOrganizer>();
            mapController = GameObject.Find("MapController").GetComponent<MapController>();
            textParent = GameObject.Find("TextFeedback");
            foreach (Transform child in _Transform)
            {
                childTransform = child;
            }
            _kimAnimator = _Transform.GetChild(0).GetComponent<Animator>();
            RearrangeOrder();
            UpdateWalkTrail();
            currentEase = easeKimMove;
        }

        public void EnableSword(bool enable)
        {
            swordSprite.SetActive(enable);
            _kimAnimator.SetBool("haveSword", enable);
            if (enable) _kimAnimator.Play("keen_idle");
        }

        /// <summary>
        /// Besides rebuilding the walk trail, this sets the sword state for the room and brings the
        /// hero to front when an enemy stands close by.
        /// </summary>
        public void UpdateWalkTrail()
        {
            // The sword is hidden only in room swordRoom of map "1", and only while swordSprite is
            // assigned; every other room shows it.
            if (int.Parse(mapController.getCurrentMap()) == 1 && mapController.getCurrentRoom() == swordRoom && swordSprite)
            {
                EnableSword(false);
            }
            else
            {
                EnableSword(true);
            }

            // The trail prefab comes from the RoomManager on the first child of the current map
            // prefab.
            if (mapController._currentPfMap)
            {
                RoomManager rootRoom = mapController._currentPfMap.transform.GetChild(0).GetComponent<RoomManager>();

                // A different prefab, or none, destroys the old instance. A new one is only built
                // when the room supplies a prefab, so a room without one leaves the hero with no
                // walk trail.
                if (rootRoom.gfxWalk != walkTrailSource || rootRoom.gfxWalk == null)
                {
                    Destroy(walkTrail);
                    walkTrailSource = rootRoom.gfxWalk;

                    if (rootRoom != null && rootRoom.gfxWalk != null)
                    {
                        // Parented with worldPositionStays false so the trail sits at the hero's
                        // origin, while it copies the prefab's own rotation.
                        walkTrail = Instantiate(rootRoom.gfxWalk, Vector3.zero, Quaternion.identity);
                        walkTrail.transform.SetParent(transform, false);
                        walkTrail.transform.rotation = rootRoom.gfxWalk.transform.rotation;
                        particleRenderer = walkTrail.GetComponent<ParticleSystemRenderer>();
                        maxParticles = walkTrail.GetComponent<ParticleSystem>().maxParticles;
                        // Mirrors EnableTrail: if the line trail is currently off (time 0), the
                        // new particle trail also starts with a cap of 0.
                        walkTrail.GetComponent<ParticleSystem>().maxParticles = trail.time == 0 ? 0 : maxParticles;
                    }
                }
            }

            // Any active enemy within 1.3 units (one tile plus margin) brings the hero to the
            // front; one match is enough, so the loop breaks.
            for (int i = 0; i < IM.GetEnemies().Count; i++)
            {
                EnemyBehaviour e = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();
                if (e.isActive)
                {
                    if (Vector3.Distance(e._Transform.position, _Transform.position) <= 1.3f)
                    {
                        layerOrganizer.BringToFront();
                        break;
                    }
                }
            }
        }

        private void OnDisable()
        {
        }

        /// <summary>
        /// GamePrefs.currentHealth is both the starting health and the cap AddLife heals to.
        /// Seeding newPosition keeps the first Move() from tweening toward the origin.
        /// </summary>
        private void Start()
        {
            TurnEnemies();
            healthPoints = GamePrefs.currentHealth;
            IM._HUDController.SetLives((int)healthPoints);
            newPosition = _Transform.position;
        }

        /// <summary>
        /// Hits every queued adjacent enemy at once. killed becomes true if any of them will die,
        /// which selects the kill shake. Effects, sound and clearing only happen when the list is
        /// non-empty, so a second call does nothing.
        /// </summary>
        public void PlayerStartOmni()
        {
            bool killed = false;

            for (int i = 0; i < enemiesToDamage.Count; i++)
            {
                enemiesToDamage[i].TakeDamage(true);

                if (enemiesToDamage[i].WillDie && !killed)
                {
                    killed = true;
                }
            }

            if (enemiesToDamage.Count > 0)
            {
                layerOrganizer.RearrangeOrder();
                if (omniPrefab)
                {
                    GameObject effectCloned = Instantiate(omniPrefab, newPosition, Quaternion.identity);
                    // The effect is destroyed after its particle system's duration.
                    StartCoroutine(_DestroyOmni(effectCloned, effectCloned.GetComponent<ParticleSystem>().duration));
                }
                SoundManager.instance.PlayRandomSound(_omni);
                ShakeCamera(killed);
                enemiesToDamage.Clear();
                ResetBuffer();
            }
        }

        /// <summary>
        /// Off sets the line trail time to 0 and the walk-particle cap to 0; on restores 0.2 s and
        /// the cap saved in maxParticles.
        /// </summary>
        public void EnableTrail(bool Enable)
        {
            if (!Enable)
            {
                trail.time = 0;
                if (walkTrail)
                    walkTrail.GetComponent<ParticleSystem>().maxParticles = 0;
            }
            else
            {
                trail.time = 0.2f;
                if (walkTrail)
                    walkTrail.GetComponent<ParticleSystem>().maxParticles = maxParticles;
            }
        }

        private void TurnEnemies()
        {
            for (int i = 0; i < IM.GetEnemies().Count; i++)
            {
                EnemyBehaviour e = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();
                e.FacePlayer();
            }
        }

        /// <summary>
        /// Order per frame: keep sorting updated while sliding, handle the action button, re-arm
        /// released directions, then either start a move or buffer the input.
        /// </summary>
        void Update()
        {
            if (isMoving)
            {
                RearrangeOrder();
            }

            if (!GamePrefs.isPaused && InputManager.playerActions.Action.WasPressed && canMove)
            {
                ActionDoor();
            }

            if (InputManager.playerActions.Up.Value < 0.4)
            {
                canMoveUp = true;
            }

            if (InputManager.playerActions.Left.Value < 0.4)
            {
                canMoveLeft = true;
            }

            if (InputManager.playerActions.Right.Value < 0.4)
            {
                canMoveRight = true;
            }

            if (InputManager.playerActions.Down.Value < 0.4)
            {
                canMoveDown = true;
            }

            // When a move may start, ChoosePath consumes live input or the buffer. Otherwise a
            // fresh press is stored for later.
            if (CanMove())
            {
                ChoosePath();
            }
            else
            {
                // This early return also skips the timer below, so time spent paused, with
                // timeScale 0, with movement disabled or while entering a room is not counted.
                if (GamePrefs.isPaused || !canMove || Time.timeScale == 0 || mapController.EnteringRoom)
                {
                    return;
                }

                // Only the first pressed, armed direction in the order up, left, right, down is
                // buffered, and it replaces any earlier buffered direction.
                if (InputManager.playerActions.Up.Value > controllersensitivity && canMoveUp)
                {
                    ResetBuffer();
                    bufferUp = true;
                    currentEase = easeKimBuffer;
                }
                else if (InputManager.playerActions.Left.Value > controllersensitivity && canMoveLeft)
                {
                    ResetBuffer();
                    bufferLeft = true;
                    currentEase = easeKimBuffer;
                }
                else if (InputManager.playerActions.Right.Value > controllersensitivity && canMoveRight)
                {
                    ResetBuffer();
                    bufferRight = true;
                    currentEase = easeKimBuffer;
                }
                else if (InputManager.playerActions.Down.Value > controllersensitivity && canMoveDown)
                {
                    ResetBuffer();
                    bufferDown = true;
                    currentEase = easeKimBuffer;
                }

            }
            // The play time for GamePrefs and the missions only counts once the hero has taken its
            // first real step.
            if (!firstStep)
            {
                GamePrefs.currentTime += Time.deltaTime;
                MissionsManager.Instance.Time += Time.deltaTime;
            }
        }

        private bool BufferUsed()
        {
            return bufferDown || bufferLeft || bufferRight || bufferUp;
        }

        public void ResetBuffer()
        {
            bufferUp = false;
            bufferLeft = false;
            bufferRight = false;
            bufferDown = false;
        }

        /// <summary>
        /// Priority is up, left, right, down, with either live input or the buffer counting. A
        /// direction whose latch is not re-armed falls through, so holding up while tapping left
        /// still moves left. Each fired move disarms its latch and clears the buffer.
        /// </summary>
        private void ChoosePath()
        {
            if (InputManager.playerActions.Up.Value > controllersensitivity || bufferUp)
            {
                if (canMoveUp)
                {
                    Move(Vector2.up);
                    canMoveUp = false;
                    ResetBuffer();
                    return;
                }
            }

            if (InputManager.playerActions.Left.Value > controllersensitivity || bufferLeft)
            {
                if (canMoveLeft)
                {
                    Move(Vector2.left);
                    canMoveLeft = false;
                    ResetBuffer();
                    return;
                }
            }

            if (InputManager.playerActions.Right.Value > controllersensitivity || bufferRight)
            {

                if (canMoveRight)
                {
                    Move(Vector2.right);
                    canMoveRight = false;
                    ResetBuffer();
                    return;
                }
            }
            if (InputManager.playerActions.Down.Value > controllersensitivity || bufferDown)
            {
                if (canMoveDown)
                {
                    Move(Vector2.down);
                    canMoveDown = false;
                    ResetBuffer();
                }
            }
        }

        /// <summary>
        /// Rotates the sprite for horizontal moves, asks MovePlayer for the slide length, and for a
        /// length of 0 or more ends the map turn and offsets newPosition along the axis. For
        /// example, at x=3 a rightward result of 4 gives newPosition.x 7. A result of -1 (a door
        /// was used) leaves newPosition unchanged and does not finish the turn.
        /// </summary>
        private void Move(Vector2 direction)
        {
            int Distance = 0;

            if (lastCheckpointElement)
            {
                lastCheckpointElement.ChangeGlowOrder(string.Empty);
                lastCheckpointElement = null;
            }

            if (direction == Vector2.left)
            {
                _Transform.rotation = new Quaternion(0, 0, 0, 0);
                Distance = MovePlayer(Vector2.left);
                if (Distance >= 0)
                {
                    mapController.FinishTurn();
                    newPosition.Set(_Transform.position.x - Distance, _Transform.position.y);
                }

            }
            else if (direction == Vector2.right)
            {
                // A 180 rotation about y mirrors the hero to face right; left keeps the
                // identity-like default.
                _Transform.rotation = new Quaternion(0, 180, 0, 0);
                Distance = MovePlayer(Vector2.right);
                if (Distance >= 0)
                {
                    mapController.FinishTurn();
                    newPosition.Set(_Transform.position.x + Distance, _Transform.position.y);
                }
            }
            else if (direction == Vector2.up)
            {
                Distance = MovePlayer(Vector2.up);
                if (Distance >= 0)
                {
                    mapController.FinishTurn();
                    newPosition.Set(_Transform.position.x, _Transform.position.y + Distance);
                }
            }
            else if (direction == Vector2.down)
            {
                Distance = MovePlayer(Vector2.down);
                if (Distance >= 0)
                {
                    mapController.FinishTurn();
                    newPosition.Set(_Transform.position.x, _Transform.position.y - Distance);
                }
            }
            // Negating the hero's local Euler angles counter-rotates the listener, so its world
            // orientation stays fixed when the hero is mirrored.
            _AudioListener.transform.localEulerAngles = new Vector3(transform.localEulerAngles.x * (-1), transform.localEulerAngles.y * (-1), transform.localEulerAngles.z * (-1));

            // A real slide closes the last door, marks the hero moving, moves enemies toward the
            // destination, then queues every enemy adjacent to it, unless the slide ended on a
            // trap.
            if (Distance > 0)
            {
                // door was open
                if (lastDoor)
                {
                    lastDoor.PlayCloseAnimation();
                    lastDoor.ChangeGlowOrder(string.Empty);
                    lastDoor = null;
                }

                isMoving = true;
                EnemiesManager.instance.MoveEnemies(newPosition);

                if (!ignoreOmni)
                {
                    VerifyAdjacentCollision(null);
                }

                ignoreOmni = false;
            }
            else if (Distance == 0)
            {
                VerifyAdjacentCollision(direction);
            }

            ResetBuffer();
        }


        /// <summary>
        /// If the hero already stands on newPosition (within 0.0001), the arrival logic runs at
        /// once without a tween. Otherwise a tween with id "PlayerMove" runs StartWalk when it
        /// starts and OnCompleteMovePosition when it ends. The move sound is chosen by the
        /// willSlashEnemy flag set in MovePlayer, which is then cleared.
        /// </summary>
        public void Move()
        {
            if (UtilsFunctions.V3Equal(_Transform.position, newPosition, 0.0001f))
            {
                OnCompleteMovePosition();
            }
            else
            {
                if (firstStep)
                {
                    firstStep = false;
                }
                _Transform.DOMove(newPosition, timeWalk).OnStart(StartWalk).OnComplete(OnCompleteMovePosition).SetEase(currentEase).SetId("PlayerMove");
                currentEase = easeKimMove;
            }
            if (!willSlashEnemy)
            {
                SoundManager.instance.PlayRandomSound(_moveFree);
            }
            else
            {
                SoundManager.instance.PlayRandomSound(_moveAtk);
            }
            willSlashEnemy = false;
        }

        /// <summary>
        /// Arrival handling. Attacks resolve before interactions, and all of them are skipped if
        /// the hero died or is being hit during the move.
        /// </summary>
        public void OnCompleteMovePosition()
        {
            _kimAnimator.SetBool("move", false);

            if (isAlive && !takingDamage)
            {
                AttackEnemy();
                VerifyInteractions();
                VerifyCollectibles();
            }

            isMoving = false;
            canEnterAutoDoor = true;
        }

        /// <summary>
        /// Every condition must hold: not paused, time running, movement allowed, no move, attack,
        /// room transition, hit or punch in progress, the hero alive, and the enemies reporting
        /// free.
        /// </summary>
        private bool CanMove()
        {
            return !GamePrefs.isPaused && Time.timeScale > 0 && canMove && !isMoving && !isAttacking && !mapController.EnteringRoom && isAlive && !takingDamage && !waitOmni && mapController.EnemiesFree();
        }

        /// <summary>
        /// Heals one point only while below GamePrefs.currentHealth and returns whether it did. A
        /// null position shows the "+1" text at the hero.
        /// </summary>
        public bool AddLife(Vector3? position)
        {
            if (healthPoints < GamePrefs.currentHealth)
            {
                healthPoints++;

                IM._HUDController.AddLife();
                ShowTextDamage("+" + 1, new Color(1.0f, 1.0f, 1.0f), position);

                return true;
            }
            return false;
        }

        public void SetLives(int lifeCount)
        {
            IM._HUDController.SetLives(lifeCount);
            healthPoints = lifeCount;
        }

        /// <summary>
        /// Takes one point and one HUD life per unit of damage, so damage 3 removes three; health
        /// can drop below zero.
        /// </summary>
        public void RemoveLife(int damage)
        {
            for (int i = 0; i < damage; i++)
            {
                healthPoints = --healthPoints;
                IM._HUDController.RemoveLife();
            }
        }

        /// <summary>
        /// Clears the death animation flag and the state flags, and restores full health on both
        /// the field and the HUD.
        /// </summary>
        public void Restart()
        {
            _kimAnimator.SetBool("death", false);
            isAlive = true;
            isAttacking = false;
            isMoving = false;
            canMove = true;
            healthPoints = GamePrefs.currentHealth;
            IM._HUDController.SetLives((int)healthPoints);
        }

        /// <summary>
        /// Runs when the tween starts. It unlocks sorting changes, starts the walk animation,
        /// counts the move for this class and the missions, and advances every enemy's trap turn.
        /// </summary>
        public void StartWalk()
        {
            layerOrganizer.canChangeLayer = true;

            _kimAnimator.SetBool("move", true);
            _kimAnimator.Play("keen_move");

            isMoving = true;
            canEnterAutoDoor = true;
            movesUsed += 1;

            for (int i = 0; i < EnemiesManager.instance.GetEnemies().Count; i++)
            {
                EnemyBehaviour e = EnemiesManager.instance.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();
                e.UpdateTrapTurn();
            }

            MissionsManager.Instance.Moved += 1;
        }
        /// <summary>
        /// Only collectibles whose position exactly equals the hero's are collected, so this
        /// depends on grid-aligned positions.
        /// </summary>
        private void VerifyCollectibles()
        {

            for (int i = 0; i < IM.GetObjects().Count; i++)
            {
                ObjectProperties o = IM.GetObjects()[i];
                if (o.element.transform.position == _Transform.position && o.element.tag == "Collectible")
                {
                    IM.InteractWithCollectible(o.element);
                }
            }
        }

        /// <summary>
        /// Swaps every tracked sprite to blinkMaterial, then alternates _FlashAmount up (even
        /// steps) and down (odd steps), waiting seconds per step. With numBlinks 1 and seconds 0.05
        /// that is two steps, 0.1 s. Afterwards the default material returns and the children of
        /// childTransform are switched back on.
        /// </summary>
        private IEnumerator _DoBlinks(int numBlinks, float seconds)
        {
            int i = 0;

            for (int j = 0; j < layerOrganizer._listSprites.Count; j++)
            {
                layerOrganizer._listSprites[j].material = blinkMaterial;
            }

            while (i < numBlinks * 2)
            {
                if (
                    (i & 1) == 0)
                {
                    blinkMaterial.DOFloat(blinkWeight, "_FlashAmount", seconds);
                }
                else
                {
                    blinkMaterial.DOFloat(0f, "_FlashAmount", seconds);
                }
                yield return new WaitForSeconds(seconds);
                ++i;
            }

            for (int j = 0; j < layerOrganizer._listSprites.Count; j++)
            {
                layerOrganizer._listSprites[j].material = defaultMaterial;
            }
            foreach (Transform child in childTransform)
            {
                child.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// At 0 lives or fewer the hero is already dead, so more damage is ignored. The hero snaps
        /// to the move target, and queued attacks are dropped.
        /// </summary>
        public void TakeDamage(float damage, bool blink = true)
        {
            if (healthPoints <= 0)
            {
                return;
            }

            MissionsManager.Instance.PlayerDamaged = true;

            _Transform.position = newPosition;
            enemiesToDamage.Clear();
            isAttacking = false;

            // The damage shake uses shakeTime/shakeForce with the game's vibration setting and
            // randomness 90.
            Camera.main.DOShakePosition(shakeTime, shakeForce, GameManager.instance.ShakeVibration, 90);

            // Damage is truncated to an int before lives are removed.
            RemoveLife((int)damage);

            StartCoroutine(_DoBlinks(totalBlinks, blinkTime));
            ShowTextDamage("-" + damage.ToString());
            // Death at 0 lives or fewer records the death for missions and the checkpoint, saves
            // the game and shows the defeat screen after 1.1 s.
            if (healthPoints <= 0)
            {
                isAlive = false;
                if (isMoving)
                {
                    _kimAnimator.SetBool("move", false);
                }
                Invoke("ShowDefeatScreen", 1.1f);
                PlayAnimation(_kimAnimator, "death");

                MissionsManager.Instance.PlayerDead = true;
                GamePrefs.retryRoom = true;
                MissionsManager.Instance.CheckpointInstance.PlayerDead = true;
                IM.SaveMissionCheckpoint(false);
                takingDamage = false;
                SaveLoadManager.SaveGame();
            }
            else
            {
                // A second hit during the hit state restarts the current animator state from time
                // 0 so the reaction replays.
                if (takingDamage)
                {
                    _kimAnimator.Play(_kimAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 0);
                }
                takingDamage = true;
                PlayAnimation(_kimAnimator, "hit");
                // The overlay receives a hashtable naming the "Damage" flash.
                Hashtable args = new Hashtable();
                args.Add("Name", "Damage");
                Director.ShowOverlay("FlashScreen", args);
            }

            ResetBuffer();
        }

        private void ShowDefeatScreen()
        {
            Director.ShowOverlay("Defeat");
        }

        public void PlayDamageSound()
        {
            if (!isAlive)
            {
                SoundManager.instance.PlayRandomSound(_dies);
            }
            else
            {
                SoundManager.instance.PlayRandomSound(_takeDmg);
            }
        }

        /// <summary>
        /// Keeps movesUsed and the open-door reference when re-entering the same map; they reset
        /// only when the current map differs from GamePrefs.lastMap.
        /// </summary>
        public void Clear()
        {
            ResetBuffer();
            if (int.Parse(mapController.getCurrentMap()) != GamePrefs.lastMap)
            {
                movesUsed = 0;
                lastDoorOpen = null;
            }
        }

        /// <summary>
        /// DOComplete(false) jumps any running tween on the hero to its end without firing its
        /// callbacks, so a pending OnCompleteMovePosition does not run after the teleport. Clearing
        /// canEnterAutoDoor stops a spawn beside an autothru door from entering it at once.
        /// </summary>
        public void Reposition(Vector3 position)
        {
            _Transform.DOComplete(false);

            lastDoorOpen = null;
            canEnterAutoDoor = false;

            _Transform.position = position;
            newPosition = position;

            RearrangeOrder();
        }

        /// <summary>
        /// Sorting grows with the row: |round(y) + YMap| * LayerRange + 100. With YMap 10 and
        /// LayerRange 5, y = -3 gives 7 * 5 + 100 = 135 for the walk particles.
        /// </summary>
        private void RearrangeOrder()
        {
            layerOrganizer.RearrangeOrder();
            int order = (Mathf.Abs((Mathf.RoundToInt(_Transform.position.y) + GamePrefs.YMap)) * GamePrefs.LayerRange) + 100; //layer * 100 => layerMax | + 100 just to overtake map layers
            if (particleRenderer) particleRenderer.sortingOrder = order;
        }

        /// <summary>
        /// Walks the hits from index (at least 1, since hit[i-1] is read) and counts a chain of
        /// touching enemies, starting at 1 for the enemy at index-1. A hit extends the chain when
        /// it is an enemy within 1.3 of an active previous enemy, and lastIndex records it (0 if
        /// none). An obstacle touching an active previous enemy sets nextIsBlock and keeps looping;
        /// anything else stops. For example, enemies at 1 and 2 before a wall at 3 return 2 with
        /// nextIsBlock true.
        /// </summary>
        private int CountEnemiesBeforeObstacle(RaycastHit2D[] hit, int index, out bool nextIsBlock, out int lastIndex)
        {
            int Sequence = 1, i;
            nextIsBlock = false;
            lastIndex = 0;

            for (i = index; i < hit.Length; i++)
            {
                Transform previous = hit[i - 1].transform;
                Transform current = hit[i].transform;

                bool EnemyActive = previous.GetComponent<EnemyBehaviour>() != null ? previous.transform.GetComponent<EnemyBehaviour>().isActive : false;

                if (current.CompareTag("Enemy") && EnemyActive && Vector3.Distance(previous.position, current.position) < 1.3f)
                {
                    Sequence += 1;
                    lastIndex = i;
                }
                else
                {
                    if (current.CompareTag("Obstacle") || current.gameObject.layer == LayerMask.NameToLayer("Obstacle"))
                    {
                        if (Vector3.Distance(previous.position, current.position) < 1.3f && EnemyActive)
                        {
                            nextIsBlock = true;
                            continue;
                        }
                    }
                    break;
                }
            }

            return Sequence;
        }

        /// <summary>
        /// Returns how many tiles the hero slides: the rounded distance to the first obstacle minus
        /// obstaclesBeforeEnd, 0 when the ray hits no obstacle, or -1 after a door interaction.
        /// obstaclesBeforeEnd is 1 to stop beside the obstacle, grows when enemies are pinned
        /// against it, and becomes 0 to stop on a trap.
        /// </summary>
        public int MovePlayer(Vector2 direction)
        {
            bool blockFound = false, trapBlocked = false, showAlert = true;
            int obstaclesBeforeEnd = 1;
            // Hits are processed in the order RaycastAll returns them; the chain and adjacency
            // logic assumes that follows the ray outward.
            RaycastHit2D[] hit = Physics2D.RaycastAll(_Transform.position, direction);
            for (int i = 0; i < hit.Length; i++)
            {
                Transform hittedTransform = hit[i].transform;
                if (hittedTransform == null)
                {
                    continue;
                }
                if (hittedTransform.CompareTag("Enemy"))
                {
                    if (!blockFound)
                    {
                        EnemyBehaviour enemy = hittedTransform.GetComponent<EnemyBehaviour>();
                        Transform nextHit = i + 1 < hit.Length ? hit[i + 1].transform : null;

                        if (enemy.isActive)
                        {
                            bool isNextABlock;
                            int hitIndex;
                            int dominos = CountEnemiesBeforeObstacle(hit, i + 1, out isNextABlock, out hitIndex);

                            // Two or more enemies pinned against an obstacle: skip past them and
                            // stop before the first one. From x=0 with enemies at 3 and 4 and a
                            // wall at 5, obstaclesBeforeEnd is 3 and the slide is 5 - 3 = 2 tiles.
                            if (dominos > 1 && isNextABlock)
                            {
                                i = hitIndex;
                                obstaclesBeforeEnd = dominos + 1;
                            }
                            else if (nextHit != null && nextHit.CompareTag("Obstacle") && Vector3.Distance(nextHit.position, hittedTransform.position) < 1.3f)
                            {
                                obstaclesBeforeEnd += 1;
                            }
                            else
                            if (!enemy.willTakeDamage)
                            {
                                // An unpinned active enemy is slashed in passing, and the slide
                                // continues through it. Its hit is delayed in proportion to the
                                // tiles before it: at 4 tiles away it is timeToDamage * 3, which
                                // is 0.03 s with the default.
                                enemiesStraight.Add(enemy);

                                enemy.WillTakeDamage(2, false);
                                willSlashEnemy = true;
                                StartCoroutine(_KillEnemy(enemy, timeToDamage * (Vector3.Distance(_Transform.position, enemy.transform.position) - 1)));
                            }
                        }
                    }
                }
                else
                {
                    if (hittedTransform.CompareTag("Obstacle") || hittedTransform.gameObject.layer == LayerMask.NameToLayer("Obstacle"))
                    {
                        blockFound = true;
                        // A trap on the Obstacle layer is passed over when it is one turn from its
                        // maxTurn. Otherwise the hero stops on it (obstaclesBeforeEnd 0) and the
                        // next adjacency check is skipped.
                        if (hittedTransform.CompareTag("Trap"))
                        {
                            TrapBehaviour trap = hittedTransform.GetComponent<TrapBehaviour>();
                            if (trapBlocked || trap.currentTurn + 1 == trap.maxTurn)
                            {
                                blockFound = false;
                                continue;
                            }
                            obstaclesBeforeEnd = 0;
                            ignoreOmni = true;
                        }
                        // From x=0 with a wall at x=5 and nothing between, 5 - 1 = 4, so the hero
                        // ends on x=4.
                        int distance = Mathf.RoundToInt(Vector3.Distance(_Transform.position, hittedTransform.transform.position)) - obstaclesBeforeEnd;

                        // A zero-length move straight into an obstacle either opens the door
                        // there, returning -1 so Move skips the turn, or plays the wrong-way
                        // feedback.
                        if (distance == 0 && obstaclesBeforeEnd == 1)
                        {
                            ObjectProperties block = IM.GetBlockProperties(hittedTransform.position);
                            if (block != null && block.obj != null && CheckType.isDoorType(block.obj.gid))
                            {
                                IM.Interact(block, _Transform.position);
                                return -1;
                            }
                            else if (showAlert)
                            {
                                mapController.WrongWay();
                            }
                        }

                        return distance;
                    }
                    // Collectibles along the path are picked after a delay proportional to their
                    // distance. A checkpoint among them is highlighted right away and remembered
                    // so the next move can reset its glow.
                    if (hittedTransform.CompareTag("Collectible"))
                    {
                        if (Vector3.Distance(_Transform.position, hit[i].transform.gameObject.transform.position) > 0)
                        {
                            StartCoroutine(_PickCollectible(hit[i].transform.gameObject, timeToDamage * Vector3.Distance(_Transform.position, hit[i].transform.gameObject.transform.position)));
                            if (hit[i].transform.GetComponent<CheckpointElement>())
                            {
                                hit[i].transform.GetComponent<CheckpointElement>().ChangeGlowOrder("Top");
                                lastCheckpointElement = hit[i].transform.GetComponent<CheckpointElement>();
                            }
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Highlights every map object within 1 unit of the hero that has a CheckpointElement; if
        /// several match, the last one stays in lastCheckpointElement.
        /// </summary>
        public void VerifyCheckpointPosition()
        {
            for (int i = 0; i < mapController._TransformObjects.childCount; i++)
            {
                if (Vector3.Distance(transform.position, mapController._TransformObjects.GetChild(i).position) < 1)
                {
                    CheckpointElement cp = mapController._TransformObjects.GetChild(i).GetComponent<CheckpointElement>();
                    if (cp)
                    {
                        lastCheckpointElement = cp;
                        cp.ChangeGlowOrder("Top");
                    }
                }
            }
        }

        /// <summary>
        /// After the delay it dispatches on the object's component: a checkpoint updates
        /// lastCheckpoint, a secret also disables its collider so later raycasts ignore it, and
        /// anything else is handled as a plain collectible.
        /// </summary>
        private IEnumerator _PickCollectible(GameObject collectible, float timeWait)
        {
            yield return new WaitForSeconds(timeWait);
            if (collectible.GetComponent<CheckpointElement>())
            {
                lastCheckpoint = collectible.GetComponent<CheckpointElement>().currentCheckpoint;
                IM.InteractWithCheckpoint(collectible);
                yield return 0;
            }
            else if (collectible.GetComponent<SecretElement>())
            {
                IM.InteractWithSecret(collectible);
                collectible.GetComponent<BoxCollider2D>().enabled = false;
            }
            else
            {
                IM.InteractWithCollectible(collectible);
            }
        }

        /// <summary>
        /// After the delay it plays the enemy's death or damage sound depending on WillDie, shakes
        /// accordingly, then applies the hit.
        /// </summary>
        private IEnumerator _KillEnemy(EnemyBehaviour enemy, float timeWait)
        {
            yield return new WaitForSeconds(timeWait);
            if (enemy.WillDie)
            {
                SoundManager.instance.PlayRandomSound(enemy._dies);
            }
            else
            {
                SoundManager.instance.PlayRandomSound(enemy._takeDmg);
            }
            ShakeCamera(enemy.WillDie);
            enemy.TakeDamage(false);
            yield return 0;
        }

        /// <summary>
        /// Does nothing without a prefab. The world point is converted to a viewport point (0 to 1)
        /// and then to canvas units around the centre: viewport x 0.75 on an 800-wide canvas gives
        /// 600 - 400 = 200. A null color is passed on to SetText unchanged.
        /// </summary>
        private void ShowTextDamage(string Text, Color? color = null, Vector3? position = null)
        {
            if (damagePrefab != null)
            {
                RectTransform canvasRect = textParent.GetComponent<RectTransform>();

                Vector3 texPosition = position ?? _Transform.position;
                GameObject textCloned = Instantiate(damagePrefab, texPosition, Quaternion.identity);

                Vector2 ViewportPosition = Camera.main.WorldToViewportPoint(texPosition);
                Vector2 WorldObject_ScreenPosition = new Vector2(
                            ((ViewportPosition.x * canvasRect.sizeDelta.x) - (canvasRect.sizeDelta.x * 0.5f)),
                            ((ViewportPosition.y * canvasRect.sizeDelta.y) - (canvasRect.sizeDelta.y * 0.5f)));

                textCloned.GetComponent<RectTransform>().anchoredPosition = WorldObject_ScreenPosition;
                textCloned.transform.SetParent(textParent.transform, false);
                textCloned.GetComponent<DamageText>().SetText(Text, color);
            }
        }

        /// <summary>
        /// Only a door exactly 1 unit away (an orthogonal neighbour) responds, and only the first
        /// one found.
        /// </summary>
        public void ActionDoor()
        {
            List<ObjectProperties> DoorList = IM.GetObjects();

            for (int i = 0; i < DoorList.Count; i++)
            {
                if (DoorList[i].type == "door" && Vector3.Distance(_Transform.position, DoorList[i].element.transform.position) == 1)
                {
                    IM.Interact(DoorList[i], _Transform.position);
                    break;
                }
            }
        }

        public DoorBehaviour getLastDoor()
        {
            return lastDoor;
        }

        /// <summary>
        /// Runs on arrival against newPosition with a 1.3-unit reach. It triggers nearby switches,
        /// with gid "12" handled as sequential and "11" as plain, triggers nearby secrets, and then
        /// handles each nearby door.
        /// </summary>
        public void VerifyInteractions()
        {
            List<ObjectProperties> SwitchList = IM.getSwitches();
            List<ObjectProperties> DoorList = IM.getDoors();
            List<SecretElement> SecretList = IM.getSecrets();
            bool finish = false;

            for (int i = 0; i < SwitchList.Count; i++)
            {
                ObjectProperties currentSwitch = SwitchList[i];
                if (currentSwitch.type == "switch")
                {
                    if (Vector3.Distance(newPosition, currentSwitch.element.transform.position) <= 1.3f)
                    {
                        if (currentSwitch.obj.gid == "12")
                        {
                            IM.InteractWithSequentialSwitch(SwitchList[i]);
                        }
                        else if (currentSwitch.obj.gid == "11")
                        {
                            IM.InteractWithSwitch(SwitchList[i]);
                        }

                    }
                }
            }

            for (int i = 0; i < SecretList.Count; i++)
            {
                SecretElement currentElement = SecretList[i];
                if (currentElement != null)
                {
                    if (Vector3.Distance(newPosition, currentElement.transform.position) <= 1.3f)
                    {
                        IM.InteractWithSecret(currentElement.gameObject);
                    }

                }
            }

            for (int i = 0; i < DoorList.Count; i++)
            {
                ObjectProperties currentDoor = DoorList[i];
                if (currentDoor.type == "door")
                {
                    if (Vector3.Distance(newPosition, currentDoor.element.transform.position) <= 1.3f)
                    {
                        // Every door in reach is highlighted, becomes lastDoor, and marks the stop
                        // as near a door.
                        finish = true;
                        DoorBehaviour d = currentDoor.element.GetComponent<DoorBehaviour>();
                        lastDoor = d;
                        d.ChangeGlowOrder("Top");

                        // The door opens if it is already open, or if its gid is "6" and the map
                        // reports a key; the unlock sound plays only when it was still closed.
                        if (d.isOpen || (currentDoor.obj.gid == "6" && mapController.hasKey()))
                        {
                            if (!d.isOpen && (currentDoor.obj.gid == "6"))
                            {
                                SoundManager.instance.PlaySound(GameManager.instance.UnlockDoorSFX, false);
                            }
                            // autothru doors are entered automatically when canEnterAutoDoor is
                            // set, after a 0.5 s open animation if the door has one. Otherwise
                            // they only open. Other doors open and show the enter tip.
                            if (currentDoor.obj.properties.autothru == "true")
                            {
                                lastDoorOpen = DoorList[i];

                                if (canEnterAutoDoor)
                                {
                                    if (d.hasAnimation())
                                    {
                                        StartCoroutine(_AutoDoorAnimation(d, currentDoor, true, 0.5f));
                                    }
                                    else
                                    {
                                        d.OpenDoor(true, false);
                                        d.PlayAnimation();
                                        IM.Interact(currentDoor, _Transform.position);
                                    }
                                }
                                else
                                {
                                    d.OpenDoor(true, false);
                                    d.PlayAnimation();
                                }
                            }
                            else
                            {
                                d.OpenDoor(true, false);
                                d.PlayAnimation();

                                IM._HUDController.ShowTip(Tips.ENTER_DOOR);
                                lastDoorOpen = currentDoor;
                            }
                        }
                        else
                        {
                            // not unlocked yet
                            if (!d.isOpen)
                            {
                                if (currentDoor.obj.gid == "6")
                                {
                                    IM._HUDController.ShowTip(Tips.KEY_DOOR);
                                }
                                else if (currentDoor.obj.gid == "5")
                                {
                                    IM._HUDController.ShowTip(Tips.CLOSED_DOOR);
                                }
                            }
                        }
                        d.AnimateCamera();
                    }
                }
            }

            // Standing away from every door hides tips and plays the close animation of the last
            // opened door.
            if (!finish)
            {
                IM._HUDController.HideTips();

                if (lastDoorOpen != null)
                {
                    lastDoorOpen.element.GetComponent<DoorBehaviour>().PlayCloseAnimation();
                }
            }

            finish = false;
        }

        /// <summary>
        /// Opens and animates the door, waits waitTime, then performs the door interaction from the
        /// hero's current position.
        /// </summary>
        private IEnumerator _AutoDoorAnimation(DoorBehaviour doorScript, ObjectProperties doorElement, bool enterDoor, float waitTime)
        {
            doorScript.OpenDoor(true, false);
            doorScript.PlayAnimation();
            yield return new WaitForSeconds(waitTime);
            IM.Interact(doorElement, _Transform.position);
        }

        /// <summary>
        /// Gives the direction from a to b when b is one tile away orthogonally, using rounded
        /// coordinates, and Vector2.zero otherwise. For example, a (2,3) to b (3,3) gives right,
        /// and a (2,3) to b (2,2) gives down.
        /// </summary>
        private Vector2 GetDirection(Vector2 a, Vector2 b)
        {
            if (Mathf.Approximately(a.y, b.y))
            {
                if (Mathf.Approximately(Mathf.Round(a.x) - 1.0f, Mathf.Round(b.x)))
                {
                    return Vector2.left; // Left;
                }

                if (Mathf.Approximately(Mathf.Round(a.x) + 1.0f, Mathf.Round(b.x)))
                {
                    return Vector2.right; // Right;
                }
            }
            else if (Mathf.Approximately(Mathf.Round(a.x), Mathf.Round(b.x)))
            {
                if (Mathf.Approximately(Mathf.Round(a.y) - 1.0f, Mathf.Round(b.y)))
                {
                    return Vector2.down; // Down;
                }

                if (Mathf.Approximately(a.y + 1.0f, b.y))
                {
                    return Vector2.up; // Up;
                }
            }

            return Vector2.zero;
        }

        /// <summary>
        /// With a direction (a bump), it queues only the enemy in that direction, then calls itself
        /// without a direction and with moveEnemies set, so the other adjacent enemies are queued
        /// too and the enemies take their move. Without a direction, every active adjacent enemy is
        /// queued. Inactive enemies and ones already marked willTakeDamage or WillDie are skipped.
        /// </summary>
        public void VerifyAdjacentCollision(Vector2? direction, bool moveEnemies = false)
        {
            List<ObjectProperties> EnemyList = IM.GetEnemies();
            bool collided = false;

            for (int i = 0; i < EnemyList.Count; i++)
            {
                if (EnemyList[i].element == null)
                {
                    continue;
                }
                EnemyBehaviour e = EnemyList[i].element.GetComponent<EnemyBehaviour>();
                if (e != null)
                {
                    if (!e.isActive || e.willTakeDamage || e.WillDie)
                    {
                        continue;
                    }

                    Vector3 ePosition = e.transform.position;
                    if (Vector3.Distance(ePosition, newPosition) <= 1.3f && !e.WillDie)
                    {
                        collided = true;
                        if (direction != null)
                        {
                            Vector2 eDirection = GetDirection(newPosition, ePosition);
                            if (eDirection == direction)
                            {
                                enemiesToDamage.Add(e);
                                e.WillTakeDamage(1, true);

                                VerifyAdjacentCollision(null, true);

                                return; // mata e reordena
                            }
                            else
                            {
                                // An adjacent enemy in another direction is ignored during a bump.
                                collided = false;
                            }
                        }
                    }
                }
                if (collided && e != null)
                {
                    if (!e.isActive || e.willTakeDamage || e.WillDie)
                    {
                        continue;
                    }

                    ResetBuffer();

                    e.WillTakeDamage(1, true);
                    enemiesToDamage.Add(e);

                }
                collided = false;
            }
            if (moveEnemies)
            {
                EnemiesManager.instance.MoveEnemies(newPosition);
            }
        }

        /// <summary>
        /// Kills shake the Camera component with randomness 90; survivable hits shake the camera's
        /// transform with DOTween's default randomness.
        /// </summary>
        private void ShakeCamera(bool enemyWillDie)
        {
            if (enemyWillDie)
            {
                Camera.main.DOShakePosition(shakeTimeKill, shakeForceKill, GameManager.instance.ShakeVibration, 90);
            }
            else
            {
                Camera.main.transform.DOShakePosition(shakeTimeHit, shakeForceHit, GameManager.instance.ShakeVibration);
            }
        }

        public void OmniFinished()
        {
            waitOmni = false;
        }

        /// <summary>
        /// Prunes queued enemies that are inactive or at 0 health; the i-- keeps the index on the
        /// element that shifted into the removed slot. If a remaining enemy shares the hero's row,
        /// the hero is brought to front; otherwise normal sorting resumes.
        /// </summary>
        private void AttackEnemy()
        {
            bool foundEnemy = enemiesToDamage.Count > 0;
            bool brc = false;
            //Remove dumped enemies
            for (int i = 0; i < enemiesToDamage.Count; i++)
            {
                if (!enemiesToDamage[i].isActive || enemiesToDamage[i].healthPoints <= 0)
                {
                    enemiesToDamage.RemoveAt(i);
                    i--;
                }
                else if (!brc)
                {
                    if (Mathf.RoundToInt(enemiesToDamage[i].transform.position.y) == Mathf.Round(newPosition.y))
                    {
                        layerOrganizer.BringToFront();
                        brc = true;
                    }
                }
            }


            if (!brc)
            {
                layerOrganizer.canChangeLayer = true; // prevent errors when player walk bystander enemies
                RearrangeOrder();
            }


            // If enemies remain and no punch is running, this only starts the punch animation and
            // blocks movement via waitOmni, and the damage comes later from PlayerStartOmni. If a
            // punch is already running, PlayerStartOmni fires now. If every queued enemy was
            // pruned, that call finds an empty list and does nothing.
            if (enemiesToDamage.Count > 0 && !usingOmni)
            {
                usingOmni = true;
                waitOmni = true;
                _kimAnimator.SetBool("punch", true);
            }
            else if (foundEnemy) {
                PlayerStartOmni();
            }
        }

        /// <summary>
        /// Waits one frame, schedules OmniFinished after timeAfterOmni, and raises the punch
        /// animator bool.
        /// </summary>
        IEnumerator<float> _PlayOmniEndOfFrame()
        {
            yield return 0;
            Invoke("OmniFinished", timeAfterOmni);
            PlayAnimation(_kimAnimator, "punch");
        }

        /// <summary>
        /// Lowers the hit bool and clears takingDamage, so movement and the arrival checks resume.
        /// </summary>
        public void FinishPlayerHit()
        {
            _kimAnimator.SetBool("hit", false);
            takingDamage = false;
        }

        /// <summary>
        /// Ends the punch: lowers the animator bool and unblocks both the punch guard and movement.
        /// </summary>
        public void FinishPlayerOmni()
        {
            _kimAnimator.SetBool("punch", false);
            usingOmni = false;
            waitOmni = false;
        }

        /// <summary>
        /// A null check covers an effect already destroyed elsewhere before the timer ends.
        /// </summary>
        IEnumerator _DestroyOmni(GameObject omniInstance, float timeOmni)
        {
            yield return new WaitForSeconds(timeOmni);
            if (omniInstance)
            {
                Destroy(omniInstance);
            }
        }

        /// <summary>
        /// Only raises a bool parameter on the animator; the matching transition does the rest.
        /// </summary>
        void PlayAnimation(Animator currentAnimator, string animationName)
        {
            currentAnimator.SetBool(animationName, true);
        }
    }
}
