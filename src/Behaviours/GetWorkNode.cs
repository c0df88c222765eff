/*
 * Behaviour-tree leaf nodes that read and change a unit's work state. Each overrides doJob and
 * returns Success or Failure, judged from the unit's WorkerFeature, its role from the descriptor
 * component, or the follow flag on the Gameplay.o component. GetWorkNode throttles per role and
 * then asks UnitWorkQueue to release and re-assign the unit. SetFollowFlagNode writes the flag
 * that IfAtPlaceNode reads. ReturnToBaseNode and ParkAtBaseNode hand the unit to the units manager
 * or the work queue and return Success unconditionally.
 */
using ni.game.based;
using ni.utils.str;
using ni.ai.b3;
using C;
using A;
using Gameplay;
using ni.game.logic.workqueue;
namespace Behaviours {
public class GetWorkNode : Node
{
	public GetWorkNode () : base ("GetWork") {
	}

	/// <summary>
	/// Static, so one table is shared by every GetWorkNode and every unit; it is keyed by role, so
	/// the throttle below applies per role rather than per unit.
	/// </summary>
	private static WorkerTimeTable<Str, float> myLastWorker = new WorkerTimeTable<Str, float> ();

	public override NodeResult doJob (GameObjectContext context, Blackboard blackboard, NodeResult status = NodeResult.Running) {
		WorkerFeature worker = context.a<WorkerFeature>(WorkerFeature.index);
		Str role = context.a<Gameplay.l> (Gameplay.l.index).myGameObjectDescriptor.getRole ();
		// A request that is still active and whose result for this role at actor slot 0 equals the
		// bag-result string makes the node fail before the queue is touched; a null request
		// short-circuits, so getActorData is never called on null.
		if ((worker.myWorkRequest != null) && (!worker.myIsCancelled) && (worker.myWorkRequest.getActorData (role, 0).myResult == ni.game.logic.SystemStrings.str_bagResult)) {
			return NodeResult.Failure;
		}
		Str workerRole = context.a<Gameplay.l> (Gameplay.l.index).myGameObjectDescriptor.getRole ();
		// Units with the role "helicopter" can take work only while UnitWorkQueue lists them in
		// that role's at-base set; otherwise the node fails.
		if ((workerRole.String == "helicopter") && !UnitWorkQueue.getWorkersAtBaseSet (workerRole).Contains (context)) {
			return NodeResult.Failure;
		}
		float now = GameTime.C ();
		float lastTime = myLastWorker.B (workerRole);
		// Throttle: for example, with a stored 10.0, a now of 10.2 gives 0.2 < 0.25 and fails,
		// while 10.3 goes on.
		if ((now - lastTime) < 0.25f) {
			return NodeResult.Failure;
		}
		// The time is stored before acceptWork runs, so a failed accept still blocks the role for
		// the next 0.25.
		myLastWorker.A (workerRole, now);
		// The unit is freed before acceptWork, so even a unit that already had work is re-queued;
		// Success depends only on acceptWork.
		UnitWorkQueue.freeWorker (workerRole, context);
		if (UnitWorkQueue.acceptWork (workerRole, context)) {
			return NodeResult.Success;
		}
		return NodeResult.Failure;
	}
}}

namespace Behaviours {
public class IfAtPlaceNode : Node
{
	public IfAtPlaceNode () : base ("IfAtPlace") {
	}

	public override NodeResult doJob (GameObjectContext context, Blackboard blackboard, NodeResult status = NodeResult.Running) {
		// "At place" means not following: Success exactly when isFollowing is false, the flag
		// SetFollowFlagNode writes.
		if (!context.a<Gameplay.o>(Gameplay.o.index).isFollowing) {
			return NodeResult.Success;
		}
		return NodeResult.Failure;
	}
}}

namespace Behaviours {
public class IfThereIsWorkNode : Node
{
	public IfThereIsWorkNode () : base ("IfThereIsWork") {
	}

	public override NodeResult doJob (GameObjectContext context, Blackboard blackboard, NodeResult status = NodeResult.Running) {
		Gameplay.l descriptor = context.a<Gameplay.l> (Gameplay.l.index);
		// A missing descriptor gives Failure instead of a null dereference.
		if ((descriptor != null) && UnitWorkQueue.isThereWork (descriptor.myGameObjectDescriptor.getRole ())) {
			return NodeResult.Success;
		}
		return NodeResult.Failure;
	}
}}

namespace Behaviours {
public class IfWorkCancelledNode : Node
{
	public IfWorkCancelledNode () : base ("IfWorkCancelled") {
	}

	public override NodeResult doJob (GameObjectContext context, Blackboard blackboard, NodeResult status = NodeResult.Running) {
		if (context.a<WorkerFeature>(WorkerFeature.index).myIsCancelled) {
			return NodeResult.Success;
		}
		return NodeResult.Failure;
	}
}}

namespace Behaviours {
public class IsWorkResultNode : Node
{
	private Str myWorkResult;

	public IsWorkResultNode (Str workResult) : base ("IsWorkResult") {
		myWorkResult = workResult;
	}

	public override NodeResult doJob (GameObjectContext context, Blackboard blackboard, NodeResult status = NodeResult.Running) {
		WorkerFeature worker = context.a<WorkerFeature>(WorkerFeature.index);
		Str role = context.a<Gameplay.l> (Gameplay.l.index).myGameObjectDescriptor.getRole ();
		// Unlike the check in GetWorkNode, myIsCancelled is ignored here, so a cancelled request
		// with a matching result still succeeds.
		if ((worker.myWorkRequest != null) && (worker.myWorkRequest.getActorData (role, 0).myResult == myWorkResult)) {
			return NodeResult.Success;
		}
		return NodeResult.Failure;
	}
}}

namespace Behaviours {
public class ParkAtBaseNode : Node
{
	public ParkAtBaseNode () : base ("ParkAtBaseNode") {
	}

	public override NodeResult doJob (GameObjectContext context, Blackboard blackboard, NodeResult status = NodeResult.Running) {
		UnitWorkQueue.parkWorkerAtBase (context);
		return NodeResult.Success;
	}
}}

namespace Behaviours {
public class ReturnToBaseNode : Node
{
	public ReturnToBaseNode () : base ("ReturnToBaseNode") {
	}

	public override NodeResult doJob (GameObjectContext context, Blackboard blackboard, NodeResult status = NodeResult.Running) {
		WorkerFeature worker = context.a<WorkerFeature>(WorkerFeature.index);
		// Without a worker or a base nothing is sent, yet the node still reports Success.
		if ((worker != null) && (worker.myWorkerBaseFeature != null)) {
			ni.game.units.UnitsManager.sendCharacterToBase (context, worker.myWorkerBaseFeature.myWorkerBaseEntity, Str.create (worker.myWorkerBaseFeature.myDot));
		}
		return NodeResult.Success;
	}
}}

namespace Behaviours {
public class SetFollowFlagNode : Node
{
	private bool myIsFollowing;

	public SetFollowFlagNode(bool isFollowing) : base ("SetFollowFlag") {
		myIsFollowing = isFollowing;
	}

	public override NodeResult doJob (GameObjectContext context, Blackboard blackboard, NodeResult status = NodeResult.Running) {
		context.a<Gameplay.o>(Gameplay.o.index).isFollowing = myIsFollowing;
		return NodeResult.Success;
	}
}}
