// Stand-in for the DOTween plug-in: tweens and sequences advanced once a frame by the engine stand-in's loop
// (scaled time, or unscaled with SetUpdate(true)), with delays, targets, kills and completion callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Plugins.Options
{
	/// <summary>
	/// These options hold no settings here, while DOTween's float and colour options carry fields
	/// such as snapping.
	/// </summary>
	public struct FloatOptions { }
	public struct ColorOptions { }
	public struct NoOptions { }
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		internal DOGetter<T1> getter;
		internal DOSetter<T1> setter;
		internal T1 startValue, endValue;
		internal Func<T1, T1, float, T1> lerp;
		internal Func<T1, T1> endFromStart;

		// The start value is read when the tween really starts, after its delay.
		internal override void begin()
		{
			startValue = getter();
			if (endFromStart != null) endValue = endFromStart(startValue);
		}

		internal override void apply(float t)
		{
			// Progress is applied linearly here, whereas DOTween eases tweens by default (OutQuad)
			// unless another ease is set.
			setter(t >= 1f ? endValue : lerp(startValue, endValue, t));
		}
	}
}

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public abstract class Tween
	{
		internal object target;
		internal float delay, duration, elapsed;
		internal bool independentUpdate, started, finished, killed;
		internal TweenCallback onComplete;

		internal float fullDuration { get { return delay + duration; } }
		internal virtual void begin() { }
		internal abstract void apply(float t);

		// Moves the tween to its own time `time`; true once it has reached its end.
		internal bool goTo(float time)
		{
			elapsed = time;
			if (time < delay) return false;
			if (!started) { started = true; begin(); }
			float t = duration > 0f ? Mathf.Min(1f, (time - delay) / duration) : 1f;
			apply(t);
			return t >= 1f;
		}
	}

	public abstract class Tweener : Tween { }

	public sealed class Sequence : Tween
	{
		internal readonly List<Tween> items = new List<Tween>();
		internal readonly List<float> starts = new List<float>();

		internal override void apply(float t)
		{
			float time = t * duration;
			for (int i = 0; i < items.Count; i++)
			{
				Tween item = items[i];
				if (item.finished || time < starts[i]) continue;
				if (item.goTo(t >= 1f ? item.fullDuration : time - starts[i]))
				{
					item.finished = true;
					if (item.onComplete != null) item.onComplete();
				}
			}
		}

		internal Sequence add(Tween t, bool first)
		{
			DOTween.tweens.Remove(t);
			if (first)
			{
				for (int i = 0; i < starts.Count; i++) starts[i] += t.fullDuration;
				items.Insert(0, t);
				starts.Insert(0, 0f);
			}
			else
			{
				items.Add(t);
				starts.Add(duration);
			}
			duration += t.fullDuration;
			return this;
		}
	}

	public static class DOTween
	{
		internal static readonly List<Tween> tweens = new List<Tween>();

		static DOTween()
		{
			EngineLoop.addFrameCallback(update);
			EngineLoop.onReset += tweens.Clear;
		}

		internal static T add<T>(T t) where T : Tween
		{
			tweens.Add(t);
			return t;
		}

		static void update()
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (t.killed) continue;
				UnityEngine.Object o = t.target as UnityEngine.Object;
				if (t.target != null && o == null) { remove(t); continue; }
				bool done;
				try
				{
					done = t.goTo(t.elapsed + (t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime));
				}
				catch (Exception e)
				{
					// A getter or setter on an object that no longer exists stops the tween.
					Debug.LogWarning("DOTween: tween killed: " + e.Message);
					remove(t);
					continue;
				}
				if (done) complete(t);
			}
		}

		static void remove(Tween t)
		{
			t.killed = true;
			tweens.Remove(t);
		}

		// Removed before its callback runs, so the callback no longer sees it as tweening.
		static void complete(Tween t)
		{
			remove(t);
			if (t.onComplete != null) t.onComplete();
		}

		static TweenerCore<T, T, O> make<T, O>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) where O : struct
		{
			return add(new TweenerCore<T, T, O> { getter = getter, setter = setter, endValue = endValue, duration = duration, lerp = lerp });
		}

		static float lerpF(float a, float b, float t) { return a + (b - a) * t; }

		static Color lerpC(Color a, Color b, float t)
		{
			return new Color(lerpF(a.r, b.r, t), lerpF(a.g, b.g, t), lerpF(a.b, b.b, t), lerpF(a.a, b.a, t));
		}

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return make<float, FloatOptions>(getter, setter, endValue, duration, lerpF);
		}

		public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			return make<int, NoOptions>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * (double)t));
		}

		public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return make<Color, ColorOptions>(getter, setter, endValue, duration, lerpC);
		}

		// Tweens only the alpha; the colour keeps the rgb it has when the tween starts.
		public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			TweenerCore<Color, Color, ColorOptions> t = make<Color, ColorOptions>(getter, setter, default(Color), duration, lerpC);
			t.endFromStart = c => new Color(c.r, c.g, c.b, endValue);
			return t;
		}

		public static Sequence Sequence()
		{
			return add(new Sequence());
		}

		/// <summary>
		/// Tweens are matched only by their target here; DOTween's Kill also matches a tween's id.
		/// </summary>
		public static int Kill(object target, bool complete = false)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (t.killed || !Equals(t.target, target)) continue;
				n++;
				if (complete) { t.goTo(t.fullDuration); DOTween.complete(t); }
				else remove(t);
			}
			return n;
		}

		public static int KillAll(bool complete = false)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (t.killed) continue;
				n++;
				if (complete) { t.goTo(t.fullDuration); DOTween.complete(t); }
				else remove(t);
			}
			return n;
		}

		public static bool IsTweening(object target)
		{
			foreach (Tween t in tweens)
				if (!t.killed && Equals(t.target, target)) return true;
			return false;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independentUpdate = isIndependentUpdate; return t; }
		public static Sequence Append(this Sequence s, Tween t) { return s.add(t, false); }
		public static Sequence Prepend(this Sequence s, Tween t) { return s.add(t, true); }
	}

	public static class TweenExtensions
	{
		// Tweens play as soon as they are made.
		public static T Play<T>(this T t) where T : Tween { return t; }
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOColor(this Material target, Color endValue, float duration)
		{
			Tweener t = DOTween.To(() => target.color, c => target.color = c, endValue, duration);
			t.target = target;
			return t;
		}

		public static Tweener DOFade(this Material target, float endValue, float duration)
		{
			Tweener t = DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration);
			t.target = target;
			return t;
		}

		public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
		{
			Tweener t = DOTween.To(() => target.localPosition.z, z => { Vector3 p = target.localPosition; p.z = z; target.localPosition = p; }, endValue, duration);
			t.target = target;
			return t;
		}

		public static Tweener DOSetFloat(this AudioMixer target, string floatName, float endValue, float duration)
		{
			Tweener t = DOTween.To(() => { float v; target.GetFloat(floatName, out v); return v; }, v => target.SetFloat(floatName, v), endValue, duration);
			t.target = target;
			return t;
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}
	}
}
