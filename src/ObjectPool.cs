/*
 * A bounded pool of ISession objects kept in a free list and an in-use list. Get takes a random
 * free item and calls Reset on it. When nothing is free, Get builds a new item with the factory
 * and calls Init, provided the total stays below maxSize; otherwise it returns null. Free and
 * FreeAll move items back without resetting them.
 */
using UnityEngine;

using System.Collections.Generic;

public class ObjectPool<T> where T : class, ISession, new()
{
	public delegate T dReturnClass();

	public List<T> items
	{ get { return m_stackUsed; }  }

	private List<T> m_stackFree;
	private List<T> m_stackUsed;
	private dReturnClass m_CreateAction = null;
	private int m_maxSize = 1;
	
	public ObjectPool(int maxSize, dReturnClass CreateAction = null)
	{
		m_maxSize = maxSize;
		m_stackFree = new List<T>();
		m_stackUsed = new List<T>();
		m_CreateAction = CreateAction;
	}

	// returns a pooled object that has been automatically reset
	public T Get()
	{
		// Use available item
		if (m_stackFree.Count > 0)
		{
			int index = Random.Range(0, m_stackFree.Count);

			T item = m_stackFree[index];
			
			m_stackFree.RemoveAt(index);
			m_stackUsed.Add(item);

			item.Reset();
			return item;
		}
		else
		{
			// Without a factory the pool never grows, so Get returns null once free items run out.
			if ((m_stackFree.Count + m_stackUsed.Count) < m_maxSize && m_CreateAction != null)
			{
				T item = m_CreateAction();
				item.Init();
				m_stackUsed.Add(item);
				return item;
			}
		}

		return null;
	}
		
	public void Free(T item)
	{
		if (m_stackUsed.Contains (item))
		{
			m_stackUsed.Remove(item);
			m_stackFree.Add(item);
		}
	}	
	
	public void FreeAll()
	{
		if (m_stackUsed.Count > 0)
		{
			int max = m_stackUsed.Count;
			for (int j = 0; j < max; j++)
			{
				T item = m_stackUsed[0];
				m_stackUsed.Remove(item);
				m_stackFree.Add(item);
			}
		}
	}		
}
