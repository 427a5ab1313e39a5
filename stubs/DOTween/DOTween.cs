// Stand-in for Demigiant's DOTween (DG.Tweening): tweens and sequences that really interpolate on the
// engine's frame loop in game time, driven by a hidden [DOTween] object kept across scenes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>The eases the files use; OutQuad is DOTween's default.</summary>
    public enum Ease { Linear, OutQuad, InCubic, OutCubic, InOutCubic }

    public enum LoopType { Restart, Yoyo }

    /// <summary>A tween: its own clock (delay, loops, direction) applied to an eased 0..1 value.</summary>
    public abstract class Tween
    {
        internal float duration, delay, delayElapsed, position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true, playing = true, backwards, started, complete, killed;
        internal object target;
        internal TweenCallback onComplete;
        internal Sequence owner;

        protected Tween()
        {
            DOTween.Register(this);
        }

        internal float TotalDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal virtual void Startup()
        {
            started = true;
        }

        internal abstract void Apply(float easedTime, float localTime);

        /// <summary>Puts the tween at a point of its whole run (all loops).</summary>
        internal void GotoTotal(float total)
        {
            if (!started)
            {
                Startup();
            }
            float local = duration;
            if (duration > 0f)
            {
                int loop = (int)Math.Floor(total / duration);
                local = total - loop * duration;
                if (loops > 0 && loop >= loops)
                {
                    loop = loops - 1;
                    local = duration;
                }
                if (loopType == LoopType.Yoyo && loop % 2 == 1)
                {
                    local = duration - local;
                }
            }
            float t = duration > 0f ? local / duration : 1f;
            Apply(DOTween.Evaluate(ease, t), local);
        }

        internal void Step(float dt)
        {
            if (killed || !playing || owner != null)
            {
                return;
            }
            if (target is UnityEngine.Object o && o == null)
            {
                DOTween.Remove(this);
                return;
            }
            if (!backwards && delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay)
                {
                    return;
                }
                dt = delayElapsed - delay;
            }
            position += backwards ? -dt : dt;
            if (backwards && position <= 0f)
            {
                position = 0f;
                playing = false;
            }
            bool done = !backwards && position >= TotalDuration;
            if (done)
            {
                position = TotalDuration;
            }
            GotoTotal(position);
            if (done)
            {
                Finish();
            }
        }

        internal void Finish()
        {
            playing = false;
            complete = true;
            DOTween.Call(onComplete);
            if (autoKill && owner == null)
            {
                DOTween.Remove(this);
            }
        }
    }

    /// <summary>A tween of one value; its start value is read when it starts (after its delay).</summary>
    public class Tweener : Tween
    {
        private readonly Func<Action<float>> setup;
        private Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> setup)
        {
            this.target = target;
            this.duration = Math.Max(0f, duration);
            this.setup = setup;
        }

        internal override void Startup()
        {
            base.Startup();
            apply = setup();
        }

        internal override void Apply(float easedTime, float localTime)
        {
            apply(easedTime);
        }
    }

    /// <summary>Tweens placed on one timeline (Append, Join, Insert).</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<(float start, Tween tween)> children = new List<(float, Tween)>();

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Add(float start, Tween t)
        {
            DOTween.Remove(t);
            t.killed = false;
            t.owner = this;
            children.Add((start, t));
            duration = Math.Max(duration, start + t.delay + t.TotalDuration);
        }

        internal override void Apply(float easedTime, float localTime)
        {
            foreach (var (start, t) in children)
            {
                float local = localTime - start - t.delay;
                if (local < 0f && !t.started)
                {
                    continue;
                }
                float run = Mathf.Clamp(local, 0f, t.TotalDuration);
                t.GotoTotal(run);
                if (run >= t.TotalDuration && !t.complete)
                {
                    t.complete = true;
                    DOTween.Call(t.onComplete);
                }
                else if (run < t.TotalDuration)
                {
                    t.complete = false;
                }
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> active = new List<Tween>();
        private static DOTweenComponent driver;

        internal static void Register(Tween t)
        {
            if (driver == null)
            {
                // A destroyed driver (the host reset the engine) leaves only stale tweens behind.
                active.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenComponent>();
            }
            active.Add(t);
        }

        internal static void Remove(Tween t)
        {
            t.killed = true;
            t.playing = false;
            active.Remove(t);
        }

        internal static void Update(float dt)
        {
            foreach (var t in active.ToArray())
            {
                t.Step(dt);
            }
        }

        /// <summary>Runs a tween callback; an exception is logged, as DOTween's safe mode does, and the tweens go on.</summary>
        internal static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return new Tweener(null, duration, () => t => setter(startValue + (endValue - startValue) * t));
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    /// <summary>The hidden driver that steps every playing tween once a frame in game time.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(s.duration, t);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static T Pause<T>(this T t) where T : Tween
        {
            t.playing = false;
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (!t.killed && (t.backwards || !t.complete))
            {
                t.backwards = false;
                t.complete = false;
                t.playing = true;
            }
        }

        public static void PlayBackwards(this Tween t)
        {
            if (!t.killed)
            {
                t.backwards = true;
                t.complete = false;
                t.playing = t.position > 0f;
            }
        }

        public static void Restart(this Tween t)
        {
            if (t.killed)
            {
                return;
            }
            t.position = 0f;
            t.delayElapsed = 0f;
            t.backwards = false;
            t.complete = false;
            t.playing = true;
            if (t.started)
            {
                t.GotoTotal(0f);
            }
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t.killed)
            {
                return;
            }
            if (complete && !t.complete && t.loops > 0)
            {
                t.position = t.TotalDuration;
                t.GotoTotal(t.position);
                t.Finish();
            }
            DOTween.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 s = target.localScale;
                return t => target.localScale = Vector3.LerpUnclamped(s, endValue, t);
            });
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Quaternion s = target.localRotation, e = Quaternion.Euler(endValue);
                return t => target.localRotation = Quaternion.Slerp(s, e, t);
            });
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float s = target.GetFloat(property);
                return t => target.SetFloat(property, s + (endValue - s) * t);
            });
        }
    }

    /// <summary>DOTween's UI module: shortcuts on CanvasGroup and Graphic.</summary>
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float s = target.alpha;
                return t => target.alpha = s + (endValue - s) * t;
            });
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float s = target.color.a;
                return t =>
                {
                    Color c = target.color;
                    c.a = s + (endValue - s) * t;
                    target.color = c;
                };
            });
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Color s = target.color;
                return t => target.color = Color.LerpUnclamped(s, endValue, t);
            });
        }
    }
}
