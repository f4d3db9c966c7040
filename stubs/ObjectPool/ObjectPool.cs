// Stand-in for the free ObjectPool script (ObjectPool + ObjectPoolExtensions), plus the game's
// own addition ObjectPool.IsARecycled. Pools keep inactive copies of a prefab under a hidden
// object; Spawn takes one (or instantiates when the pool is empty) and activates it, Recycle
// deactivates it and puts it back. Objects not spawned from a pool are destroyed by Recycle.
using System.Collections.Generic;
using UnityEngine;

public sealed class ObjectPool : MonoBehaviour
{
	private static ObjectPool _instance;
	private static readonly Dictionary<GameObject, List<GameObject>> _pooled = new Dictionary<GameObject, List<GameObject>>(ReferenceEqualityComparer.Instance);
	private static readonly Dictionary<GameObject, GameObject> _spawned = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);

	public static ObjectPool instance
	{
		get
		{
			if (_instance == null)
			{
				// A new holder (first use, or the old one was destroyed) starts with empty pools.
				_pooled.Clear();
				_spawned.Clear();
				GameObject obj = new GameObject("ObjectPool");
				obj.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(obj);
				_instance = obj.AddComponent<ObjectPool>();
			}
			return _instance;
		}
	}

	/// <summary>True if the object sits in a pool, recycled and not spawned.</summary>
	public static bool IsARecycled(GameObject obj)
	{
		if (_instance == null || obj == null) return false;
		foreach (List<GameObject> list in _pooled.Values)
		{
			if (list.Contains(obj)) return true;
		}
		return false;
	}

	public static void CreatePool(GameObject prefab, int initialPoolSize)
	{
		_EnsureInstance();
		if (prefab == null || _pooled.ContainsKey(prefab)) return;
		var list = new List<GameObject>();
		_pooled.Add(prefab, list);
		for (int i = 0; i < initialPoolSize; i++)
		{
			GameObject obj = Instantiate(prefab);
			obj.transform.parent = instance.transform;
			obj.SetActive(false);
			list.Add(obj);
		}
	}

	public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
	{
		_EnsureInstance();
		List<GameObject> list;
		if (!_pooled.TryGetValue(prefab, out list))
		{
			// No pool: a plain copy that Recycle will destroy.
			GameObject plain = Instantiate(prefab, position, rotation);
			plain.transform.parent = parent;
			return plain;
		}
		GameObject obj = null;
		while (list.Count > 0 && obj == null)
		{
			obj = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		}
		if (obj == null)
		{
			obj = Instantiate(prefab);
		}
		obj.transform.parent = parent;
		obj.transform.localPosition = position;
		obj.transform.localRotation = rotation;
		_spawned[obj] = prefab;
		obj.SetActive(true);
		return obj;
	}

	public static void Recycle(GameObject obj)
	{
		if (obj == null) return;
		_EnsureInstance();
		GameObject prefab;
		if (_spawned.TryGetValue(obj, out prefab))
		{
			_spawned.Remove(obj);
			_pooled[prefab].Add(obj);
			obj.transform.parent = instance.transform;
			obj.SetActive(false);
		}
		else
		{
			Destroy(obj);
		}
	}

	public static void RecycleAll(GameObject prefab)
	{
		foreach (GameObject obj in GetSpawned(prefab, null))
		{
			Recycle(obj);
		}
	}

	public static int CountSpawned(GameObject prefab)
	{
		return GetSpawned(prefab, null).Count;
	}

	/// <summary>The live objects spawned from the prefab's pool.</summary>
	public static List<GameObject> GetSpawned(GameObject prefab, List<GameObject> list)
	{
		if (list == null) list = new List<GameObject>();
		_EnsureInstance();
		var gone = new List<GameObject>();
		foreach (KeyValuePair<GameObject, GameObject> kv in _spawned)
		{
			// Copies destroyed outside the pool (e.g. by a scene load) are dropped from the table.
			if (kv.Key == null) gone.Add(kv.Key);
			else if (ReferenceEquals(kv.Value, prefab)) list.Add(kv.Key);
		}
		foreach (GameObject obj in gone) _spawned.Remove(obj);
		return list;
	}

	/// <summary>Recycles every spawned copy, then destroys all the pooled copies.</summary>
	public static void DestroyAll(GameObject prefab)
	{
		RecycleAll(prefab);
		List<GameObject> list;
		if (_pooled.TryGetValue(prefab, out list))
		{
			foreach (GameObject obj in list)
			{
				if (obj != null) Destroy(obj);
			}
			list.Clear();
		}
	}

	// Makes the holder object if needed (which empties the tables when the old one has gone).
	private static void _EnsureInstance()
	{
		if (_instance == null) { ObjectPool unused = instance; }
	}
}

public static class ObjectPoolExtensions
{
	public static void CreatePool<T>(this T prefab) where T : Component { ObjectPool.CreatePool(prefab.gameObject, 0); }
	public static void CreatePool<T>(this T prefab, int initialPoolSize) where T : Component { ObjectPool.CreatePool(prefab.gameObject, initialPoolSize); }
	public static void CreatePool(this GameObject prefab) { ObjectPool.CreatePool(prefab, 0); }
	public static void CreatePool(this GameObject prefab, int initialPoolSize) { ObjectPool.CreatePool(prefab, initialPoolSize); }

	public static T Spawn<T>(this T prefab) where T : Component { return Spawn(prefab, Vector3.zero, Quaternion.identity); }
	public static T Spawn<T>(this T prefab, Vector3 position) where T : Component { return Spawn(prefab, position, Quaternion.identity); }
	public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : Component
	{
		return ObjectPool.Spawn(prefab.gameObject, null, position, rotation).GetComponent<T>();
	}
	public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation) { return ObjectPool.Spawn(prefab, null, position, rotation); }

	public static void Recycle<T>(this T obj) where T : Component { ObjectPool.Recycle(obj.gameObject); }
	public static void Recycle(this GameObject obj) { ObjectPool.Recycle(obj); }

	public static void RecycleAll<T>(this T prefab) where T : Component { ObjectPool.RecycleAll(prefab.gameObject); }
	public static void RecycleAll(this GameObject prefab) { ObjectPool.RecycleAll(prefab); }

	public static int CountSpawned<T>(this T prefab) where T : Component { return ObjectPool.CountSpawned(prefab.gameObject); }
	public static int CountSpawned(this GameObject prefab) { return ObjectPool.CountSpawned(prefab); }

	public static List<GameObject> GetSpawned(this GameObject prefab) { return ObjectPool.GetSpawned(prefab, null); }
	public static List<T> GetSpawned<T>(this T prefab) where T : Component
	{
		var list = new List<T>();
		foreach (GameObject obj in ObjectPool.GetSpawned(prefab.gameObject, null))
		{
			list.Add(obj.GetComponent<T>());
		}
		return list;
	}

	/// <summary>The game's addition, in extension form: ObjectPool.IsARecycled.</summary>
	public static bool IsARecycled(this GameObject obj) { return ObjectPool.IsARecycled(obj); }

	public static void DestroyAll(this GameObject prefab) { ObjectPool.DestroyAll(prefab); }
}
