// Stand-in for UnityEngine.Pool.ObjectPool<T>: the game only creates one, so only the constructor is here.
using System;

namespace UnityEngine.Pool
{
	public class ObjectPool<T> where T : class
	{
		public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
			Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
		{
		}
	}
}
