/*
 * Keeps a static map from each prefab to a fixed set of instances that are created up front and
 * kept across scene loads. GetFromCache builds a cache of ten instances on the first request for a
 * prefab and then hands them out in turn. Instances are never marked as in use, so after a full
 * cycle the same object is returned again.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabPool
{
	private class PrefabCache
	{
		private int index;
		private Object[] cache;

		private string name;

        public PrefabCache(Object prefab, int size)
        {
            cache = new Object[size];
            for (int i = 0; i < size; i++)
            {
                Object obj = Object.Instantiate(prefab);
                cache[i] = obj;
                Object.DontDestroyOnLoad(obj);
            }

            name = prefab.name;
        }

		public Object Next()
		{
			int length = cache.Length;
			int checkedCount = 0;

			Object next = null;
			// Skips destroyed entries, which compare equal to null. For example, with size 3 and
			// index 2, this returns cache[2] and wraps index to 0.
			while(checkedCount < length && next == null)
			{
				next = cache[index];
				index = (index + 1) % length;
				checkedCount++;
			}

			if(next == null)
			{
				Debug.LogError("PrefabCache - unable to find a cached instance of " + name + ".  Make sure they didn't all get Destroyed.");
			}

			return next;
		}
	}

    private const int DEFAULT_CACHE_SIZE = 10;
	private static Dictionary<Object, PrefabCache> pool = new Dictionary<Object, PrefabCache>();
    
	public static void PopulateCache(Object prefab, int size = DEFAULT_CACHE_SIZE)
	{
		// Replaces any cache already held for this prefab.
		pool[prefab] = new PrefabCache(prefab, size);
	}

	public static Object GetFromCache(Object prefab)
	{
		if(!pool.ContainsKey(prefab))
		{
            PopulateCache(prefab, DEFAULT_CACHE_SIZE);
		}
		
		return pool[prefab].Next();
	}
}
