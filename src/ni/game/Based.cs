using System;
using System.Collections.Generic;
using Gameplay;
namespace ni.game.based {
/// <summary>
/// The base of an entity's features.
/// </summary>
public class GameFeature
{
	public virtual void Reset () {
	}
	public virtual void ResetState () {
	}
	public virtual void Initialize () {
	}
	public virtual void Update () {
	}
	public virtual void ClearTweens () {
	}
	public virtual void serialize (ni.serialization.JsonSerializer serializer) {
	}
	public virtual void unSerialize (ni.serialization.JsonSerializer serializer) {
	}
}

/// <summary>
/// An entity: its features, each in the slot of its type.
/// </summary>
public class GameObjectContext
{
	public readonly Dictionary<int, GameFeature> myFeatures = new Dictionary<int, GameFeature> ();

	public T a<T> (int index) where T : GameFeature {
		GameFeature feature;
		myFeatures.TryGetValue (index, out feature);
		return (T)feature;
	}

	public void addFeature (GameFeature feature) {
		myFeatures[ComponentIndexer.A (feature.GetType ()).A ()] = feature;
	}

	/// <summary>
	/// Makes the entity's engine object and hands it to the features that keep it.
	/// </summary>
	public BaseObject createBaseObject () {
		BaseObject baseObject = new BaseObject (this);
		ObjectTransform transform = a<ObjectTransform> (ObjectTransform.index);
		if (transform != null) {
			transform.SetBaseObject (baseObject);
		}
		ObjectLink link = a<ObjectLink> (ObjectLink.index);
		if (link != null) {
			link.myBaseObject = baseObject;
		}
		return baseObject;
	}
}

/// <summary>
/// An entity's engine object. The engine calls Update once a frame.
/// </summary>
public class BaseObject : UnityEngine.MonoBehaviour
{
	private GameObjectContext myEntity;

	public BaseObject (GameObjectContext entity) {
		myEntity = entity;
	}

	public GameObjectContext getEntity () {
		return myEntity;
	}

	/// <summary>
	/// Runs the features while the entity's ObjectLink says so, then puts the transform on this
	/// object.
	/// </summary>
	public void Update () {
		ObjectLink link = myEntity.a<ObjectLink> (ObjectLink.index);
		if ((link != null) && link.myIsUpdate) {
			foreach (GameFeature feature in myEntity.myFeatures.Values) {
				feature.Update ();
			}
		}
		ObjectTransform transform = myEntity.a<ObjectTransform> (ObjectTransform.index);
		if ((transform != null) && transform.AutoUpdate) {
			transform.ApplyTransform ();
		}
	}
}

/// <summary>
/// Gives each feature type a slot of its own.
/// </summary>
public static class ComponentIndexer
{
	public class Entry
	{
		private int mySlot;

		public Entry (int slot) {
			mySlot = slot;
		}

		public int A () {
			return mySlot;
		}
	}

	private static readonly Dictionary<Type, Entry> myEntries = new Dictionary<Type, Entry> ();

	public static Entry A (Type type) {
		lock (myEntries) {
			Entry entry;
			if (!myEntries.TryGetValue (type, out entry)) {
				entry = new Entry (myEntries.Count);
				myEntries.Add (type, entry);
			}
			return entry;
		}
	}
}

public class N : GameFeature
{
	public static readonly int index = ComponentIndexer.A (typeof (N)).A ();
}

public static class DeviceInfo
{
	/// <summary>
	/// The screen's density against a 160 dpi one.
	/// </summary>
	public static float aP () {
		return UnityEngine.Screen.dpi / 160;
	}
}

public class LevelObject
{
	private static LevelObject myLevelObject;

	public static LevelObject getLevelObject () {
		return myLevelObject;
	}

	public static void setLevelObject (LevelObject level) {
		myLevelObject = level;
	}
}

/// <summary>
/// A level that keeps its decor objects in ObjectTransform.myDecorComparator order.
/// </summary>
public class EELevelObject : LevelObject
{
	public readonly List<GameObjectContext> myDecorObjects = new List<GameObjectContext> ();

	public void changeIsDecorFlag (ObjectTransform transform) {
		GameObjectContext entity = transform.GetBaseObject ().getEntity ();
		myDecorObjects.Remove (entity);
		if (transform.IsDecor ()) {
			int at = myDecorObjects.BinarySearch (entity, ObjectTransform.myDecorComparator);
			myDecorObjects.Insert ((at < 0) ? ~at : at, entity);
		}
	}
}
}
