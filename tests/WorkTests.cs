/*
 * Drives behaviour-tree nodes for workers. Work requests are fired through the event router and
 * later taken by GetWorkNode, and each node runs against a worker entity with a fresh blackboard.
 * The stub frame time is set by hand before each step, because taking work is throttled per role
 * by time, and movement and tweens advance by it. The last tests check what Initialize and Reset
 * clear, and how the tween manager replaces, destroys and clears tweens.
 */
using System;
using System.Collections.Generic;
using A;
using Behaviours;
using Gameplay;
using ni.ai.b3;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.utils.str;
using Xunit;
using Time = UnityEngine.Time;

public class WorkTests
{
    /// <summary>
    /// A role unique to each test instance keeps requests and throttling left by other tests, which
    /// share the static services, out of this one.
    /// </summary>
    readonly Str _role = Str.create("role " + Guid.NewGuid());

    static GameObjectContext Worker(Str role, GameObjectContext home)
    {
        GameObjectContext worker = new GameObjectContext();
        // The worker gets the transform, link and worker features plus the descriptor holding the
        // role, and each feature is Reset before it joins the entity.
        GameFeature[] features = { new ObjectTransform(), new ObjectLink(), new WorkerFeature(), new Gameplay.l { myGameObjectDescriptor = new GameObjectDescriptor(role) }, new o() };
        foreach (GameFeature feature in features)
        {
            feature.Reset();
            worker.addFeature(feature);
        }
        // The base object is created after every feature is added. The link flag is then set, and
        // Initialize clears the worker's request, cancel flag and speed factor.
        worker.createBaseObject();
        worker.a<ObjectLink>(ObjectLink.index).myIsUpdate = true;
        worker.a<WorkerFeature>(WorkerFeature.index).Initialize();
        if (home != null)
        {
            // Only a home entity gives the worker a base, reached at its "door" point; without
            // one, ReturnToBaseNode still succeeds.
            worker.a<WorkerFeature>(WorkerFeature.index).myWorkerBaseFeature = new WorkerBaseFeature { myWorkerBaseEntity = home, myDot = "door" };
        }
        return worker;
    }

    static AddEntityToQueueEvent Request(Str role, Str result, int places)
    {
        // The request belongs to a blank entity and carries one place per addActor call, each with
        // the same role and result. Firing it puts it where GetWorkNode looks.
        AddEntityToQueueEvent request = new AddEntityToQueueEvent(new GameObjectContext());
        for (int i = 0; i < places; i++)
        {
            request.addActor(role, result);
        }
        GameServices.eventRouter.fireEvent(request);
        return request;
    }

    static NodeResult Run(Node node, GameObjectContext worker)
    {
        // Each run gets a fresh blackboard, so only state kept on the entity carries from one node
        // to the next.
        return node.doJob(worker, new Blackboard());
    }

    [Fact]
    public void GetWorkTakesWaitingWorkAtMostOnceAQuarterSecondPerRole()
    {
        GameObjectContext first = Worker(_role, null);
        GameObjectContext second = Worker(_role, null);
        GetWorkNode getWork = new GetWorkNode();
        // At time 100 nothing is queued, and the failed try still starts the role's quarter-second
        // wait: at 100.2 the queued request is refused, and at 100.3 it is taken.
        Time.time = 100;
        Assert.Equal(NodeResult.Failure, Run(new IfThereIsWorkNode(), first));
        Assert.Equal(NodeResult.Failure, Run(getWork, first));
        AddEntityToQueueEvent request = Request(_role, Str.create("dug"), 2);
        Time.time = 100.2f;
        Assert.Equal(NodeResult.Failure, Run(getWork, first));
        Time.time = 100.3f;
        Assert.Equal(NodeResult.Success, Run(new IfThereIsWorkNode(), first));
        Assert.Equal(NodeResult.Success, Run(getWork, first));
        Assert.Same(request, first.a<WorkerFeature>(WorkerFeature.index).myWorkRequest);
        // The wait counts per role, not per worker: second is refused at 100.3 right after first
        // took work. It takes the second place at 100.6, which leaves no work waiting.
        Assert.Equal(NodeResult.Failure, Run(getWork, second));
        Time.time = 100.6f;
        Assert.Equal(NodeResult.Success, Run(getWork, second));
        Assert.Equal(NodeResult.Failure, Run(new IfThereIsWorkNode(), second));
        // IsWorkResultNode succeeds only for the result carried by the taken request.
        Assert.Equal(NodeResult.Success, Run(new IsWorkResultNode(Str.create("dug")), second));
        Assert.Equal(NodeResult.Failure, Run(new IsWorkResultNode(Str.create("lost")), second));
    }

    [Fact]
    public void HelicopterTakesWorkOnlyFromItsBaseAndNotOverABagResult()
    {
        Str helicopter = Str.create("helicopter");
        GameObjectContext worker = Worker(helicopter, null);
        GetWorkNode getWork = new GetWorkNode();
        // A helicopter gets no work while it is not parked at its base. After ParkAtBase it takes
        // a place and leaves the role's at-base set.
        Request(helicopter, SystemStrings.str_bagResult, 2);
        Time.time = 200;
        Assert.Equal(NodeResult.Failure, Run(getWork, worker));
        Assert.Equal(NodeResult.Success, Run(new ParkAtBaseNode(), worker));
        Time.time = 201;
        Assert.Equal(NodeResult.Success, Run(getWork, worker));
        Assert.DoesNotContain(worker, UnitWorkQueue.getWorkersAtBaseSet(helicopter));
        // Parked again, it still gets nothing while it holds the bag-result work. Once that work
        // is marked cancelled, it takes the remaining place and the cancel flag is cleared.
        Run(new ParkAtBaseNode(), worker);
        Time.time = 202;
        Assert.Equal(NodeResult.Failure, Run(getWork, worker));
        worker.a<WorkerFeature>(WorkerFeature.index).myIsCancelled = true;
        Assert.Equal(NodeResult.Success, Run(new IfWorkCancelledNode(), worker));
        Time.time = 203;
        Assert.Equal(NodeResult.Success, Run(getWork, worker));
        Assert.Equal(NodeResult.Failure, Run(new IfWorkCancelledNode(), worker));
    }

    [Fact]
    public void ReturnToBaseSendsTheUnitThereAndItArrivesOverFrames()
    {
        GameObjectContext home = new GameObjectContext();
        ObjectTransform homeTransform = new ObjectTransform();
        homeTransform.Reset();
        // The home lies at (30, 40), 50 units from the origin.
        homeTransform.SetPositionXY(30, 40);
        home.addFeature(homeTransform);
        GameObjectContext worker = Worker(_role, home);
        // With nowhere to go yet, the worker counts as being at its place.
        Assert.Equal(NodeResult.Success, Run(new IfAtPlaceNode(), worker));
        Time.time = 300;
        // Once sent home, it is no longer at its place until it arrives.
        Assert.Equal(NodeResult.Success, Run(new ReturnToBaseNode(), worker));
        Assert.Equal(NodeResult.Failure, Run(new IfAtPlaceNode(), worker));
        BaseObject baseObject = worker.a<ObjectLink>(ObjectLink.index).myBaseObject;
        Time.time = 302;
        baseObject.Update();
        // Two seconds in, it is at (12, 16), two fifths of the 50-unit way; by 306 it stands on
        // (30, 40).
        Assert.Equal(new UnityEngine.Vector3(12, 16, 0), baseObject.transform.localPosition);
        Assert.Equal(NodeResult.Failure, Run(new IfAtPlaceNode(), worker));
        Time.time = 306;
        baseObject.Update();
        Assert.Equal(new UnityEngine.Vector3(30, 40, 0), baseObject.transform.localPosition);
        Assert.Equal(NodeResult.Success, Run(new IfAtPlaceNode(), worker));
        // Setting the follow flag makes IfAtPlaceNode fail even after arrival, and clearing the
        // flag restores success.
        Assert.Equal(NodeResult.Success, Run(new SetFollowFlagNode(true), worker));
        Assert.Equal(NodeResult.Failure, Run(new IfAtPlaceNode(), worker));
        Run(new SetFollowFlagNode(false), worker);
        Assert.Equal(NodeResult.Success, Run(new IfAtPlaceNode(), worker));
        Assert.Equal(NodeResult.Success, Run(new ReturnToBaseNode(), Worker(_role, null)));
    }

    [Fact]
    public void InitializeAndResetClearTheirFeatures()
    {
        GameObjectContext worker = Worker(_role, null);
        WorkerFeature feature = worker.a<WorkerFeature>(WorkerFeature.index);
        feature.myWorkRequest = new AddEntityToQueueEvent(worker);
        feature.myIsCancelled = true;
        feature.myJobSpeedCoeff = () => 3;
        // Initialize drops the request, clears the cancel flag and sets the speed factor back to a
        // function that gives 1.
        feature.Initialize();
        Assert.Null(feature.myWorkRequest);
        Assert.False(feature.myIsCancelled);
        Assert.Equal(1, feature.myJobSpeedCoeff());
        ObjectLink link = worker.a<ObjectLink>(ObjectLink.index);
        Assert.NotNull(link.myBaseObject);
        // Reset clears both the base object and the update flag.
        link.Reset();
        Assert.Null(link.myBaseObject);
        Assert.False(link.myIsUpdate);
    }

    [Fact]
    public void TweenManagerReplacesFindsDestroysAndClearsWithTheRightCallbacks()
    {
        ObjectTransform transform = new ObjectTransform();
        TweenManager tweens = new TweenManager();
        List<string> completed = new List<string>();
        Func<string, float, Tween> move = (name, x) =>
        {
            // Each tween moves the transform's x to the given value over 1 second, linearly, and
            // records its name when it completes.
            Tween tween = new PositionTween(transform).Then(1, new UnityEngine.Vector3(x, 0, 0), TweenEaseType.Linear, TweenLoopType.None);
            tween.SetCallback(() => completed.Add(name));
            tween.Play();
            return tween;
        };
        Time.time = 400;
        Tween first = move("first", 10);
        tweens.AddTween(Str.create("walk"), first);
        tweens.AddTween(null, move("unnamed", 20));
        Tween second = move("second", 30);
        // Adding a tween under a name already in use completes the old tween and fires first's
        // callback. The unnamed tween cannot be found by name.
        tweens.AddTween(Str.create("walk"), second);
        Assert.Equal(new[] { "first" }, completed);
        Assert.Same(second, tweens.FindTween(Str.create("walk")));
        Assert.Null(tweens.FindTween(Str.create("jump")));
        Time.time = 400.5f;
        // Half a second into second's run from x 0 to 30 gives 15.
        second.update();
        Assert.Equal(15, transform.x);
        Time.time = 401;
        second.update();
        // An update after the end adds no second callback.
        second.update();
        Assert.Equal(30, transform.x);
        Assert.Equal(new[] { "first", "second" }, completed);
        tweens.AddTween(Str.create("jump"), move("jump", 40));
        // Destroying a tween fires its callback, and destroying a name that is no longer present
        // does nothing.
        tweens.destroyTween(Str.create("jump"));
        tweens.destroyTween(Str.create("jump"));
        Assert.Null(tweens.FindTween(Str.create("jump")));
        Assert.Equal(new[] { "first", "second", "jump" }, completed);
        tweens.AddTween(Str.create("run"), move("run", 50));
        // Clearing removes every tween without firing run's callback, and x is expected to read
        // run's end value of 50.
        tweens.ClearTweens();
        Assert.Equal(new[] { "first", "second", "jump" }, completed);
        Assert.Null(tweens.FindTween(Str.create("walk")));
        Assert.Equal(50, transform.x);
    }
}
