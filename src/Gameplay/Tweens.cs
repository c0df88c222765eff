/*
 * Defines the tween contract and a tween that moves an ObjectTransform's position through the
 * steps queued by Then. Play captures the start position and start time. The caller then drives
 * update, which interpolates linearly within the current step, from the previous target or the
 * start position. Once the summed durations have passed, update calls Complete, which sets the
 * position to the last target and runs the callback at most once.
 */
using System.Collections.Generic;
using UnityEngine;
using ni.game.based;
using ni.utils.str;
namespace Gameplay {
public delegate void TweenCallback ();

public enum TweenEaseType
{
	Linear,
}

public enum TweenLoopType
{
	None,
}

public interface Tween
{
	Tween Chain (bool chained);
	bool IsPlaying ();
	void Seek (float time);
	void SetCallback (TweenCallback callback);
	Tween Then (float duration, object target, TweenEaseType easeType, TweenLoopType loopType);
	void destroy (bool suppressCompletedDelegate = false);
	void Complete (bool suppressCompletedDelegate = false);
	void update (bool suppressCompletedDelegate = false);
	float GetDuration ();
	bool IsComplete ();
	void Play ();
	void SetName (Str name);
	Str GetName ();
}

/// <summary>
/// Takes an ObjectTransform's position through its steps, one after another, each to its target
/// (a Vector3) over its duration in game time.
/// </summary>
public class PositionTween : Tween
{
	private readonly ObjectTransform myTransform;
	private readonly List<float> myDurations = new List<float> ();
	private readonly List<Vector3> myTargets = new List<Vector3> ();
	private TweenCallback myCallback;
	private Str myName;
	private Vector3 myOrigin;
	private float myStartTime;
	private bool myIsPlaying;
	private bool myIsComplete;

	public PositionTween (ObjectTransform transform) {
		myTransform = transform;
	}

	/// <summary>
	/// Steps always run one after another.
	/// </summary>
	public Tween Chain (bool chained) {
		return this;
	}

	public bool IsPlaying () {
		return myIsPlaying;
	}

	public void Seek (float time) {
		// Moves the start time back so that the elapsed time on the update below equals time. For
		// example, Seek(0.5) on a single 1 s step puts the position halfway, but only while the
		// tween is playing.
		myStartTime = GameTime.C () - time;
		update ();
	}

	public void SetCallback (TweenCallback callback) {
		myCallback = callback;
	}

	public Tween Then (float duration, object target, TweenEaseType easeType, TweenLoopType loopType) {
		myDurations.Add (duration);
		// Unboxing throws InvalidCastException when target is not a Vector3.
		myTargets.Add ((Vector3)target);
		return this;
	}

	public void destroy (bool suppressCompletedDelegate = false) {
		// Stops the tween and drops its steps without moving the position or running the callback,
		// whatever suppressCompletedDelegate says.
		myIsPlaying = false;
		myDurations.Clear ();
		myTargets.Clear ();
	}

	/// <summary>
	/// Puts the position at the last target; the callback runs once, unless suppressed.
	/// </summary>
	public void Complete (bool suppressCompletedDelegate = false) {
		if (myIsComplete) {
			return;
		}
		myIsComplete = true;
		myIsPlaying = false;
		if (myTargets.Count > 0) {
			myTransform.SetPosition (myTargets[myTargets.Count - 1]);
		}
		if (!suppressCompletedDelegate && (myCallback != null)) {
			myCallback ();
		}
	}

	public void update (bool suppressCompletedDelegate = false) {
		if (!myIsPlaying) {
			return;
		}
		float elapsed = GameTime.C () - myStartTime;
		// Because elapsed is below the total here, the loop below always stops on a real step. For
		// steps of 1 s and 2 s with 1.5 s elapsed, the first step is skipped, leaving 0.5 s into
		// the second, so part is 0.25.
		if (elapsed >= GetDuration ()) {
			Complete (suppressCompletedDelegate);
			return;
		}
		Vector3 from = myOrigin;
		int i = 0;
		while (elapsed >= myDurations[i]) {
			elapsed -= myDurations[i];
			from = myTargets[i];
			i++;
		}
		Vector3 to = myTargets[i];
		float part = elapsed / myDurations[i];
		myTransform.SetPosition (new Vector3 (from.x + (to.x - from.x) * part, from.y + (to.y - from.y) * part, from.z + (to.z - from.z) * part));
	}

	public float GetDuration () {
		float duration = 0;
		foreach (float stepDuration in myDurations) {
			duration += stepDuration;
		}
		return duration;
	}

	public bool IsComplete () {
		return myIsComplete;
	}

	public void Play () {
		myOrigin = myTransform.GetPositionVector ();
		myStartTime = GameTime.C ();
		myIsPlaying = true;
	}

	public void SetName (Str name) {
		myName = name;
	}

	public Str GetName () {
		return myName;
	}
}}
