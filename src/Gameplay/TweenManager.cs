/*
 * Keeps an entity's tweens in two groups: unnamed tweens in a list and named tweens in a TweenTree
 * ordered by TweenNameComparer. Adding a named tween under a name already present finishes and
 * destroys the earlier one. Name lookups pass one shared placeholder tween whose only working
 * members are SetName and GetName. ClearTweens finishes and destroys both groups with callbacks
 * suppressed. The file also declares the worker state read by the behaviour nodes, an event
 * carrying a worker name, and a feature linking to a BaseObject.
 */
using System.Collections;
using System.Collections.Generic;
using ni.game.based;
using ni.utils.str;
using A;
using Behaviours;
using Transforms;
using b;
namespace Gameplay {
public class TweenManager : GameFeature
{
	public static readonly int index = ComponentIndexer.A(typeof(TweenManager)).A();

	private class TweenNameComparer : IComparer
	{
		public int Compare (object first, object second) {
			Str firstName = ((Tween)first).GetName ();
			Str secondName = ((Tween)second).GetName ();
			// Null names sort after all named tweens, and two nulls compare equal.
			if ((firstName == null) && (secondName == null)) {
				return 0;
			}
			if (firstName == null) {
				return 1;
			}
			if (secondName == null) {
				return -1;
			}
			return firstName.CompareTo (secondName);
		}
	}

	/// <summary>
	/// Lets a bare name serve as a search key for the name-ordered tree; every other member is an
	/// empty stub.
	/// </summary>
	private class TweenNameSearcher : Tween
	{
		private Str myName;

		public Tween Chain (bool chained) {
			return null;
		}

		public bool IsPlaying () {
			return false;
		}

		public void Seek (float time) {
		}

		public void SetCallback (TweenCallback callback) {
		}

		public Tween Then (float duration, object target, TweenEaseType easeType, TweenLoopType loopType) {
			return null;
		}

		public void destroy (bool suppressCompletedDelegate = false) {
		}

		public void Complete (bool suppressCompletedDelegate = false) {
		}

		public void update (bool suppressCompletedDelegate = false) {
		}

		public float GetDuration () {
			return 0;
		}

		public bool IsComplete () {
			return false;
		}

		public void Play () {
		}

		public void SetName (Str name) {
			myName = name;
		}

		public Str GetName () {
			return myName;
		}
	}

	public override void ClearTweens () {
		TweenNode node;
		for (int i = 0; i < myNoNameTweens.Count; i++) {
			Tween tween = myNoNameTweens[i];
			// Passing true suppresses completion delegates, so clearing fires no callbacks, unlike
			// destroyTween and replacement in AddTween.
			tween.Complete (true);
			tween.destroy (true);
		}
		node = myTweens.D ();
		// Repeats until the tree yields no node, finishing each named tween and passing its node
		// back to the tree.
		while (node != null) {
			Tween namedTween = (Tween)node.A ();
			namedTween.Complete (true);
			namedTween.destroy (true);
			myTweens.A (node);
			node = myTweens.D ();
		}
		myTweens.A ();
		myNoNameTweens.Clear ();
	}

	private static readonly TweenNameComparer tweenNameComparer = new TweenNameComparer ();
	private readonly TweenTree myTweens = new TweenTree (tweenNameComparer);
	private readonly List<Tween> myNoNameTweens = new List<Tween> ();

	/// <summary>
	/// Static and shared by all TweenManager instances; its name is overwritten on every FindTween
	/// or destroyTween call.
	/// </summary>
	private static readonly TweenNameSearcher tweenSearcher = new TweenNameSearcher ();

	public override void Update () {
	}

	public void AddTween (Str name, Tween tween) {
		if (name == null) {
			// Unnamed tweens are never deduplicated; each one stays until ClearTweens runs.
			myNoNameTweens.Add (tween);
		} else {
			// The name is set before the tree call because the comparer orders by GetName.
			tween.SetName (name);
			TweenNode node = myTweens.A (tween);
			if (node != null) {
				// The earlier tween under this name is completed and destroyed with callbacks
				// allowed before the new tween is passed to the same node.
				Tween oldTween = (Tween)node.A ();
				oldTween.Complete (false);
				oldTween.destroy (false);
				node.A (tween);
			} else {
				myTweens.b (tween);
			}
		}
	}

	public Tween FindTween (Str name) {
		tweenSearcher.SetName (name);
		TweenNode node = myTweens.A (tweenSearcher);
		if (node != null) {
			return (Tween)node.A ();
		}
		return null;
	}

	public void destroyTween (Str key) {
		tweenSearcher.SetName (key);
		TweenNode node = myTweens.A (tweenSearcher);
		if (node != null) {
			Tween tween = (Tween)node.A ();
			tween.Complete (false);
			tween.destroy (false);
			myTweens.A (node);
		}
	}
}}

namespace Gameplay {
public class WorkerFeature : GameFeature
{
	public static readonly int index = ComponentIndexer.A(typeof(WorkerFeature)).A();

	/// <summary>
	/// Defaults to a coefficient of 1. Initialize assigns it again because ResetState leaves it
	/// untouched.
	/// </summary>
	public SpeedCoefficient myJobSpeedCoeff = () => {
		return 1;
	};

	public ni.game.logic.workqueue.AddEntityToQueueEvent myWorkRequest;
	public ni.game.logic.workqueue.WorkerBaseFeature myWorkerBaseFeature;
	public l myGameObjectDescriptorComponent;

	/// <summary>
	/// Read by IfWorkCancelledNode and by GetWorkNode's bag-result check; ResetState clears it.
	/// </summary>
	public bool myIsCancelled;

	public override void ResetState () {
		myWorkRequest = null;
		myWorkerBaseFeature = null;
		myIsCancelled = false;
		myGameObjectDescriptorComponent = null;
	}

	public override void Initialize () {
		ResetState ();
		myJobSpeedCoeff = () => {
			return 1;
		};
	}
}}

namespace Behaviours {
public class WorkerEvent : ni.events.AbstractEvent {
	public Str worker;

	public WorkerEvent(Str workerName) {
		worker = workerName;
	}
}}

namespace Gameplay {
public class ObjectLink : GameFeature
{
	public static readonly int index = ComponentIndexer.A(typeof(ObjectLink)).A();

	public BaseObject myBaseObject;

	public bool myIsUpdate;

	public override void Reset () {
		myBaseObject = null;
		myIsUpdate = false;
	}
}}
