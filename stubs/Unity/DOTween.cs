// Replacement for DOTween (DG.Tweening): a small tween engine driven by the Unity stand-in's frames.
// Tweens advance after each frame's Update (on unscaled time after SetUpdate(true)), with the eases that
// the game names computed for real (any other ease falls back to OutQuad, DOTween's default).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Runs tweens for the engine objects that the game animates. Each shortcut or DOTween.To call
    /// builds a Tweener whose startup reads the start value and whose apply writes the eased value
    /// through a setter. The Tweener is added to a static list, which Update advances after each
    /// frame with scaled or unscaled delta time. Killed tweens are pruned from that list after each
    /// pass. Tweens appended to a Sequence leave the list, and the Sequence moves them from its own
    /// timeline.
    /// </summary>
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum LoopType { Restart, Yoyo }

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    /// <summary>
    /// A tween or a sequence. Its position runs from 0 to duration * loops once its delay has passed.
    /// </summary>
    public abstract class Tween
    {
        internal object id;
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal bool started, completed, killed, nested;
        float elapsedDelay;
        float position;

        /// <summary>Reads the start values (when the tween first runs, after its delay).</summary>
        internal virtual void Startup() { }

        /// <summary>Shows the tween at a position in [0, duration * loops].</summary>
        internal abstract void Render(float pos);

        internal void Step(float dt)
        {
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            MoveTo(position + dt, true);
        }

        /// <summary>Moves to pos (stopping at the end), starting, updating and completing on the way.</summary>
        internal void MoveTo(float pos, bool fireStart)
        {
            if (!started)
            {
                started = true;
                Startup();
                if (fireStart && onStart != null) onStart();
                if (killed) return;
            }
            bool done = loops != -1 && pos >= duration * loops;
            position = done ? duration * loops : pos;
            Render(position);
            if (onUpdate != null) onUpdate();
            if (done && !killed && !completed)
            {
                completed = true;
                if (!nested) killed = true;
                if (onComplete != null) onComplete();
            }
        }

        internal void Complete()
        {
            if (loops == -1 || completed || killed) return;
            MoveTo(duration * loops, false);
        }

        internal void Kill(bool complete)
        {
            if (complete) Complete();
            killed = true;
        }
    }

    /// <summary>A tween of one value: it eases from the value read at start-up to its end.</summary>
    public class Tweener : Tween
    {
        internal System.Action startup;
        internal System.Action<float> apply;

        internal override void Startup() { startup?.Invoke(); }

        internal override void Render(float pos)
        {
            float t = 1f;
            if (duration > 0f)
            {
                int loop = (int)(pos / duration);
                if (loops != -1 && loop >= loops) loop = loops - 1;
                t = (pos - loop * duration) / duration;
                if (t > 1f) t = 1f;
                if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            }
            apply(Evaluate(ease, t));
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutCubic: t -= 1f; return t * t * t + 1f;
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                default: return -t * (t - 2f); // OutQuad
            }
        }
    }

    /// <summary>Tweens placed one after another on a timeline.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<Tween> children = new List<Tween>();
        readonly List<float> starts = new List<float>();

        internal void Add(Tween t, float at)
        {
            t.nested = true;
            DOTween.tweens.Remove(t);
            at += t.delay;
            t.delay = 0f;
            if (t.loops == -1) t.loops = 1;
            children.Add(t);
            starts.Add(at);
            if (at + t.duration * t.loops > duration) duration = at + t.duration * t.loops;
        }

        /// <summary>
        /// Children move only forward and only while not completed, so in this stub a Sequence
        /// given several loops leaves them at their ends after its first loop. DOTween instead
        /// replays them on each loop, or plays them backward on the odd loops of a Yoyo.
        /// </summary>
        internal override void Render(float pos)
        {
            for (int i = 0; i < children.Count; i++)
            {
                if (killed) return;
                Tween t = children[i];
                if (!t.completed && pos >= starts[i]) t.MoveTo(pos - starts[i], true);
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        internal static System.Random random = new System.Random(1);

        static DOTween()
        {
            StandIn.AfterUpdate += Update;
            StandIn.OnReset += () => { tweens.Clear(); random = new System.Random(1); };
        }

        static void Update()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed) continue;
                // A tween whose target was destroyed stops quietly, as in DOTween's safe mode.
                if (t.target is Object o && o == null) { t.killed = true; continue; }
                t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            }
            tweens.RemoveAll(t => t.killed);
        }

        internal static T Add<T>(T t) where T : Tween
        {
            tweens.Add(t);
            return t;
        }

        /// <summary>A tween from getter/setter; lerp gives the value between start and end.</summary>
        internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, object target, System.Func<T, T, float, T> lerp)
        {
            T start = default(T);
            Tweener t = new Tweener { duration = duration, target = target };
            t.startup = () => start = getter();
            t.apply = e => setter(lerp(start, endValue, e));
            return Add(t);
        }

        internal static Tweener Float(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, object target)
        {
            return Make(getter, setter, endValue, duration, target, (a, b, e) => a + (b - a) * e);
        }

        internal static Tweener Vector(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, object target)
        {
            return Make(getter, setter, endValue, duration, target, (a, b, e) => a + (b - a) * e);
        }

        /// <summary>
        /// Has an empty body in this stub and returns nothing. The tween engine is hooked to the
        /// frames by the static constructor, on the first use of DOTween. In DOTween, Init sets up
        /// the engine with its settings and returns an object for further setup.
        /// </summary>
        public static void Init() { }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Float(getter, setter, endValue, duration, null);
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        /// <summary>Kills the tweens whose id or target is targetOrId, completing them first if asked.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || !(Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId))) continue;
                t.Kill(complete);
                n++;
            }
            tweens.RemoveAll(t => t.killed);
            return n;
        }

        public static int Complete(object targetOrId)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || !(Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId))) continue;
                t.Complete();
                n++;
            }
            tweens.RemoveAll(t => t.killed);
            return n;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }

        /// <summary>-1 loops for ever; 0 counts as 1, as in DOTween.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t, s.duration);
            return s;
        }
    }

    /// <summary>The tween shortcuts on engine objects that the game calls.</summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Vector(() => target.position, x => target.position = Snap(x, snapping), endValue, duration, target);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Float(() => target.position.x, x =>
            {
                Vector3 p = target.position;
                p.x = snapping ? Mathf.Round(x) : x;
                target.position = p;
            }, endValue, duration, target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Vector(() => target.localPosition, x => target.localPosition = Snap(x, snapping), endValue, duration, target);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Float(() => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = snapping ? Mathf.Round(x) : x;
                target.localPosition = p;
            }, endValue, duration, target);
        }

        /// <summary>Adds only the change since the last frame, so that several such tweens add up.</summary>
        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 done = Vector3.zero;
            Tweener t = new Tweener { duration = duration, target = target };
            t.apply = e =>
            {
                Vector3 now = byValue * e;
                target.position = Snap(target.position + (now - done), snapping);
                done = now;
            };
            return DOTween.Add(t);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Shake(target, target, duration, strength, vibrato, randomness, snapping, fadeOut);
        }

        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Shake(target.transform, target, duration, strength, vibrato, randomness, false, fadeOut);
        }

        /// <summary>
        /// Moves the local position through vibrato * duration random offsets in the xy plane, each turned
        /// about 180 degrees (give or take randomness) from the last, shrinking when fadeOut, and back to
        /// the start at the end.
        /// </summary>
        static Tweener Shake(Transform transform, object target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            int n = System.Math.Max(2, (int)(vibrato * duration));
            Vector3[] points = new Vector3[n + 1];
            float angle = (float)DOTween.random.NextDouble() * 360f;
            for (int i = 1; i < n; i++)
            {
                float size = fadeOut ? strength * (n - i) / n : strength;
                angle = angle - 180f + ((float)DOTween.random.NextDouble() * 2f - 1f) * randomness;
                float rad = angle * Mathf.Deg2Rad;
                points[i] = new Vector3(Mathf.Cos(rad) * size, Mathf.Sin(rad) * size, 0f);
            }
            Vector3 start = Vector3.zero;
            Tweener t = new Tweener { duration = duration, target = target };
            t.startup = () => start = transform.localPosition;
            t.apply = e =>
            {
                float f = Mathf.Clamp(e, 0f, 1f) * n;
                int i = System.Math.Min((int)f, n - 1);
                Vector3 a = points[i], b = points[i + 1];
                transform.localPosition = Snap(start + a + (b - a) * (f - i), snapping);
            };
            t.ease = Ease.Linear;
            return DOTween.Add(t);
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return DOTween.Float(() => target.orthographicSize, x => target.orthographicSize = x, endValue, duration, target);
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return DOTween.Float(() => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration, target);
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            endValue = Mathf.Clamp(endValue, 0f, 1f);
            return DOTween.Float(() => target.volume, x => target.volume = x, endValue, duration, target);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.Float(() => target.color.a, x =>
            {
                Color c = target.color;
                c.a = x;
                target.color = c;
            }, endValue, duration, target);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Float(() => target.color.a, x =>
            {
                Color c = target.color;
                c.a = x;
                target.color = c;
            }, endValue, duration, target);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(() => target.sizeDelta, x => target.sizeDelta = snapping ? new Vector2(Mathf.Round(x.x), Mathf.Round(x.y)) : x,
                endValue, duration, target, (a, b, e) => a + (b - a) * e);
        }

        /// <summary>Completes the tweens on this target (their OnComplete runs).</summary>
        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            // withCallbacks is ignored in this stub. In DOTween it decides only whether callbacks
            // placed inside a Sequence fire while the Sequence jumps to its end.
            return DOTween.Complete(target);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
        }
    }
}
