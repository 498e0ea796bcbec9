/*
 * Runs one turn-based grid enemy. Each turn Move asks the A* Seeker for a path toward the player
 * and stores the first node in nextPos. The EnemiesManager then checks for overlaps before MoveTo
 * tweens the enemy node by node through OnCompleteTween and WalkNextStep, up to speed nodes.
 * Damage happens in two phases: WillTakeDamage adds to damageToTake and flags death or stun, then
 * TakeDamage applies it, freezes time briefly, blinks the sprites, and on zero health turns the
 * enemy into an ashpile. Attacks are staged the same way through WillHitPlayer, HitPlayer and the
 * public hooks VisualHitPlayer, FinishEnemyAttack and FinishEnemyHit, with the shared
 * GamePrefs.attackDelay staggering attackers. Some enemies teleport after a hit or drop traps that
 * are registered with InteractionsManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Keen.Sound;
using Keen.Utils;
using Keen.Utils.Audio;
using Keen.Element;
using Keen.Map;
using DG.Tweening;
using System;

namespace Keen.Enemy
{
    public class EnemyBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Filled in Awake, and added if the object lacks one. HitPlayer turns canChangeLayer off,
        /// and VisualHitPlayer, StartWalk or Teleport turn it back on.
        /// </summary>
        [HideInInspector]
        public LayerOrganizer layerOrganizer;

        //Package variables
        MapController mapController;
        /// <summary>
        /// Singleton managers, cached in Awake and used throughout for the player, other enemies
        /// and registered objects.
        /// </summary>
        GameManager GM;
        EnemiesManager EM;
        InteractionsManager IM;
        /// <summary>
        /// Tweened from 0 to 1 by TakeDamage while time is frozen; OnUpdateTime watches it to
        /// restore the time scale.
        /// </summary>
        float valueTo;

        [Header("Enemy Properties")]
        public bool isAgressive = true;
        public Transform _Transform;
        /// <summary>
        /// At exactly 1 the warning tint loop runs. At 0 or below, DoBlinks deactivates the enemy.
        /// </summary>
        public float healthPoints = 1;
        public float damage = 1;
        /// <summary>
        /// Number of path nodes walked per turn. Zero makes the enemy stationary: Move keeps it in
        /// place, and FacePlayer and OnCompleteTween do nothing for it.
        /// </summary>
        public int speed = 1;
        /// <summary>
        /// Number of white flashes per hit in DoBlinks; each flash is one on period and one off
        /// period.
        /// </summary>
        int totalBlinks = 1;

        [Header("Blink Ashpile")]
        public float ashBlinkTime = 0.05f;
        /// <summary>
        /// Passed to BlinkSprites by BlinkAsh as a count of visibility toggles, not of on/off
        /// pairs.
        /// </summary>
        public int ashBlinkCount = 5;

        protected Seeker seeker;

        [NonSerialized]
        public bool isTeleporting;
        [NonSerialized]
        public bool isMoving;
        [NonSerialized]
        public bool stunned;
        [NonSerialized]
        public bool stopNextTurn;
        /// <summary>
        /// Set by WillHitPlayer when the player is in reach, and required by HitPlayer. It is
        /// cleared by FinishEnemyAttack, stuns, teleporting, or the player moving out of reach.
        /// </summary>
        [NonSerialized]
        public bool willHitPlayer;
        /// <summary>
        /// Set by WillTakeDamage and cleared by TakeDamage. While set, MoveTo holds position and
        /// FinishTurn does not snap.
        /// </summary>
        [NonSerialized]
        public bool willTakeDamage;
        [NonSerialized]
        public bool willStun;
        /// <summary>
        /// MoveTo skips all movement while this is true. TakeDamage clears it, and so does
        /// FinishEnemyHit before a teleport.
        /// </summary>
        [NonSerialized]
        public bool WaitForHit;
        /// <summary>
        /// Set once the pending damage reaches the remaining health. It blocks new attack intent
        /// and teleporting.
        /// </summary>
        [NonSerialized]
        public bool WillDie;
        [Header("Damage Text")]
        public GameObject damagePrefab;
        GameObject textParent;
        [NonSerialized]
        public float damageToTake;

        [Header("SoundFX")]
        public SoundClips[] _takeDmg;
        public SoundClips[] _attack;
        public SoundClips[] _dies;

        public float blinkTime = 0.05f;
        /// <summary>
        /// Teleport caps this at 5, and the chosen cell must be strictly farther than this from the
        /// player.
        /// </summary>
        public float minimumDistance = 5f;
        /// <summary>
        /// Copied into each spawned trap's maxTurn.
        /// </summary>
        public int lifeTrap;
        public bool spawnTrap;
        GameObject AshpilePrefab;
        /// <summary>
        /// The cell the enemy is heading to this step. Reach checks, facing and attacks use it as
        /// the enemy's logical position even before the tween arrives.
        /// </summary>
        public Vector3 nextPos;
        public Material blinkMaterial;

        [Header("Animation & Particle Properties")]
        public GameObject deathParticle;
        public Material defaultMaterial;
        public GameObject stunAnimation;
        public GameObject teleportParticle;
        public ParticleSystem[] HitGFX;

        [Header("Teleport Properties")]
        public SoundClips[] SFXTeleportFinished;
        public bool canTeleport;


        /// <summary>
        /// Seconds per one-node tween, set in Awake as 0.30 / speed, so speed 2 gives 0.15 s.
        /// </summary>
        float movTime;

        Path previousPath;
        /// <summary>
        /// Latest path from the Seeker, set in OnCompletePathMove. Index 0 is the enemy's own node.
        /// </summary>
        Path currentPath;

        [Header("Trap Properties")]
        public GameObject trapPf;
        GameObject slashPF;
        GameObject slashObject;
        public bool isAttacking;
        /// <summary>
        /// HitPlayer adds this to the shared GamePrefs.attackDelay and FinishEnemyAttack subtracts
        /// it. Each enemy that starts an attack before earlier ones finish therefore waits one
        /// second longer.
        /// </summary>
        float attackDelay = 1f;

        /// <summary>
        /// Emptied at the start of every MoveTo call on an active enemy.
        /// </summary>
        [NonSerialized]
        public List<Vector3> usedPosition = new List<Vector3>();
        /// <summary>
        /// First animator clip whose name contains "hit". BlinkAsh waits for its length before
        /// blinking the corpse.
        /// </summary>
        AnimationClip animationHit;

        Animator _enemyAnimator;
        Animator _stunAnimator;
        public bool isActive = true;

        /// <summary>
        /// Index into currentPath.vectorPath of the node being walked. It starts at 1 because node
        /// 0 is the start, and resets to 1 when the turn's walk ends.
        /// </summary>
        int stepCount = 1;

        /// <summary>
        /// Traps this enemy created, kept so they can be ticked each turn or removed together.
        /// </summary>
        List<GameObject> spawnedTraps = new List<GameObject>();

        /// <summary>
        /// Restores an enemy from stored state. An inactive one is turned straight into a settled
        /// ashpile, and one on its last health point starts tinting, unless its name contains
        /// "DUMMY".
        /// </summary>
        public void Assemble(Vector2 pos, bool isActive, float currentLife)
        {
            _Transform.position = pos;
            healthPoints = currentLife;
            nextPos = _Transform.position;
            this.isActive = isActive;

            if (!isActive)
            {
                // The is_dead branch spawns the ashpile at once, with no death particle, sound,
                // animation or kill count.
                DeactivateEnemy(true);
            }
            if (healthPoints == 1 && !name.Contains("DUMMY"))
            {
                TintSprite();
            }
        }

        /// <summary>
        /// Virtual, so subclasses can extend it. It caches the managers, loads the ashpile and
        /// slash prefabs from Resources, and finds "MapController" and "TextFeedback" by name in
        /// the scene.
        /// </summary>
        public virtual void Awake()
        {
            _Transform = transform;

            IM = InteractionsManager.instance;
            GM = GameManager.instance;
            EM = EnemiesManager.instance;

            AshpilePrefab = Resources.Load("Other/ashpile") as GameObject;
            mapController = GameObject.Find("MapController").GetComponent<MapController>();

            slashPF = Resources.Load("Other/slash") as GameObject;

            textParent = GameObject.Find("TextFeedback");

            layerOrganizer = GetComponent<LayerOrganizer>();
            if (!layerOrganizer)
            {
                layerOrganizer = gameObject.AddComponent<LayerOrganizer>();
            }

            // The animator, stun animator and slash effect are only set up when a "character"
            // child exists. The animator itself also needs a "character_rig" grandchild.
            if (_Transform.FindChild("character"))
            {
                if (_Transform.FindChild("character").FindChild("character_rig"))
                {
                    _enemyAnimator = _Transform.FindChild("character").FindChild("character_rig").GetComponent<Animator>();
                }
                if (_enemyAnimator)
                {
                    foreach (AnimationClip animation in _enemyAnimator.runtimeAnimatorController.animationClips)
                    {
                        if (animation.name.Contains("hit"))
                        {
                            animationHit = animation;
                            break;
                        }
                    }
                }

                if (stunAnimation != null)
                {
                    _stunAnimator = stunAnimation.GetComponent<Animator>();
                }

                if (slashPF)
                {
                    // Parenting with worldPositionStays false puts the slash at the enemy's local
                    // origin.
                    slashObject = Instantiate(slashPF, Vector3.zero, Quaternion.identity);
                    slashObject.transform.SetParent(transform, false);
                }
            }

            seeker = GetComponent<Seeker>();
            movTime = 0.30f / speed;
            nextPos = _Transform.position;

            // Hit effects start hidden. Teleport and TeleportBack hide them again.
            for (int i = 0; i < HitGFX.Length; i++)
            {
                HitGFX[i].gameObject.SetActive(false);
            }
        }

        void OnDestroy()
        {
            //make sure all coroutines in this script are stopped
            StopAllCoroutines();
            // Also drops any pending Invoke of TeleportBack or HitPlayer.
            CancelInvoke();
        }

        public void DisableStun()
        {
            SetStunAnimation("stun", false);
            stunned = false;
            stopNextTurn = false;
        }

        /// <summary>
        /// Faces from nextPos rather than the current position, so the enemy already looks the
        /// right way from the cell it is moving to. Yaw 180 means the player is to the left and 0
        /// means to the right; if neither test holds, the rotation is left as it is.
        /// </summary>
        public void FacePlayer()
        {
            if (!isActive || transform == null || speed == 0) return;

            if (GM.GetPlayerScript() != null)
            {
                if (UtilsFunctions.PlayerLeft(nextPos))
                {
                    _Transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                }
                else if (UtilsFunctions.PlayerRight(nextPos))
                {
                    _Transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                }
            }
        }

        /// <summary>
        /// The wait uses the shared delay as it stood when the coroutine started. The animation
        /// starts only if the player survived the wait; isAttacking is already true from HitPlayer.
        /// </summary>
        IEnumerator HitPlayerDelay()
        {
            yield return new WaitForSeconds(GamePrefs.attackDelay);
            if (GM.GetPlayerScript().isAlive)
            {
                SetAnimation("attack", true);
                FacePlayer();
                isAttacking = true;
            }

            yield return 0;
        }

        public void WillHitPlayer()
        {
            // Reach of 1.3 covers the four orthogonal neighbours at distance 1, but not diagonals
            // at about 1.41.
            bool isInReach = Vector3.Distance(nextPos, GM.GetPlayerPosition()) <= 1.3f;

            if (!WillDie && isInReach && isAgressive)
            {
                willHitPlayer = true;
                EM.SignalForWait();
            }
        }

        /// <summary>
        /// First phase of damage; TakeDamage applies it later. An enemy caught mid-walk is snapped
        /// to its target first. FinishTurn checks willTakeDamage, so only the first hit in a turn
        /// snaps it.
        /// </summary>
        public void WillTakeDamage(float damage, bool stun)
        {
            if (isMoving)
            {
                FinishTurn();
            }

            willTakeDamage = true;
            damageToTake += damage;
            willStun = stun;

            // After any snap, the logical cell is whatever cell the enemy actually occupies now.
            nextPos = transform.position;

            //Se for paralizar, empurra o inimigo alguns espaços
            if (willStun)
            {
                // The manager may move the transform, so nextPos is read again afterwards, and a
                // stunned enemy drops its pending attack.
                EM.RepositionEnemy(this);
                nextPos = _Transform.position;
                willHitPlayer = false;
            }

            //se a vida total que vai sobrar do inimigo for 0 ou abaixo, inativa o inimigo
            if (healthPoints - damageToTake <= 0)
            {
                WillDie = true;
                EM.ResetWaitForHit();

                // Trap-spawning enemies remove their traps as soon as death is certain, before the
                // damage animation plays.
                if (spawnTrap)
                {
                    RemoveAllTraps();
                }
            }
        }

        /// <summary>
        /// Starts an attack only when every blocking state is clear and WillHitPlayer has flagged
        /// intent. Reach is measured again from nextPos, and intent is dropped if the player has
        /// moved away.
        /// </summary>
        public void HitPlayer()
        {
            if (isActive && !isAttacking && !stunned && !willStun && !stopNextTurn && willHitPlayer && GM.GetPlayerScript().isAlive && !isTeleporting)
            {
                bool isInReach = Vector3.Distance(nextPos, GM.GetPlayerPosition()) <= 1.3f;

                if (isInReach)
                {
                    // When both stand on the same rounded row, the attacker is drawn in front.
                    // Layer changes stay locked until VisualHitPlayer.
                    if (Mathf.RoundToInt(GM.GetPlayerPosition().y) == Mathf.RoundToInt(nextPos.y))
                    {
                        layerOrganizer.BringToFront();
                    }

                    layerOrganizer.canChangeLayer = false;
                    isAttacking = true;
                    StartCoroutine(HitPlayerDelay());

                    // This runs after StartCoroutine, and the coroutine has already built its wait
                    // from the old value. The first attacker waits 0 s and raises the delay to 1,
                    // so the next one waits 1 s.
                    GamePrefs.attackDelay += attackDelay;
                }
                else
                {
                    willHitPlayer = false;
                }
            }
        }

        /// <summary>
        /// Applies the attack's damage and sound, then releases the sorting lock set in HitPlayer.
        /// </summary>
        public void VisualHitPlayer()
        {
            SoundManager.instance.PlayRandomSound(_attack);
            GM.GetPlayerScript().TakeDamage(damage, true);
            GM.GetPlayerScript().PlayDamageSound();
            layerOrganizer.canChangeLayer = true;
        }

        /// <summary>
        /// The path request is asynchronous, and its result arrives in OnCompletePathMove. A
        /// stationary enemy reports to the manager straight away. An inactive mover, or a negative
        /// speed, does neither.
        /// </summary>
        public void Move(Vector3 playerPosition)
        {
            if (speed >= 1 && isActive)
            {
                seeker.StartPath(_Transform.position, playerPosition, OnCompletePathMove);
            }
            else if (speed == 0)
            {
                nextPos = _Transform.position;
                EM.StartCheckingOverlaping(this, false);
            }

        }

        /// <summary>
        /// Snaps a walking enemy to its target cell and continues the step chain through
        /// OnCompleteTween, unless it is stunned, skipping a turn, about to take damage or
        /// inactive.
        /// </summary>
        public void FinishTurn()
        {
            if (isMoving && !stunned && !stopNextTurn && !willTakeDamage && isActive)
            {
                FinishPosition();
            }
        }

        private void FinishPosition()
        {
            // The enemy never lands on the player's cell. If the player is there, the enemy stays
            // and nextPos is pulled back to where it stands.
            if (!UtilsFunctions.V3Equal(GM.GetPlayerPosition(), nextPos))
            {
                _Transform.position = nextPos;
            }
            else
            {
                nextPos = _Transform.position;
            }
            OnCompleteTween();
        }

        void OnCompletePathMove(Path p)
        {
            currentPath = p;

            // Node 0 is the start, so node 1 is the first real step. A path of one node has no
            // step to take.
            if (currentPath.vectorPath.Count > stepCount)
            {
                nextPos = currentPath.vectorPath[stepCount];
            }
            else
            {
                // With no step to take the foe stays, and still reports in so the turn goes on.
                nextPos = _Transform.position;
            }
            // Both branches report to the manager, which checks for overlaps before any movement
            // starts.
            EM.StartCheckingOverlaping(this, false);
        }

        /// <summary>
        /// Walks to path node stepCount unless another enemy holds it. A blocked node sets
        /// stepCount to speed, so OnCompleteTween ends this turn's walk.
        /// </summary>
        void WalkNextStep()
        {
            Vector3 walkableNode = currentPath.vectorPath[stepCount];
            if (!EM.HasEnemy(walkableNode))
            {
                nextPos = walkableNode;


                //Para a próxima movimentação caso vá colidir com o player
                WillHitPlayer();
                MoveTo();
            }
            else
            {
                stepCount = speed;
                OnCompleteTween();
            }

        }

        public void UpdateTrapTurn()
        {
            for (int i = 0; i < spawnedTraps.Count; i++)
            {
                spawnedTraps[i].GetComponent<TrapBehaviour>().UpdateTurn();
            }

        }

        /// <summary>
        /// Starts movement toward nextPos once the manager has resolved overlaps. Pending damage,
        /// death or teleporting pins the enemy in place.
        /// </summary>
        public void MoveTo()
        {
            if (!isActive)
            {
                return;
            }

            usedPosition.Clear();

            if (willTakeDamage || healthPoints <= 0 || isTeleporting)
            {
                nextPos = _Transform.position;

            }
            else
            {
                if (!WaitForHit && speed != 0)
                {
                    // Z is dropped, so a target cell equal to the player's position becomes an
                    // attack instead of a step.
                    if (new Vector3(nextPos.x, nextPos.y, 0) == GM.GetPlayerPosition())
                    {
                        HitPlayer();
                    }
                    else
                    {
                        // Walks only when the path ends exactly on the player's cell, meaning the
                        // path was aimed at the player, and no stun is pending.
                        if (currentPath.vectorPath.Count > 0 && currentPath.vectorPath[currentPath.vectorPath.Count - 1] == GM.GetPlayerPosition() && !willStun)
                        {
                            if (!stunned && !stopNextTurn)
                            {
                                FacePlayer();
                                _enemyAnimator.SetBool("hit", false);
                                // When there is nowhere to go, the tween is skipped and the step
                                // chain goes straight on.
                                if (!UtilsFunctions.V3Equal(nextPos, _Transform.position))
                                {
                                    _Transform.DOMove(nextPos, movTime).OnStart(StartWalk).OnComplete(OnCompleteTween);
                                }
                                else
                                {
                                    OnCompleteTween();
                                }
                            }

                        }
                    }
                }

            }

        }

        /// <summary>
        /// Runs after each step. HitPlayer comes first, so an enemy that arrived in reach attacks
        /// at once.
        /// </summary>
        public void OnCompleteTween()
        {
            HitPlayer();

            if (speed != 0)
            {
                // Goes on while stepCount is below speed and more than two nodes remain past it.
                // With 6 nodes and speed 3 it walks nodes 1, 2 and 3; with 4 nodes it stops at
                // node 2, next to the player's cell at index 3.
                if (stepCount != speed && (currentPath.vectorPath.Count - stepCount) > 2)
                {
                    stepCount++;
                    WalkNextStep();
                }
                else
                {
                    stepCount = 1;
                    SetAnimation("walk", false);
                    isMoving = false;
                }
            }

        }

        void RemoveAllTraps()
        {
            // Removes this foe's own traps.
            mapController.ignoreTrap = true;

            // Iterates over a copy, then clears the list. DestroyImmediate removes the traps
            // within this frame.
            GameObject[] traps = spawnedTraps.ToArray();
            for (int i = 0; i < traps.Length; i++)
            {
                RemoveInteraction(traps[i]);
                DestroyImmediate(traps[i]);
            }
            spawnedTraps.Clear();

        }

        /// <summary>
        /// Coroutine that removes one trap after an optional delay; a timeWait of 0 skips the wait.
        /// A null trap removes all of them instead.
        /// </summary>
        public IEnumerator RemoveTrap(GameObject trap, float timeWait = 0f)
        {
            if (timeWait != 0)
            {
                yield return new WaitForSeconds(timeWait);
            }

            if (trap == null)
            {
                RemoveAllTraps();
            }
            else
            {
                // Drops the trap from this enemy's list and from the first matching entry in the
                // interaction registry. Destroy then takes effect at the end of the frame.
                spawnedTraps.Remove(trap);

                for (int i = 0; i < IM.GetObjects().Count; i++)
                {
                    ObjectProperties currentObject = IM.GetObjects()[i];
                    if (currentObject.element == trap)
                    {
                        IM.GetObjects().RemoveAt(i);
                        break;
                    }
                }

                Destroy(trap);
            }
            yield return 0;
        }

        /// <summary>
        /// Used as the tween's OnStart callback, so the walk state begins only when a real move
        /// begins.
        /// </summary>
        public void StartWalk()
        {
            layerOrganizer.canChangeLayer = true;
            SetAnimation("walk", true);
            isMoving = true;
        }

        public void RevisionGraph()
        {
            // Rescans the whole A* graph, so later path requests see changed obstacles.
            AstarPath.active.Scan();
        }

        /// <summary>
        /// Second phase of damage: applies damageToTake from WillTakeDamage. Death itself is
        /// handled in DoBlinks, which this method starts.
        /// </summary>
        public void TakeDamage(bool fromOmni = false)
        {
            if (!isActive || healthPoints <= 0)
            {
                return;
            }

            // A teleporting enemy freezes player movement until the blink after its reappearance
            // ends, when BlinkSprites sets canMove back.
            if (canTeleport && !WillDie)
            {
                isTeleporting = true;
                GM.GetPlayerScript().canMove = false;
            }

            // Hit-stop: time stops completely for HitIndicatorSlowTime. SetUpdate(true) runs the
            // tween on unscaled time so it can progress while timeScale is 0. The exact-1 check
            // keeps overlapping hits from restarting it.
            if (Time.timeScale == 1)
            {
                Time.timeScale = 0f;
                valueTo = 0f;
                DOTween.To(() => valueTo, x => valueTo = x, 1f, GM.HitIndicatorSlowTime).OnUpdate(OnUpdateTime).SetEase(Ease.OutExpo).SetUpdate(true);
            }

            healthPoints -= damageToTake;
            stunned = willStun;
            // Only the step onto exactly 1 health starts the tint loop, and ChangeSpriteTint stops
            // once health leaves 1.
            if (healthPoints == 1)
            {
                TintSprite();
            }
            // Damage and death sounds play here only for hits with fromOmni set.
            if (fromOmni)
            {
                if (healthPoints <= 0)
                {
                    SoundManager.instance.PlayRandomSound(_dies);
                }
                else
                {
                    SoundManager.instance.PlayRandomSound(_takeDmg);
                }
            }

            StartCoroutine(DoBlinks(totalBlinks, blinkTime));

            if (damageToTake != 0)
            {
                ShowTextDamage("-" + damageToTake.ToString());
            }
            // Clears the whole pending-damage state, so the next turn's WillTakeDamage calls start
            // from zero.
            WaitForHit = false;
            willStun = false;
            willTakeDamage = false;
            damageToTake = 0;

            if (stunned)
            {
                willHitPlayer = false;
            }
        }

        /// <summary>
        /// Tween update hook for the hit-stop; time resumes only when valueTo reaches exactly 1 at
        /// the end.
        /// </summary>
        public void OnUpdateTime()
        {
            if (valueTo == 1f)
            {
                Time.timeScale = 1f;
            }
        }

        /// <summary>
        /// Spawns floating damage text on the UI canvas at the enemy's screen location.
        /// </summary>
        void ShowTextDamage(string Text, Color? color = null)
        {
            if (damagePrefab != null)
            {
                GameObject text = Instantiate(damagePrefab, Camera.main.WorldToScreenPoint(_Transform.position), Quaternion.identity);
                var canvasRectTransform = textParent.GetComponent<RectTransform>();

                var viewportPos = Camera.main.WorldToViewportPoint(_Transform.position);
                // Viewport coordinates run from 0 to 1 and become offsets from the canvas centre.
                // On an 800-wide canvas, viewport x 0.75 gives 0.75*800 - 400 = 200.
                var proportionalPosition = new Vector2(viewportPos.x * canvasRectTransform.sizeDelta.x - canvasRectTransform.sizeDelta.x * 0.5f, viewportPos.y * canvasRectTransform.sizeDelta.y - canvasRectTransform.sizeDelta.y * 0.5f);

                text.GetComponent<RectTransform>().anchoredPosition = proportionalPosition;
                text.transform.SetParent(textParent.transform, false);

                text.GetComponent<DamageText>().SetText(Text, color);
            }
        }

        /// <summary>
        /// Moves the enemy to a random free cell away from the player and hides it. TeleportBack
        /// shows it again after GM.TeleportTimeDelay.
        /// </summary>
        void Teleport()
        {
            //Flag to handle when an empty position is found
            bool posFound = false;
            Vector3 newPos = new Vector3();

            //Make sprite invisible
            _Transform.GetChild(0).gameObject.SetActive(false);

            if (minimumDistance > 5)
            {
                minimumDistance = 5;
            }

            while (!posFound)
            {
                //Get Position
                int randomPositionX = UnityEngine.Random.Range(-6, 7);
                int randomPositionY = UnityEngine.Random.Range(-3, 4);
                newPos = new Vector3(randomPositionX, randomPositionY);

                if (!IM.hasBlock(newPos))
                {
                    if (!EM.HasEnemy(newPos))
                    {
                        // The new cell must differ from the current one in both column and row,
                        // and be strictly farther than minimumDistance from the player.
                        if (!Mathf.Approximately(newPos.x, _Transform.position.x))
                        {
                            if (!Mathf.Approximately(newPos.y, _Transform.position.y))
                            {
                                if (Vector3.Distance(newPos, GM.GetPlayerPosition()) > minimumDistance)
                                {
                                    posFound = true;
                                }
                            }

                        }
                    }
                }
            }

            // The loop only exits once posFound is true, so this block always runs.
            if (posFound)
            {
                _Transform.position = newPos;
                nextPos = newPos;
                layerOrganizer.canChangeLayer = true;

                RearrangeOrder();
                FacePlayer();
            }

            isTeleporting = false;
            willHitPlayer = false;
            GM.GetPlayerScript().ResetBuffer();


            for (int i = 0; i < HitGFX.Length; i++)
            {
                HitGFX[i].gameObject.SetActive(false);
            }

            //Apeear after some seconds
            Invoke("TeleportBack", GM.TeleportTimeDelay);
        }

        /// <summary>
        /// Shows the sprite again and blinks it. Because fromTeleport is true, player movement is
        /// restored when the blink ends. All animator bools are cleared so the enemy comes back
        /// idle.
        /// </summary>
        void TeleportBack()
        {
            // Make visible
            _Transform.GetChild(0).gameObject.SetActive(true);

            StartCoroutine(BlinkSprites(GM.TeleportBlinks, true, blinkTime));

            SetAnimation("hit", false);
            SetAnimation("death", false);
            SetAnimation("attack", false);
            SetAnimation("walk", false);

            for (int i = 0; i < HitGFX.Length; i++)
            {
                HitGFX[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// is_dead true means the enemy was already dead when restored: the ashpile appears at once
        /// and silently. Otherwise it plays the death particle and animation, blinks, then spawns
        /// the ashpile and counts the kill. The collider is disabled in both cases.
        /// </summary>
        void DeactivateEnemy(bool is_dead = false)
        {
            DisableStun();
            if (!is_dead)
            {
                if (deathParticle != null && deathParticle.GetComponent<ParticleSystem>())
                {
                    deathParticle.GetComponent<ParticleSystem>().Play();
                }

                SetAnimation("death", true);

                if (AshpilePrefab)
                {
                    StartCoroutine(BlinkAsh(ashBlinkCount, ashBlinkTime));
                }

                MissionsManager.Instance.EnemyKilled++;
            }
            else
            {
                SpawnAshpile(is_dead);
            }

            RearrangeOrder();

            GetComponent<BoxCollider2D>().enabled = false;
        }

        /// <summary>
        /// Toggles the children of the first grandchild, or that grandchild itself when it has
        /// none, numBlinks times, blinkTime seconds apart. Four toggles from visible give off, on,
        /// off, on. A blinkTime of 0 skips the blinking.
        /// </summary>
        IEnumerator BlinkSprites(int numBlinks, bool fromTeleport, float blinkTime)
        {
            int curBlinks = 0;
            // Local name that hides the field; the start state is whether this object is active in
            // the hierarchy.
            bool isActive = gameObject.activeInHierarchy;
            Transform corpse = _Transform.GetChild(0).GetChild(0);

            while (curBlinks < numBlinks && blinkTime != 0)
            {
                isActive = !isActive;

                if (corpse.childCount > 0)
                {
                    foreach (Transform tr in corpse)
                    {
                        tr.gameObject.SetActive(isActive);
                    }
                }
                else
                {
                    corpse.gameObject.SetActive(isActive);
                }

                curBlinks++;
                yield return new WaitForSeconds(blinkTime);
            }

            // Afterwards every child of the corpse is switched back on, whatever state the
            // toggling ended in.
            foreach (Transform tr in corpse)
            {
                tr.gameObject.SetActive(true);
            }

            if (fromTeleport)
            {
                SoundManager.instance.PlayRandomSound(SFXTeleportFinished);
                GM.GetPlayerScript().canMove = true;
            }
        }

        /// <summary>
        /// Waits one frame, then the hit clip's length. The corpse blinks only if a hit clip was
        /// found, and the ashpile is then spawned.
        /// </summary>
        IEnumerator BlinkAsh(int numBlinks, float blinkTime)
        {
            yield return 0;

            bool waitingForHit = false;
            if (animationHit != null)
            {
                waitingForHit = true;
                yield return new WaitForSeconds(animationHit.length);
            }

            if (waitingForHit)
            {
                yield return BlinkSprites(numBlinks, false, blinkTime);
            }

            Transform corpse = _Transform.GetChild(0).GetChild(0);
            SpawnAshpile(false, corpse);
        }

        void SpawnAshpile(bool is_dead = false, Transform corpse = null)
        {
            // Sorting order for the ash particles, taken from the rounded row. If YMap were 4 and
            // LayerRange 10, y = -2 would give |(-2)+4|*10 + 100 = 120.
            int sortLayer = Mathf.Abs((Mathf.RoundToInt(_Transform.position.y)) + GamePrefs.YMap) * GamePrefs.LayerRange + 100;

            if (_Transform.GetChild(0).FindChild("shadow"))
            {
                _Transform.GetChild(0).FindChild("shadow").gameObject.SetActive(false);
            }

            // Resets the rotation so the ashpile, which is parented to the enemy, is not mirrored
            // by a facing left.
            _Transform.rotation = Quaternion.identity;

            // Pega o objeto que “contém” o inimigo morto
            if (corpse == null)
                corpse = _Transform.GetChild(0).GetChild(0);

            foreach (Transform section in corpse)
            {
                section.gameObject.SetActive(false);
            }

            _Transform.GetChild(0).gameObject.SetActive(false);

            // The ash sound plays only for a fresh death, not for an enemy restored as dead.
            if (!is_dead)
            {
                SoundManager.instance.PlaySound(GM.AshpileSFX, false);
            }

            // Instantiate the ashpile
            GameObject ashpile = Instantiate(AshpilePrefab, Vector3.zero, Quaternion.identity);

            ashpile.transform.localPosition = Vector3.zero;
            ashpile.transform.SetParent(transform, false);

            if (ashpile.GetComponent<SpriteRenderer>())
            {
                if (ashpile.GetComponent<SpriteRenderer>().sortingLayerName != "Background")
                {
                    // Sprites on the "Background" layer keep their own order; other sprites copy
                    // the hidden body's order.
                    ashpile.GetComponent<SpriteRenderer>().sortingOrder = _Transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder;
                }
            }

            foreach (Transform section in ashpile.transform)
            {
                // Ashpiles restored for already-dead enemies have particle emission turned off.
                if (is_dead && section.GetComponent<ParticleSystem>())
                {
                    var emi = section.GetComponent<ParticleSystem>().emission;
                    emi.enabled = false;
                }

                if (section.GetComponent<ParticleSystemRenderer>())
                {
                    if (section.GetComponent<ParticleSystemRenderer>().sortingLayerName != "Background")
                    {
                        section.GetComponent<ParticleSystemRenderer>().sortingOrder = sortLayer;
                    }
                }
            }
        }

        /// <summary>
        /// Coroutine for the hit flash; it also finishes the death. With no layerOrganizer it waits
        /// one frame and then continues.
        /// </summary>
        IEnumerator DoBlinks(int numBlinks, float seconds)
        {
            if (!layerOrganizer)
            {
                yield return null;
            }

            // Death is handled first. isActive is cleared before DeactivateEnemy, so TakeDamage
            // and later calls treat the enemy as gone.
            if (healthPoints <= 0 && isActive)
            {
                isActive = false;
                DeactivateEnemy();
                EM.DestroyEnemy(gameObject);
            }

            //Get all materials
            for (int i = 0; i < layerOrganizer._listSprites.Count; i++)
            {
                if (layerOrganizer._listSprites[i].tag == "BodyPart")
                {
                    layerOrganizer._listSprites[i].material = blinkMaterial;
                }
            }

            //change it to white
            for (int i = 0; i < numBlinks * 2; i++)
            {
                if (i % 2 == 0)
                {
                    blinkMaterial.SetFloat("_FlashAmount", 1f);
                }
                else
                {
                    blinkMaterial.SetFloat("_FlashAmount", 0f);
                }

                yield return new WaitForSeconds(seconds);
            }

            for (int i = 0; i < layerOrganizer._listSprites.Count; i++)
            {
                if (layerOrganizer._listSprites[i].tag == "BodyPart")
                {
                    layerOrganizer._listSprites[i].material = defaultMaterial;
                }
            }

            // After the flash: a stunned enemy shows its stun animation. Otherwise the slash
            // effect plays, unless the player is using the omni attack. The hit animation is set
            // in both cases.
            if (stunned)
            {
                SetStunAnimation("stun", true);
                SetAnimation("hit", true);
            }
            else
            {
                if (slashObject != null && !GM.GetPlayerScript().usingOmni)
                {
                    slashObject.GetComponent<ParticleSystem>().Play();
                }

                SetAnimation("hit", true);
            }
        }

        void OnBlink(float newValue)
        {
            // Only the end values 0 and 1 reach the material; values in between are ignored.
            if (newValue == 0 || newValue == 1)
            {
                blinkMaterial.SetFloat("_FlashAmount", newValue);
            }
        }

        /// <summary>
        /// Removes the first registry entry whose element is this trap. The break ends the loop
        /// before RemoveAt's index shift matters.
        /// </summary>
        void RemoveInteraction(GameObject trap)
        {
            for (int i = 0; i < IM.GetObjects().Count; i++)
            {
                ObjectProperties currentObject = IM.GetObjects()[i];
                if (currentObject.element == trap)
                {
                    IM.GetObjects().RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Skips the call when there is no animator or it is not initialized yet.
        /// </summary>
        void SetAnimation(string animationName, bool animationState)
        {
            if (_enemyAnimator && _enemyAnimator.isInitialized)
            {
                _enemyAnimator.SetBool(animationName, animationState);
            }
        }

        void SetStunAnimation(string animationName, bool animationState)
        {
            if (_stunAnimator)
            {
                _stunAnimator.SetBool(animationName, animationState);
            }
        }

        /// <summary>
        /// Runs after the hit animation. It drops a trap on the current cell, then either
        /// teleports, which costs the next turn, or counterattacks after 0.2 s if alive and not
        /// stunned. The counterattack still needs willHitPlayer. Either way, the player's attack
        /// flag is released.
        /// </summary>
        public void FinishEnemyHit()
        {
            _enemyAnimator.SetBool("hit", false);

            SpawnTrap();

            if (canTeleport && !WillDie)
            {
                stopNextTurn = true;
                WaitForHit = false;

                if (teleportParticle != null && teleportParticle.GetComponent<ParticleSystem>())
                {
                    teleportParticle.GetComponent<ParticleSystem>().Play();
                }
                Teleport();
            }
            else if (healthPoints > 0 && !stunned)
            {
                Invoke("HitPlayer", 0.2f);
            }

            GM.GetPlayerScript().isAttacking = false;
        }

        void SpawnTrap()
        {
            if (!isActive || !spawnTrap)
            {
                return;
            }

            // At most one trap per cell: an existing trap at exactly this position blocks a new
            // one.
            for (int i = 0; i < spawnedTraps.Count; i++)
            {
                if (spawnedTraps[i].transform.position == _Transform.position)
                {
                    return;
                }
            }

            var currentObject = new ObjectProperties();

            GameObject trap = Instantiate(trapPf, _Transform.position, Quaternion.identity);
            trap.GetComponent<TrapBehaviour>().SetParent(this);
            trap.GetComponent<TrapBehaviour>().maxTurn = lifeTrap;
            // Parented to the enemy's parent, not to the enemy, and registered as "trap" with the
            // interaction manager.
            trap.transform.SetParent(_Transform.parent);

            currentObject.element = trap;
            currentObject.type = "trap";

            IM.AddObject(ref currentObject);
            spawnedTraps.Add(trap);
        }

        void Start()
        {
            // The first sorting pass runs in Start, after Awake has made sure layerOrganizer
            // exists.
            layerOrganizer.RearrangeOrder(true);
            FacePlayer();
        }

        void Update()
        {
            // While tweening, the position changes every frame, so sorting is refreshed every
            // frame too.
            if (isMoving)
            {
                RearrangeOrder();
            }
        }

        /// <summary>
        /// Clears the attack animation and intent, and takes back the delay this enemy added to
        /// GamePrefs.attackDelay in HitPlayer.
        /// </summary>
        public void FinishEnemyAttack()
        {
            _enemyAnimator.SetBool("attack", false);

            GamePrefs.attackDelay -= attackDelay;
            willHitPlayer = false;
            isAttacking = false;
        }

        void RearrangeOrder()
        {
            layerOrganizer.RearrangeOrder();
        }

        public void TintSprite()
        {
            StartCoroutine(ChangeSpriteTint());
        }

        /// <summary>
        /// While health stays at exactly 1, every sprite alternates between EM.ColorTint and white
        /// every EM.BlinkFrequency seconds, starting with the tint after the first wait. Once
        /// health changes, all sprites are set back to white.
        /// </summary>
        IEnumerator ChangeSpriteTint()
        {
            bool normalTint = true;
            while (healthPoints == 1)
            {
                yield return new WaitForSeconds(EM.BlinkFrequency);
                foreach (SpriteRenderer curSprite in layerOrganizer._listSprites)
                {
                    curSprite.color = normalTint ? EM.ColorTint : Color.white;
                }
                normalTint = !normalTint;
            }
            foreach (SpriteRenderer curSprite in layerOrganizer._listSprites)
            {
                curSprite.color = Color.white;
            }
        }
    }
}
