/*
 * Declares the database's enums for access mode, column type, sort order and restriction, and a
 * least-recently-used cache keyed by int. The cache pairs a linked list, ordered most recently
 * used first, with a dictionary from key to list node, so lookup, promotion and eviction need no
 * search.
 */
using System.Collections.Generic;
namespace ni.db {
public enum DatabaseMode
{
	ReadWrite,
	ReadOnly,
}

public enum ColumnType
{
	Int,
	String,
	Double,
	DateTime,
	BLOB,
}

public enum SortOrder
{
	Asc,
	Desc,
}

public enum Restriction
{
	Equal,
}
}

namespace ni.algo.cache {
/// <summary>
/// Holds at most size objects by int key, dropping the least recently used.
/// </summary>
public class ObjectCache
{
	private int mySize;
	private LinkedList<KeyValuePair<int, object>> myOrder = new LinkedList<KeyValuePair<int, object>> ();
	private Dictionary<int, LinkedListNode<KeyValuePair<int, object>>> myNodes = new Dictionary<int, LinkedListNode<KeyValuePair<int, object>>> ();

	public ObjectCache (int size) {
		mySize = size;
	}

	public object TryKey (int key) {
		LinkedListNode<KeyValuePair<int, object>> node;
		if (!myNodes.TryGetValue (key, out node)) {
			return null;
		}
		myOrder.Remove (node);
		myOrder.AddFirst (node);
		return node.Value.Value;
	}

	public void CacheObject (int key, object value) {
		LinkedListNode<KeyValuePair<int, object>> node;
		if (myNodes.TryGetValue (key, out node)) {
			myOrder.Remove (node);
		}
		myNodes[key] = myOrder.AddFirst (new KeyValuePair<int, object> (key, value));
		// With size 2 holding [2,1] (front first), caching 3 gives [3,2,1], and then key 1, the
		// least recently used, is dropped.
		if (myOrder.Count > mySize) {
			myNodes.Remove (myOrder.Last.Value.Key);
			myOrder.RemoveLast ();
		}
	}
}}
