using System;
using System.Collections.Generic;
using UnityEngine;
using ni.game.based;
using ni.utils.str;
using Gameplay;
namespace ni.ai.b3 {
public enum NodeResult
{
	Running,
	Success,
	Failure,
}

public class Blackboard
{
}

/// <summary>
/// A behaviour tree node.
/// </summary>
public class Node
{
	public readonly string name;

	public Node (string name) {
		this.name = name;
	}

	public virtual NodeResult doJob (GameObjectContext context, Blackboard blackboard, NodeResult status = NodeResult.Running) {
		return status;
	}
}}

namespace ni.game.based {
public static class GameTime
{
	/// <summary>
	/// The game time in seconds: the engine's frame time.
	/// </summary>
	public static float C () {
		return Time.time;
	}
}}

namespace ni.game.logic {
public static class SystemStrings
{
	public static readonly Str str_bagResult = Str.create ("bagResult");
}}

namespace ni.game.logic.workqueue {
/// <summary>
/// One actor's part in a work request: how the work ends for it.
/// </summary>
public class ActorData
{
	public Str myResult;
}

/// <summary>
/// A work request: the entity to work on and, for each role, its actor entries.
/// </summary>
public class AddEntityToQueueEvent : ni.events.AbstractEvent
{
	public readonly GameObjectContext myEntity;
	public readonly Dictionary<Str, List<ActorData>> myActors = new Dictionary<Str, List<ActorData>> ();

	public AddEntityToQueueEvent (GameObjectContext entity) {
		myEntity = entity;
	}

	public ActorData addActor (Str role, Str result) {
		List<ActorData> actors;
		if (!myActors.TryGetValue (role, out actors)) {
			actors = new List<ActorData> ();
			myActors.Add (role, actors);
		}
		ActorData actor = new ActorData { myResult = result };
		actors.Add (actor);
		return actor;
	}

	public ActorData getActorData (Str role, int i) {
		return myActors[role][i];
	}
}

/// <summary>
/// A worker's base: the base's entity and the point of it the worker goes to.
/// </summary>
public class WorkerBaseFeature : GameFeature
{
	public GameObjectContext myWorkerBaseEntity;
	public string myDot;
}

/// <summary>
/// Per role: the places waiting for a worker (one for each actor entry of a request), the free
/// workers and the workers at their base.
/// </summary>
public static class UnitWorkQueue
{
	private static readonly Dictionary<Str, Queue<AddEntityToQueueEvent>> myPlaces = new Dictionary<Str, Queue<AddEntityToQueueEvent>> ();
	private static readonly Dictionary<Str, HashSet<GameObjectContext>> myFreeWorkers = new Dictionary<Str, HashSet<GameObjectContext>> ();
	private static readonly Dictionary<Str, HashSet<GameObjectContext>> myWorkersAtBase = new Dictionary<Str, HashSet<GameObjectContext>> ();

	private static T get<T> (Dictionary<Str, T> byRole, Str role) where T : new () {
		T value;
		if (!byRole.TryGetValue (role, out value)) {
			value = new T ();
			byRole.Add (role, value);
		}
		return value;
	}

	/// <summary>
	/// Hears the requests fired on the event router.
	/// </summary>
	public static void addEntityToQueue (AddEntityToQueueEvent request) {
		foreach (KeyValuePair<Str, List<ActorData>> actors in request.myActors) {
			foreach (ActorData actor in actors.Value) {
				get (myPlaces, actors.Key).Enqueue (request);
			}
		}
	}

	public static bool isThereWork (Str role) {
		return get (myPlaces, role).Count > 0;
	}

	public static void freeWorker (Str role, GameObjectContext worker) {
		get (myFreeWorkers, role).Add (worker);
	}

	public static bool acceptWork (Str role, GameObjectContext worker) {
		if (!get (myFreeWorkers, role).Contains (worker) || !isThereWork (role)) {
			return false;
		}
		WorkerFeature workerFeature = worker.a<WorkerFeature> (WorkerFeature.index);
		workerFeature.myWorkRequest = get (myPlaces, role).Dequeue ();
		workerFeature.myIsCancelled = false;
		get (myFreeWorkers, role).Remove (worker);
		get (myWorkersAtBase, role).Remove (worker);
		return true;
	}

	public static void parkWorkerAtBase (GameObjectContext worker) {
		get (myWorkersAtBase, worker.a<l> (l.index).myGameObjectDescriptor.getRole ()).Add (worker);
	}

	public static HashSet<GameObjectContext> getWorkersAtBaseSet (Str role) {
		return get (myWorkersAtBase, role);
	}
}}

namespace ni.game.units {
public static class UnitsManager
{
	/// <summary>
	/// Sends the character to the base's position, which stands for the dot.
	/// </summary>
	public static void sendCharacterToBase (GameObjectContext character, GameObjectContext baseEntity, Str dot) {
		character.a<o> (o.index).follow (character.a<ObjectTransform> (ObjectTransform.index), baseEntity.a<ObjectTransform> (ObjectTransform.index).GetPositionVector ());
	}
}}

namespace Gameplay {
public delegate float SpeedCoefficient ();

public class GameObjectDescriptor
{
	private readonly Str myRole;

	public GameObjectDescriptor (Str role) {
		myRole = role;
	}

	public Str getRole () {
		return myRole;
	}
}

/// <summary>
/// The descriptor feature.
/// </summary>
public class l : GameFeature
{
	public static readonly int index = ComponentIndexer.A (typeof (l)).A ();

	public GameObjectDescriptor myGameObjectDescriptor;
}

/// <summary>
/// The follow feature: moves the unit toward its goal at mySpeed units a second of game time.
/// </summary>
public class o : GameFeature
{
	public static readonly int index = ComponentIndexer.A (typeof (o)).A ();

	public bool isFollowing;
	public float mySpeed = 10;
	private ObjectTransform myTransform;
	private Vector3 myGoal;
	private float myLastTime;

	public void follow (ObjectTransform transform, Vector3 goal) {
		myTransform = transform;
		myGoal = goal;
		myLastTime = GameTime.C ();
		isFollowing = true;
	}

	/// <summary>
	/// Clears isFollowing on arrival.
	/// </summary>
	public override void Update () {
		if (!isFollowing || (myTransform == null)) {
			return;
		}
		float now = GameTime.C ();
		float step = mySpeed * (now - myLastTime);
		myLastTime = now;
		float dx = myGoal.x - myTransform.x;
		float dy = myGoal.y - myTransform.y;
		float distance = (float)Math.Sqrt (dx * dx + dy * dy);
		if (distance <= step) {
			myTransform.SetPositionXY (myGoal.x, myGoal.y);
			isFollowing = false;
		} else {
			myTransform.SetPositionXY (myTransform.x + dx * step / distance, myTransform.y + dy * step / distance);
		}
	}
}}
