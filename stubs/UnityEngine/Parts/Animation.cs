// Stand-in for Animator, AnimationClip and AnimationCurve: clips are timers that end in one animation event.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; internal set; }
		internal string eventName;
	}

	public class Animator : Behaviour
	{
		private static readonly List<Animator> s_Playing = new List<Animator>();
		[SerializeField] private AnimationClip _entry;
		[SerializeField] private List<string> _triggers = new List<string>();
		[SerializeField] private List<AnimationClip> _triggerClips = new List<AnimationClip>();
		private AnimationClip _current;
		private float _clipTime;

		static Animator()
		{
			Host.LateTick += Tick;
			Host.ResetAll += s_Playing.Clear;
		}

		internal void Configure(AnimationClip entry, Dictionary<string, AnimationClip> triggerClips)
		{
			_entry = entry;
			_triggers.Clear();
			_triggerClips.Clear();
			if (triggerClips != null)
				foreach (var kv in triggerClips) { _triggers.Add(kv.Key); _triggerClips.Add(kv.Value); }
			if (isActiveAndEnabled) PlayClip(_entry);
		}

		private void PlayClip(AnimationClip clip)
		{
			_current = clip;
			_clipTime = 0f;
			if (clip != null && !s_Playing.Contains(this)) s_Playing.Add(this);
		}

		internal override void EngineEnable()
		{
			base.EngineEnable();
			PlayClip(_entry);
		}

		/// <summary>
		/// A matching trigger starts its clip at once here, unlike Unity, where a trigger is a
		/// parameter that state-machine transitions consume.
		/// </summary>
		public void SetTrigger(string name)
		{
			int i = _triggers.IndexOf(name);
			if (i >= 0) PlayClip(_triggerClips[i]);
		}

		/// <summary>
		/// An empty body that ignores both arguments, unlike Unity, which sets the named bool
		/// parameter.
		/// </summary>
		public void SetBool(string name, bool value) { }

		private static void Tick()
		{
			foreach (var a in s_Playing.ToArray())
			{
				if (a == null || a._current == null) { s_Playing.Remove(a); continue; }
				if (!a.isActiveAndEnabled) continue;
				a._clipTime += Time.deltaTime;
				if (a._clipTime < a._current.length - 1e-4f) continue;
				var clip = a._current;
				a._current = null;
				s_Playing.Remove(a);
				if (!string.IsNullOrEmpty(clip.eventName)) a.gameObject.SendMessage(clip.eventName);
			}
		}
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] private Keyframe[] m_Keys;
		public AnimationCurve() : this(new Keyframe[0]) { }
		public AnimationCurve(params Keyframe[] keys) { m_Keys = keys ?? new Keyframe[0]; }

		/// <summary>
		/// Keys are joined by straight lines here, unlike Unity, which interpolates with each key's
		/// tangents.
		/// </summary>
		public float Evaluate(float time)
		{
			if (m_Keys.Length == 0) return 0f;
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			for (int i = 1; i < m_Keys.Length; i++)
			{
				if (time > m_Keys[i].time) continue;
				Keyframe a = m_Keys[i - 1], b = m_Keys[i];
				return b.time == a.time ? b.value : a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
			}
			return m_Keys[m_Keys.Length - 1].value;
		}
	}

	public static partial class Host
	{
		// the host's
		public static AnimationClip Clip(string name, float length, string eventName = null) =>
			new AnimationClip { name = name, length = length, eventName = eventName };

		// the host's
		public static void SetAnimatorClips(Animator animator, AnimationClip entry, Dictionary<string, AnimationClip> triggerClips) =>
			animator.Configure(entry, triggerClips);
	}
}
