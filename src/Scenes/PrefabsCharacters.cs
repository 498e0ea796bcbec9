// The start: the hero and enemy prefabs in code (placeholder art). Their animators get the states the code
// sets, and AnimationEventManager frames that call back through AnimationTriggerManager, so hits, attacks and
// the omni punch finish as in the game.
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Pathfinding;
using Keen.Enemy;
using Keen.Player;
using Acions = AnimationEventManager.Acions;

namespace Keen.Scenes
{
    public static partial class Prefabs
    {
        /// <summary>
        /// The hero: child 0 holds the animator and the sprites LayerOrganizer sorts (body, sword); the last
        /// child's children come back on after a blink.
        /// </summary>
        static GameObject BuildHero()
        {
            GameObject hero = new GameObject("Hero");
            hero.tag = "Player";

            GameObject keen = Make("keen", hero.transform);
            Animator animator = keen.AddComponent<Animator>();
            animator.AddState("keen_idle", 1f);
            animator.AddState("keen_move", 0.3f, new LeaveWhenFalse { boolName = "move", next = "keen_idle" });
            animator.AddState("hit", 0.4f, Frames((-1f, Acions.FinishPlayerHit)));
            animator.AddState("punch", 0.3f, Frames((0.1f, Acions.PlayerStartOmni), (-1f, Acions.FinishPlayerOmni)));
            animator.AddState("death", 1f);
            Draw(Make("body", keen.transform), "keen_body");
            GameObject sword = Make("sword", keen.transform);
            Draw(sword, "keen_sword", 1);

            AudioListener listener = Make("AudioListener", hero.transform).AddComponent<AudioListener>();
            TrailRenderer trail = Make("trail", hero.transform).AddComponent<TrailRenderer>();
            trail.time = 0.2f;
            GameObject effects = Make("effects", hero.transform);
            Draw(Make("glow", effects.transform), "keen_glow");

            // Smaller than a tile: it touches what stands on its cell, not its neighbours.
            hero.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            LayerOrganizer layers = hero.AddComponent<LayerOrganizer>();
            layers.isPlayer = true;
            hero.AddComponent<AnimationTriggerManager>();

            PlayerController player = hero.AddComponent<PlayerController>();
            player.layerOrganizer = layers;
            player.damagePrefab = DamageText;
            player.shakeForce = 0.2f;
            player.shakeTime = 0.2f;
            player.shakeForceHit = 0.1f;
            player.shakeTimeHit = 0.1f;
            player.shakeForceKill = 0.3f;
            player.shakeTimeKill = 0.25f;
            player.trail = trail;
            player.swordRoom = 0;
            player.swordSprite = sword;
            player.easeKimMove = Ease.OutQuad;
            player.easeKimBuffer = Ease.Linear;
            player.healthPoints = 3;
            player.blinkMaterial = Material.Blank("hero_blink");
            player.defaultMaterial = Material.Blank("hero_default");
            player._moveFree = new[] { Art.Clip("hero_move", 0.3f) };
            player._moveAtk = new[] { Art.Clip("hero_slash", 0.3f) };
            player._dies = new[] { Art.Clip("hero_dies", 1f) };
            player._takeDmg = new[] { Art.Clip("hero_hurt", 0.4f) };
            player._omni = new[] { Art.Clip("hero_punch", 0.3f) };
            player.effects = effects;
            player.timeWalk = 0.3f;
            player.timeAfterOmni = 0.5f;
            player.timeToDamage = 0.01f;
            GameObject omni = new GameObject("omni");
            Particles(omni, 0.5f);
            player.omniPrefab = omni;
            player._AudioListener = listener;
            return hero;
        }

        /// <summary>
        /// Blocks/ZOMBIE (plain chaser), Blocks/TELEPORTER_BOT (teleports when hit), Blocks/NINJA_BOT (drops traps
        /// when hit): the enemies map 1 uses. The latter two survive a slash (2) so their turn comes.
        /// </summary>
        static void BuildEnemies()
        {
            Enemy("ZOMBIE", "zombie", 2);

            EnemyBehaviour teleporter = Enemy("TELEPORTER_BOT", "teleporter", 3);
            teleporter.canTeleport = true;
            teleporter.SFXTeleportFinished = new[] { Art.Clip("teleporter_back", 0.5f) };

            EnemyBehaviour ninja = Enemy("NINJA_BOT", "ninja", 3);
            ninja.spawnTrap = true;
            ninja.trapPf = Trap;
            ninja.lifeTrap = 2;
        }

        /// <summary>
        /// An enemy as EnemyBehaviour reads it: child 0 "character" is the visual root (sprite, "shadow", the stun
        /// animator), its child 0 "character_rig" holds the animator and is the corpse container whose children are
        /// the body parts, tagged BodyPart for the hit flash.
        /// </summary>
        static EnemyBehaviour Enemy(string name, string art, float health)
        {
            GameObject enemy = new GameObject(name);
            enemy.tag = "Enemy";

            GameObject character = Make("character", enemy.transform);
            Draw(character, art);
            GameObject rig = Make("character_rig", character.transform);
            Animator animator = rig.AddComponent<Animator>();
            animator.AddState("idle", 1f);
            animator.AddState("walk", 0.3f);
            animator.AddState("attack", 0.5f, Frames((0.25f, Acions.PlayerTakeDamage), (-1f, Acions.FinishEnemyAttack)));
            animator.AddState("hit", 0.3f, Frames((-1f, Acions.FinishEnemyHit)));
            animator.AddState("death", 0.5f);
            BodyPart(rig, art + "_body", 0);
            BodyPart(rig, art + "_head", 1);
            Draw(Make("shadow", character.transform), "shadow", -1);
            GameObject stun = Make("stun", character.transform);
            Animator stunAnimator = stun.AddComponent<Animator>();
            stunAnimator.AddState("none", 1f);
            stunAnimator.AddState("stun", 0.6f);

            enemy.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            enemy.AddComponent<Seeker>();
            enemy.AddComponent<LayerOrganizer>();
            enemy.AddComponent<AnimationTriggerManager>();

            EnemyBehaviour behaviour = enemy.AddComponent<EnemyBehaviour>();
            behaviour.healthPoints = health;
            behaviour.damage = 1;
            behaviour.speed = 1;
            behaviour.damagePrefab = DamageText;
            behaviour._takeDmg = new[] { Art.Clip(art + "_hurt", 0.3f) };
            behaviour._attack = new[] { Art.Clip(art + "_attack", 0.4f) };
            behaviour._dies = new[] { Art.Clip(art + "_dies", 0.6f) };
            behaviour.blinkMaterial = Material.Blank(art + "_blink");
            behaviour.defaultMaterial = Material.Blank(art + "_default");
            behaviour.stunAnimation = stun;
            StandIn.RegisterPrefab("Blocks/" + name, enemy);
            return behaviour;
        }

        static void BodyPart(GameObject rig, string sprite, int order)
        {
            GameObject part = Make(sprite, rig.transform);
            part.tag = "BodyPart";
            Draw(part, sprite, order);
        }

        /// <summary>
        /// A state behaviour that calls these AnimationTriggerManager methods after their times (-1: the clip's end).
        /// </summary>
        internal static AnimationEventManager Frames(params (float time, Acions action)[] calls)
        {
            AnimationEventManager events = new AnimationEventManager();
            events.animationCalls = calls.Select(c => new AnimationEventManager.ActionFrames { time = c.time, action = c.action }).ToArray();
            return events;
        }

        /// <summary>
        /// The controller's transition out of a state that the code enters with Play and leaves by clearing a bool
        /// of another name (keen_move and "move").
        /// </summary>
        class LeaveWhenFalse : StateMachineBehaviour
        {
            public string boolName, next;

            public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                if (!animator.GetBool(boolName))
                    animator.Play(next);
            }
        }
    }
}
