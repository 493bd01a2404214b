// Replacement for DOTween, written from the launcher's callers: scale, size and fill tweens that advance
// with the engine's frames, with easing, loops and their callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only these eases exist here; DOTween has many more, such as InOutSine.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        OutQuad,
        OutCubic
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public class Tween
    {
        internal object Target;
        internal float Duration, Elapsed;
        internal Ease Ease = Ease.OutQuad;
        internal int Loops = 1, CompletedLoops;
        internal LoopType LoopType;
        internal TweenCallback onComplete, onStepComplete;
        internal Action Begin;
        internal Action<float> Apply;
        internal bool Started, Killed;

        /// <summary>Moves the tween on by the frame's time; false once it is complete.</summary>
        internal bool Advance(float deltaTime)
        {
            if (!Started)
            {
                Started = true;
                Begin();
            }
            Elapsed += deltaTime;
            while (Elapsed >= Duration)
            {
                Apply(Evaluate(LoopType == LoopType.Yoyo && CompletedLoops % 2 == 1 ? 0 : 1));
                CompletedLoops++;
                onStepComplete?.Invoke();
                if (Killed || (Loops >= 0 && CompletedLoops >= Loops))
                {
                    if (!Killed) onComplete?.Invoke();
                    return false;
                }
                Elapsed = Duration > 0 ? Elapsed - Duration : 0;
                if (Duration <= 0) return true;
            }
            var t = Elapsed / Duration;
            Apply(Evaluate(LoopType == LoopType.Yoyo && CompletedLoops % 2 == 1 ? 1 - t : t));
            return true;
        }

        private float Evaluate(float t)
        {
            switch (Ease)
            {
                case Ease.Linear: return t;
                case Ease.OutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.Ease = ease;
            return tween;
        }

        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
        {
            tween.Loops = loops;
            tween.LoopType = loopType;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static T OnStepComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onStepComplete = action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var start = Vector3.zero;
            return DOTween.Add(target, duration, () => start = target.localScale, t => target.localScale = Vector3.Lerp(start, endValue, t));
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            var start = Vector2.zero;
            return DOTween.Add(target, duration, () => start = target.sizeDelta, t => target.sizeDelta = Vector2.Lerp(start, endValue, t));
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            float start = 0;
            return DOTween.Add(target, duration, () => start = target.fillAmount, t => target.fillAmount = start + (endValue - start) * t);
        }

        /// <summary>Stops every tween of this target without completing it.</summary>
        public static int DOKill(this Component target)
        {
            // This stub has no complete argument, so killed tweens never jump to their end values,
            // as they would with DOTween's DOKill(target, true).
            var tweens = DOTween.Tweens.Where(t => ReferenceEquals(t.Target, target)).ToList();
            tweens.ForEach(t => t.Killed = true);
            DOTween.Tweens.RemoveAll(tweens.Contains);
            return tweens.Count;
        }
    }

    /// <summary>Runs the tweens each frame from a component of its own, as DOTween does.</summary>
    public class DOTween : MonoBehaviour
    {
        internal static readonly List<Tween> Tweens = new List<Tween>();
        private static DOTween _instance;

        internal static Tweener Add(object target, float duration, Action begin, Action<float> apply)
        {
            if (_instance == null)
                _instance = new GameObject("[DOTween]").AddComponent<DOTween>();
            var tween = new Tweener { Target = target, Duration = duration, Begin = begin, Apply = apply };
            Tweens.Add(tween);
            return tween;
        }

        private void Update()
        {
            foreach (var tween in Tweens.ToList())
                if (!tween.Killed && !tween.Advance(Time.deltaTime))
                    Tweens.Remove(tween);
        }
    }
}
