// A small working replacement of DOTween (DG.Tweening), not the real library: tweens of a Transform run on
// the engine's frames by Time.deltaTime, through a hidden behaviour that updates them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only three of DOTween's many eases exist here.
    /// </summary>
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad
    }

    public enum PathType
    {
        CubicBezier
    }

    public class Tween
    {
        internal Transform target;
        internal float duration;
        internal float delay;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool started;
        internal bool killed;
        internal Func<Vector3> read;
        internal Action<Vector3> write;
        /// <summary>The value at an eased progress from the start value; exactly the end value at 1.</summary>
        internal Func<Vector3, float, Vector3> valueAt;
        internal Vector3 startValue;

        public Tween SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>Moves on by Time.deltaTime; false once the tween has ended.</summary>
        internal bool Update()
        {
            if (killed || target == null)
            {
                return false;
            }

            elapsed += Time.deltaTime;
            if (elapsed < delay)
            {
                return true;
            }

            if (!started)
            {
                started = true;
                startValue = read();
            }

            float progress = duration > 0 ? Mathf.Clamp((elapsed - delay) / duration, 0, 1) : 1;
            float eased = ease == Ease.Linear ? progress : ease == Ease.InQuad ? progress * progress : progress * (2 - progress);
            write(valueAt(startValue, eased));

            if (progress >= 1)
            {
                onComplete?.Invoke();
                return false;
            }

            return true;
        }
    }

    /// <summary>The hidden behaviour that updates every tween each frame.</summary>
    internal class DOTweenComponent : MonoBehaviour
    {
        private static DOTweenComponent _instance;
        private readonly List<Tween> _tweens = new List<Tween>();

        internal static Tween Add(Transform target, float duration, Func<Vector3> read, Action<Vector3> write, Func<Vector3, float, Vector3> valueAt)
        {
            if (_instance == null)
            {
                _instance = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            }

            Tween tween = new Tween { target = target, duration = duration, read = read, write = write, valueAt = valueAt };
            _instance._tweens.Add(tween);
            return tween;
        }

        internal static void Kill(Transform target)
        {
            if (_instance != null)
            {
                foreach (Tween tween in _instance._tweens)
                {
                    tween.killed |= tween.target == target;
                }
            }
        }

        private void Update()
        {
            foreach (Tween tween in _tweens.ToArray())
            {
                if (!tween.Update())
                {
                    _tweens.Remove(tween);
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTweenComponent.Add(target, duration, () => target.position, v => target.position = v, (start, t) => Lerp(start, endValue, t));
        }

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTweenComponent.Add(target, duration, () => target.localScale, v => target.localScale = v, (start, t) => Lerp(start, endValue, t));
        }

        public static Tween DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return DOTweenComponent.Add(target, duration, () => target.eulerAngles, v => target.eulerAngles = v, (start, t) => Lerp(start, endValue, t));
        }

        /// <summary>A cubic Bezier from the current position: path is the end point, the start handle, the end handle.</summary>
        public static Tween DOPath(this Transform target, Vector3[] path, float duration, PathType pathType)
        {
            return DOTweenComponent.Add(target, duration, () => target.position, v => target.position = v, (start, t) =>
            {
                float u = 1 - t;
                return start * (u * u * u) + path[1] * (3 * u * u * t) + path[2] * (3 * u * t * t) + path[0] * (t * t * t);
            });
        }

        public static Tween DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return DOTweenComponent.Add(target, duration, () => target.localScale, v => target.localScale = v, (start, t) => start + punch * Swing(t, vibrato, elasticity));
        }

        public static Tween DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return DOTweenComponent.Add(target, duration, () => target.localEulerAngles, v => target.localEulerAngles = v, (start, t) => start + punch * Swing(t, vibrato, elasticity));
        }

        /// <summary>
        /// Real DOTween's DOKill takes an optional complete flag and returns the number of tweens
        /// killed; this one has neither, and killed tweens are only marked, then leave the list on
        /// the next update.
        /// </summary>
        public static void DOKill(this Transform target)
        {
            DOTweenComponent.Kill(target);
        }

        private static Vector3 Lerp(Vector3 start, Vector3 end, float t)
        {
            return t >= 1 ? end : start + (end - start) * t;
        }

        /// <summary>Swings around 0 with a fading reach, vibrato times over the duration, and is 0 at the end.</summary>
        private static float Swing(float t, int vibrato, float elasticity)
        {
            float swing = Mathf.Sin(t * Mathf.PI * vibrato) * (1 - t);
            return swing < 0 ? swing * elasticity : swing;
        }
    }
}
