// Replacement for the outside framework: a linked list whose links are held by the items themselves (IntrusiveListNode, global) and the list (DALTETEC.Core).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IntrusiveListNode<T> : MonoBehaviour where T : IntrusiveListNode<T>
{
	public T next;
	public T prev;
	internal DALTETEC.Core.IntrusiveList<T> list;
}

namespace DALTETEC.Core
{
	public class IntrusiveList<T> : IEnumerable<T> where T : IntrusiveListNode<T>
	{
		protected T head;
		protected T tail;

		public T Head
		{
			get { return head; }
		}

		public void Add(T item)
		{
			if (Contains(item))
				return;
			item.list = this;
			item.next = null;
			item.prev = tail;
			if (null == (object)tail)
				head = item;
			else
				tail.next = item;
			tail = item;
		}

		public void Remove(T item)
		{
			if (!Contains(item))
				return;
			if (null == (object)item.prev)
				head = item.next;
			else
				item.prev.next = item.next;
			if (null == (object)item.next)
				tail = item.prev;
			else
				item.next.prev = item.prev;
			item.next = null;
			item.prev = null;
			item.list = null;
		}

		// A copied node (Instantiate) keeps the links of its original, so membership is checked on the links too.
		protected bool Contains(T item)
		{
			if (null == (object)item || item.list != this)
				return false;
			if (null == (object)item.prev)
				return ReferenceEquals(head, item);
			return ReferenceEquals(item.prev.next, item);
		}

		// The current item may be removed while iterating.
		public IEnumerator<T> GetEnumerator()
		{
			T node = head;
			while (null != (object)node)
			{
				T following = node.next;
				yield return node;
				node = Contains(node) ? node.next : following;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
