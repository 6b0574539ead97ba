/*
 * Player state: a key-value data store, a list of held items with a current item, and events
 * raised when items are added or removed.
 */
using System;
using System.Collections.Generic;

namespace DORRATRO.BusinessLogic
{
	public class PlayerBase 
	{
		public IDictionary<string, object> Data
		{
			get
			{
				// Every access through Data, reads included, increments Version.
				m_version ++;
				return m_data;
			}
		}

		public string CurrentItem
		{
			get
			{
				return m_currentItem;
			}
			set
			{
				m_currentItem = value;
			}
		}

		public int Version
		{
			get
			{
				return m_version;
			}
		}

		public delegate void ItemAddedDelegate(string item, float x, float y);

		public delegate void ItemRemovedDelegate(string item);

		public event ItemAddedDelegate ItemAdded;
		
		public event ItemRemovedDelegate ItemRemoved;

		private IDictionary<string, object> m_data = new Dictionary<string, object>();

		private List<string> m_items = new List<string>();

		private string m_currentItem;

		private int m_version;

		public void AddItem(string item, float x, float y)
		{
			m_items.Add(item);
			ItemAdded?.Invoke(item, x, y);
		}

		public void RemoveItem(string item)
		{
			// Only the first matching item is removed, and ItemRemoved fires only if one was
			// found.
			if (m_items.Remove(item))
			{
				ItemRemoved?.Invoke(item);
			}
		}
	}
}
