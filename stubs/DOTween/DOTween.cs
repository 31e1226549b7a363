// Stands in for DOTween (DG.Tweening): the tweens, sequences, eases and shortcuts the game calls, ticked on the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// Only these ten eases exist here, while DOTween's Ease also has many others, such as InSine
	/// and OutBounce.
	/// </summary>
	public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, OutCirc, InBack, OutBack }

	public abstract class Tween
	{
		internal object target;
		internal float delay, duration;
		internal double elapsed;
		internal bool unscaled, started, finished, killed;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete;

		internal bool Alive => !killed && !finished;
		internal bool TargetGone => target is UnityEngine.Object o && o == null;

		internal void Step(double newElapsed)
		{
			elapsed = newElapsed;
			if (elapsed + 1e-4 < delay) return;
			if (!started) { started = true; Startup(); }
			double pos = elapsed - delay;
			bool end = pos + 1e-4 >= duration;
			Render(end ? duration : pos);
			if (end)
			{
				finished = true;
				onComplete?.Invoke();
			}
		}

		internal void Kill(bool complete)
		{
			if (!Alive) return;
			if (complete && !TargetGone) Step(delay + duration);
			killed = true;
		}

		internal virtual void Startup() { }
		internal abstract void Render(double pos);

		/// <summary>
		/// This returns a CustomYieldInstruction that keeps waiting while the tween is neither
		/// killed nor finished, whereas DOTween's WaitForCompletion returns a YieldInstruction.
		/// </summary>
		public CustomYieldInstruction WaitForCompletion() => new WaitForTween(this);

		class WaitForTween : CustomYieldInstruction
		{
			readonly Tween t;
			public WaitForTween(Tween t) { this.t = t; }
			public override bool keepWaiting => t.Alive;
		}
	}

	public abstract class Tweener : Tween
	{
		internal override void Render(double pos)
		{
			float t = duration > 0 ? (float)(pos / duration) : 1f;
			Apply(t >= 1f ? 1f : Eases.Evaluate(ease, t));
		}

		internal abstract void Apply(float e);
	}

	internal sealed class Tw<T> : Tweener
	{
		readonly DOGetter<T> get;
		readonly DOSetter<T> set;
		readonly Func<T, T, float, T> lerp;
		internal T start, end;
		internal bool hasFrom;

		public Tw(object target, DOGetter<T> get, DOSetter<T> set, T end, float duration, Func<T, T, float, T> lerp)
		{
			this.target = target; this.get = get; this.set = set; this.end = end; this.duration = duration; this.lerp = lerp;
			Tweens.Add(this);
		}

		internal override void Startup() { if (!hasFrom) start = get(); }
		internal override void Apply(float e) => set(lerp(start, end, e));
	}

	internal sealed class Punch : Tweener
	{
		readonly Transform tr;
		readonly Vector3 punch;
		readonly int vibrato;
		readonly float elasticity;
		Vector3 start;

		public Punch(Transform tr, Vector3 punch, float duration, int vibrato, float elasticity)
		{
			target = this.tr = tr; this.punch = punch; this.duration = duration; this.vibrato = Math.Max(1, vibrato); this.elasticity = Mathf.Clamp01(elasticity);
			ease = Ease.Linear;
			Tweens.Add(this);
		}

		internal override void Startup() => start = tr.localScale;

		internal override void Apply(float t)
		{
			float wave = (float)Math.Sin(Math.PI * vibrato * t) * (1f - t);
			if (wave < 0) wave *= elasticity;
			tr.localScale = t >= 1f ? start : start + punch * wave;
		}
	}

	public sealed class Sequence : Tween
	{
		readonly List<(float at, Tween t)> children = new List<(float, Tween)>();

		internal Sequence() { ease = Ease.Linear; Tweens.Add(this); }

		public Sequence Insert(float atPosition, Tween t)
		{
			Tweens.Remove(t);
			children.Add((atPosition, t));
			duration = Math.Max(duration, atPosition + t.delay + t.duration);
			return this;
		}

		public Sequence AppendInterval(float interval) { duration += interval; return this; }

		public Sequence Play() => this;

		/// <summary>
		/// Children get the raw timeline position, so a sequence's own ease has no effect here. In
		/// DOTween, SetEase on a Sequence eases its whole timeline as if it were one animation.
		/// </summary>
		internal override void Render(double pos)
		{
			foreach (var (at, t) in children)
			{
				if (!t.Alive || pos < at) continue;
				if (t.TargetGone) t.killed = true;
				else t.Step(pos - at);
			}
		}
	}

	internal static class Tweens
	{
		static readonly List<Tween> active = new List<Tween>();

		static Tweens()
		{
			// Tweens advance once per host frame, after every behaviour update and coroutine step.
			// DOTween's default update type advances them during Update instead.
			Host.LateTick += Tick;
			Host.ResetAll += () => { foreach (var t in active) t.killed = true; active.Clear(); };
		}

		internal static void Add(Tween t) => active.Add(t);
		internal static void Remove(Tween t) => active.Remove(t);

		static void Tick()
		{
			foreach (var t in active.ToArray())
			{
				if (!t.Alive) continue;
				if (t.TargetGone) { t.killed = true; continue; }
				try { t.Step(t.elapsed + (t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime)); }
				catch (Exception e) { t.killed = true; Debug.LogError(e.ToString()); }
			}
			active.RemoveAll(t => !t.Alive);
		}

		internal static int Kill(object target, bool complete)
		{
			int n = 0;
			foreach (var t in active.ToArray())
			{
				if (!t.Alive || !ReferenceEquals(t.target, target)) continue;
				t.Kill(complete);
				n++;
			}
			active.RemoveAll(t => !t.Alive);
			return n;
		}

		internal static Tweener Float(object target, DOGetter<float> get, DOSetter<float> set, float end, float duration)
			=> new Tw<float>(target, get, set, end, duration, (a, b, e) => a + (b - a) * e);

		internal static Tweener Vec2(object target, DOGetter<Vector2> get, DOSetter<Vector2> set, Vector2 end, float duration)
			=> new Tw<Vector2>(target, get, set, end, duration, (a, b, e) => a + (b - a) * e);

		internal static Tweener Vec3(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration)
			=> new Tw<Vector3>(target, get, set, end, duration, (a, b, e) => a + (b - a) * e);
	}

	internal static class Eases
	{
		const float S = 1.70158f;

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return -t * (t - 2f);
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
				case Ease.InOutCubic: { if (t < 0.5f) return 4f * t * t * t; float u = 2f * t - 2f; return 0.5f * u * u * u + 1f; }
				case Ease.OutCirc: { float u = t - 1f; return (float)Math.Sqrt(1f - u * u); }
				case Ease.InBack: return t * t * ((S + 1f) * t - S);
				case Ease.OutBack: { float u = t - 1f; return u * u * ((S + 1f) * u + S) + 1f; }
				default: return t;
			}
		}
	}

	public static class DOTween
	{
		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
			=> Tweens.Float(null, getter, setter, endValue, duration);

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
			=> Tweens.Vec2(null, getter, setter, endValue, duration);

		public static Sequence Sequence() => new Sequence();
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

		public static Tweener From(this Tweener t, float fromValue, bool setImmediately = true)
		{
			if (t is Tw<float> f)
			{
				f.start = fromValue;
				f.hasFrom = true;
				if (setImmediately) f.Apply(0f);
			}
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
			=> Tweens.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
			=> Tweens.Float(target, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration);

		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
			=> Tweens.Float(target, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration);

		public static Tweener DOFade(this AudioSource target, float endValue, float duration)
			=> Tweens.Float(target, () => target.volume, v => target.volume = v, endValue, duration);

		public static Tweener DOScale(this Transform target, float endValue, float duration)
			=> Tweens.Vec3(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration);

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
			=> Tweens.Float(target, () => target.localPosition.x, v => { var p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration);

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
			=> Tweens.Float(target, () => target.localPosition.y, v => { var p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration);

		public static Tweener DOMoveY(this Transform target, float endValue, float duration)
			=> Tweens.Float(target, () => target.position.y, v => { var p = target.position; p.y = v; target.position = p; }, endValue, duration);

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
			=> new Punch(target, punch, duration, vibrato, elasticity);

		public static int DOKill(this Component target, bool complete = false) => Tweens.Kill(target, complete);
	}

	public static class DOTweenModuleUI
	{
		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
			=> Tweens.Float(target, () => target.anchoredPosition.x, v => { var p = target.anchoredPosition; p.x = v; target.anchoredPosition = p; }, endValue, duration);

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
			=> Tweens.Float(target, () => target.anchoredPosition.y, v => { var p = target.anchoredPosition; p.y = v; target.anchoredPosition = p; }, endValue, duration);
	}
}
