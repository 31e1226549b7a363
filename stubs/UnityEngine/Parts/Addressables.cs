// Stand-in for Addressables and AsyncOperationHandle: loads of what the host registered complete on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus { None, Succeeded, Failed }

	internal class AsyncOp
	{
		internal string key;
		internal int frame;
		internal object result;
		internal Func<object> load;
		internal AsyncOperationStatus status;
		internal bool done, released;
		internal Action completed;

		internal void Complete()
		{
			result = load();
			status = result != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
			done = true;
			var c = completed;
			completed = null;
			c?.Invoke();
		}

		internal void OnCompleted(Action a)
		{
			if (done) a();
			else completed += a;
		}
	}

	public struct AsyncOperationHandle
	{
		internal AsyncOp op;
		internal AsyncOperationHandle(AsyncOp op) { this.op = op; }
		public bool IsValid() => op != null && !op.released;
		public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
		public object Result => op?.result;
		public string DebugName => op?.key ?? "InvalidHandle";
		public event Action<AsyncOperationHandle> Completed
		{
			add { var h = this; op.OnCompleted(() => value(h)); }
			// Removing a Completed handler does nothing in this stub, unlike Unity's Addressables,
			// where -= unsubscribes it; the same holds for the generic handle below.
			remove { }
		}
	}

	public struct AsyncOperationHandle<TObject>
	{
		internal AsyncOp op;
		internal AsyncOperationHandle(AsyncOp op) { this.op = op; }
		public bool IsValid() => op != null && !op.released;
		public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
		public TObject Result => op?.result is TObject t ? t : default;
		public string DebugName => op?.key ?? "InvalidHandle";
		public event Action<AsyncOperationHandle<TObject>> Completed
		{
			add { var h = this; op.OnCompleted(() => value(h)); }
			remove { }
		}
		public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle(h.op);
	}
}

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		internal static readonly Dictionary<string, object> keys = new Dictionary<string, object>();
		internal static readonly Dictionary<string, List<object>> labels = new Dictionary<string, List<object>>();
		private static readonly List<AsyncOp> pending = new List<AsyncOp>();

		static Addressables()
		{
			Host.LateTick += Tick;
			Host.ResetAll += () => { keys.Clear(); labels.Clear(); pending.Clear(); };
		}

		private static void Tick()
		{
			var now = pending.FindAll(op => op.frame < Engine.frameIndex);
			pending.RemoveAll(now.Contains);
			foreach (var op in now) Engine.Safe(op.Complete);
		}

		private static AsyncOp Start(object key, Func<object> load)
		{
			var op = new AsyncOp { key = key?.ToString(), load = load, frame = Engine.frameIndex };
			pending.Add(op);
			return op;
		}

		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
			new AsyncOperationHandle<TObject>(Start(key, () =>
				key != null && keys.TryGetValue(key.ToString(), out var a) && a is TObject ? a : null));

		public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback) =>
			new AsyncOperationHandle<IList<TObject>>(Start(key, () =>
			{
				if (key == null || !labels.TryGetValue(key.ToString(), out var all)) return null;
				var list = new List<TObject>();
				foreach (var a in all)
					if (a is TObject t) { list.Add(t); callback?.Invoke(t); }
				return list;
			}));

		public static void Release(AsyncOperationHandle handle)
		{
			if (!handle.IsValid()) throw new InvalidOperationException("Attempting to use an invalid operation handle");
			handle.op.released = true;
		}
		public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

		/// <summary>
		/// Here any non-null GameObject is destroyed and true returned, while Unity's
		/// ReleaseInstance is meant for instances made through Addressables.InstantiateAsync and
		/// returns false for other objects.
		/// </summary>
		public static bool ReleaseInstance(GameObject instance)
		{
			if (instance == null) return false;
			Object.Destroy(instance);
			return true;
		}
	}
}

namespace UnityEngine
{
	public static partial class Host
	{
		// the host's
		public static void RegisterAddressable(string key, object asset) => AddressableAssets.Addressables.keys[key] = asset;

		// the host's
		public static void RegisterAddressableLabel(string label, object asset)
		{
			var labels = AddressableAssets.Addressables.labels;
			if (!labels.TryGetValue(label, out var list)) labels[label] = list = new List<object>();
			list.Add(asset);
		}
	}
}
