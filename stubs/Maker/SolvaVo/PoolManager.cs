// Stands in for the maker's SolvaVo.Collections PoolManager (pools of prefab copies).
using System.Collections.Generic;
using UnityEngine;

namespace SolvaVo.Collections
{
	public static class PoolManager
	{
		static Dictionary<GameObject, Stack<GameObject>> pools_ = new Dictionary<GameObject, Stack<GameObject>>();
		static Dictionary<GameObject, GameObject> prefabs_ = new Dictionary<GameObject, GameObject>();

		/// <summary>
		/// A released copy of _prefab activated again, or a new copy.
		/// </summary>
		public static GameObject SpawnObject(GameObject _prefab)
		{
			Stack<GameObject> pool;
			if (pools_.TryGetValue(_prefab, out pool))
			{
				while (pool.Count > 0)
				{
					GameObject pooled = pool.Pop();
					// A copy destroyed with its scene is dropped.
					if (pooled != null)
					{
						pooled.SetActive(true);
						return pooled;
					}
				}
			}
			GameObject go = Object.Instantiate(_prefab);
			prefabs_[go] = _prefab;
			return go;
		}

		public static void ReleaseObject(GameObject _go)
		{
			_go.SetActive(false);
			GameObject prefab = prefabs_[_go];
			Stack<GameObject> pool;
			if (!pools_.TryGetValue(prefab, out pool))
			{
				pool = new Stack<GameObject>();
				pools_[prefab] = pool;
			}
			pool.Push(_go);
		}
	}
}
