// Stand-in for UnityEngine.Events (UnityAction, UnityEvent) with the host's persistent listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	internal class PersistentCall
	{
		[SerializeField] internal Object target;
		[SerializeField] internal object call;

		internal Delegate Resolve()
		{
			var d = (Delegate)call;
			if (target is null || d.Method.IsStatic || ReferenceEquals(d.Target, target)) return d;
			return Delegate.CreateDelegate(d.GetType(), target, d.Method);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] internal List<Delegate> m_Calls = new List<Delegate>();

		internal void AddPersistent(Delegate call) =>
			m_PersistentCalls.Add(new PersistentCall { target = call.Target as Object, call = call });

		internal List<Delegate> Snapshot()
		{
			var list = new List<Delegate>();
			foreach (var p in m_PersistentCalls) list.Add(p.Resolve());
			if (m_Calls != null) list.AddRange(m_Calls);
			return list;
		}

		public void RemoveAllListeners() => m_Calls?.Clear();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => (m_Calls ??= new List<Delegate>()).Add(call);
		public void RemoveListener(UnityAction call) => m_Calls?.Remove(call);
		public void Invoke() { foreach (var d in Snapshot()) ((UnityAction)d)(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => (m_Calls ??= new List<Delegate>()).Add(call);
		public void RemoveListener(UnityAction<T0> call) => m_Calls?.Remove(call);
		public void Invoke(T0 arg0) { foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
	}
}

namespace UnityEngine
{
	public static partial class Host
	{
		// the host's
		public static void AddPersistentListener(Events.UnityEvent e, Events.UnityAction call) => e.AddPersistent(call);
		// the host's
		public static void AddPersistentListener<T>(Events.UnityEvent<T> e, Events.UnityAction<T> call) => e.AddPersistent(call);
	}
}
