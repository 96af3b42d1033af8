/*
 * Reuses components of type T. GetObject pops an idle object or, when the stack is empty, calls
 * the creation delegate, then tracks the object in a used list until it is recycled. Idle objects
 * are deactivated and parented under a per-pool transform, which sits under a root created by the
 * first pool built. GetObject returns the object still inactive, so the caller activates and
 * places it.
 */
using System.Collections.Generic;
using UnityEngine;
using pellavel;
using pellavel.unity;

namespace rpg
{
	public class ObjectsPool<T> where T : Component
	{
		public delegate T CreatePoolObject();
		
		#region Members
		
		Stack<T> m_pool;
		List<T> m_used;
		CreatePoolObject m_createDelegate;
		Transform m_root;
		
		static Transform m_poolsRoot;
		
		#endregion
		
		#region Init / Deinit
		
		/// <summary>
		/// Special object pool to optimize T-components. Requires creation delegate which is called to
		/// create new objects when necessary.
		/// </summary>		
		public ObjectsPool(string poolName, int initialPoolSize, CreatePoolObject createDelegate)
		{
			m_pool = new Stack<T>(initialPoolSize);
			m_used = new List<T>(initialPoolSize);			
			m_createDelegate = createDelegate;

			if (!m_poolsRoot)
			{
				m_poolsRoot = new GameObject("@Pools").transform;
			}

			m_root = new GameObject(poolName).transform;
			m_root.transform.SetParent(m_poolsRoot.transform);

			for (int i = 0; i < initialPoolSize; ++i)
			{
				m_pool.Push(CreateObject());
			}
		}

		~ObjectsPool()
		{
			// destroy all remaining game objects
			foreach(var o in m_pool)
			{
				ObjectHelper.Destroy(o);
			}

			foreach(var o in m_used)
			{
				ObjectHelper.Destroy(o);
			}
		}
		
		#endregion
		
		#region API
		
		public T GetObject()
		{
			T obj = null;

			if (m_pool.Count > 0)
			{
				obj = m_pool.Pop();
			}
			else
			{
				obj = CreateObject();
			}

			m_used.Add(obj);

			return obj;
		}
		
		public void RecycleObject(T obj)
		{
			if (!obj)
			{
				return;
			}

			// IndexOf scans the used list linearly; objects this pool did not hand out are
			// ignored.
			int index = m_used.IndexOf(obj);
			if (index == -1)
			{
				return;
			}

			RecycleByIndex(index);
		}
		
		public void RecycleAll()
		{
			// Recycles index 0 once per tracked object, so each pass removes whatever is first at
			// that moment, whatever order the removal leaves behind.
			for (int i = m_used.Count - 1; i >= 0 ; --i)
			{
				RecycleByIndex(0);
			}
		}

		#endregion

		#region Utils

		void RecycleByIndex(int index)
		{
			if (index < 0 || index >= m_used.Count)
			{
				return;
			}
			
			var obj = m_used[index];			
			
			obj.gameObject.SetActive(false);
			obj.transform.SetParent(m_root);			
			// Scale is reset so the next user of the object starts from unit scale.
			obj.transform.localScale = Vector3.one;			
			
			pellavel.utils.Array.UnstableRemoveAt(m_used, index);			
			m_pool.Push(obj);
		}
		
		T CreateObject()
		{
			// The delegate must return a live component; CreateObject dereferences it right away.
			var obj = m_createDelegate();
			
			obj.gameObject.SetActive(false);
			obj.transform.SetParent(m_root);
			
			return obj;
		}
		#endregion
	}
}
