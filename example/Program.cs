/*
 * Runs five demos in a fixed order and prints what each one does. Store keeps a worker table under
 * the temp folder, then queries, updates and reopens it. Lists builds resource lists from links in
 * the shared resource store. Frames moves transforms over frames, then serializes them and keeps
 * them in a registry. Workers steps three worker entities through node lists after a work request,
 * and Tweens keeps position tweens by name. The demos share process-wide state: Frames uses the
 * folder Store creates, Workers sets UnityEngine.Time.time to 1, and Tweens keeps advancing it
 * from where Workers left it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using A;
using Behaviours;
using Database;
using Gameplay;
using ni.ai.b3;
using ni.db;
using ni.game.based;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils.str;

/// <summary>
/// Plays the engine's and the rest of the program's part: makes the objects, runs the jobs and
/// prints what they do.
/// </summary>
static class Example
{
    static void Main()
    {
        // Store must run before Frames. Frames makes the folder that Store creates its current
        // directory, and Directory.SetCurrentDirectory throws DirectoryNotFoundException when that
        // folder is missing.
        Store();
        Lists();
        Frames();
        Workers();
        Tweens();
    }

    /// <summary>
    /// Store calls this twice with the same database object: once to create the table and again
    /// after Shutdown to open it a second time. Both calls must declare the same columns and
    /// indexes, because Print reads the fields by these column names.
    /// </summary>
    static Table OpenTable(Behaviours.Y database)
    {
        Table table = new Table(database, new B.p("Workers", DatabaseMode.ReadWrite, true));
        table.AddColumn(new B.sy("Id", ColumnType.Int));
        table.AddColumn(new B.sy("Name", ColumnType.String));
        table.AddColumn(new B.sy("Level", ColumnType.Int));
        table.AddColumn(new B.sy("Pay", ColumnType.Double));
        table.AddColumn(new B.sy("Hired", ColumnType.DateTime));
        table.AddColumn(new Behaviours.u("Photo", table));
        table.AddIndex("Name", new B.Index(table.GetColumn("Name")));
        table.AddCompoundIndex("Level#Pay", new B.Index(table.GetColumn("Level"), table.GetColumn("Pay")));
        return table;
    }

    /// <summary>
    /// Reads each record by its offset in the result, printing the Photo column as the whole text
    /// of its stream.
    /// </summary>
    static void Print(string title, B.f result)
    {
        Console.WriteLine(title + ": " + result.Count);
        for (int i = 0; i < result.Count; i++)
        {
            B.G record = result.A(i);
            Console.WriteLine("  " + record.B("Id") + " " + record.a("Name") + " level " + record.B("Level") + " pay " + record.C("Pay") + " hired " + record.c("Hired").ToString("yyyy-MM-dd") + " photo " + new StreamReader(record.b("Photo")).ReadToEnd());
        }
        // Every result passed in is disposed here, after all its records are read, so callers must
        // not touch it afterwards.
        result.Dispose();
    }

    static void Store()
    {
        string folder = Path.Combine(Path.GetTempPath(), "example-db");
        Directory.CreateDirectory(folder);
        // File.Delete does not throw when the named file is absent, so a first run in a fresh
        // folder gets past this line and every run starts without the old table file.
        File.Delete(B.P.A(folder, "Game", "Workers"));
        Behaviours.Y database = new Behaviours.Y(folder, "Game", 1, 16);
        Table table = OpenTable(database);
        string[] names = { "Ann", "Bob", "Cid", "Dee" };
        // Level is i % 2 + 1 and Pay is 10.5 * (i + 1), so Ann, Bob, Cid and Dee get levels 1, 2,
        // 1, 2 and pay 10.5, 21, 31.5 and 42.
        for (int i = 0; i < names.Length; i++)
        {
            table.ClearColumns();
            table.SetValue("Name", names[i]);
            table.SetValue("Level", i % 2 + 1);
            table.SetValue("Pay", 10.5 * (i + 1));
            table.SetValue("Hired", new DateTime(2026, 1, i + 1));
            table.SetValue("Photo", new MemoryStream(Encoding.UTF8.GetBytes("photo of " + names[i])));
            table.Commit();
        }
        table.PrintTable();
        Print("Select Name = Bob", table.Select("Name", "Bob", SortOrder.Asc, Restriction.Equal));
        // Of the rows written above, only Dee has level 2 together with pay 42.
        Print("Find Level 2 and Pay 42", table.Find("Level", 2, "Pay", 42.0));
        // Ann (10.5) and Cid (31.5) are the level 1 rows whose pay falls in 0..40.
        Print("FindCompound Level 1, Pay 0..40", table.FindCompound("Level", 1, "Pay", 0.0, 40.0));
        // The cast throws InvalidCastException if FindFirst returns anything other than a Record.
        Record bob = (Record)table.FindFirst("Name", "Bob");
        bob.SetField("Level", 3);
        bob.CommitChanges();
        Print("Bob updated to level 3", table.Select("Name", "Bob", SortOrder.Asc, Restriction.Equal));
        ((Record)table.FindFirst("Name", "Cid")).Delete();
        // With Cid deleted, the rows left by the inserts above are Ann, Bob and Dee.
        Print("Cid deleted, ordered by Name", table.SelectOrdered("Name", SortOrder.Asc));
        table.Shutdown();
        // The same database object is reused, and the reopened table's index queries run only
        // after RebuildIndexes.
        table = OpenTable(database);
        table.RebuildIndexes();
        Print("Opened again, ordered by Name", table.SelectOrdered("Name", SortOrder.Asc));
        table.Shutdown();
    }

    static void Print(tq list)
    {
        // Describe is virtual, so each list in the array prints its own kind's description,
        // followed by its ids joined with commas.
        Console.WriteLine("  " + list.Describe() + ": " + string.Join(",", list.F()));
    }

    static void Lists()
    {
        // tf.B() returns the one process-wide store. In a store with no resources yet, NewResource
        // numbers ann, bob, cid and farm 1 to 4, and NewLinkType numbers employs 1 and knows 2.
        tf store = tf.B();
        int person = 1;
        int building = 2;
        int employs = store.NewLinkType("employs", true);
        int knows = store.NewLinkType("knows", false);
        tl ann = store.NewResource(person);
        tl bob = store.NewResource(person);
        tl cid = store.NewResource(person);
        tl farm = store.NewResource(building);
        store.AddLink(ann, knows, bob);
        store.AddLink(farm, knows, ann);
        store.AddLink(farm, employs, ann);
        // LinkedIds with checkDirect false takes both ends of every link and sorts the ids
        // ascending. For Ann, knows gives 2 (Ann knows Bob) and 4 (the farm knows Ann), and
        // employs gives 4.
        tq[] lists =
        {
            new Resources.LinkedResourceList(ann, -1, knows, true, false, store.LinkedIds(ann, knows, false)),
            new Resources.LinkedResourceList(ann, person, knows, true, false, store.LinkedIds(ann, knows, false)),
            new Resources.LinkedResourceList(ann, -1, employs, true, false, store.LinkedIds(ann, employs, false)),
            null,
        };
        // This entry is filled after the array is made, because it takes lists[0] and lists[2],
        // which the array initializer cannot refer to.
        lists[3] = new Resources.IntersectResourceList(lists[0], lists[2]);
        Console.WriteLine("Lists of Ann (" + ann.A() + "), Bob (" + bob.A() + "), Cid (" + cid.A() + "), Farm (" + farm.A() + "):");
        Array.ForEach(lists, Print);
        // These go through AddLink and DeleteLink, which raise the store's event once for each end
        // of the link. DeleteLink raises nothing when no stored link matches.
        store.AddLink(cid, knows, ann);
        store.AddLink(cid, employs, ann);
        store.DeleteLink(ann, knows, bob);
        Console.WriteLine("After Cid knows and employs Ann, and Ann no longer knows Bob:");
        Array.ForEach(lists, Print);
        lists[3].Dispose();
    }

    /// <summary>
    /// Each feature is Reset before it is added, in the order passed, and only then is the base
    /// object created from the context.
    /// </summary>
    static BaseObject Entity(params GameFeature[] features)
    {
        GameObjectContext entity = new GameObjectContext();
        foreach (GameFeature feature in features)
        {
            feature.Reset();
            entity.addFeature(feature);
        }
        return entity.createBaseObject();
    }

    static void Print(string name, BaseObject baseObject)
    {
        UnityEngine.Transform transform = baseObject.transform;
        Console.WriteLine("  " + name + " at " + transform.localPosition + " turned " + transform.rotation.eulerAngles + " scaled " + transform.localScale);
    }

    static void Frames()
    {
        // Relative file paths used below resolve into the folder Store created.
        Directory.SetCurrentDirectory(Path.Combine(Path.GetTempPath(), "example-db"));
        LevelObject.setLevelObject(new EELevelObject());
        // Prints each LayerChangedEvent routed through GameServices.eventRouter, including any
        // that the SetLayer calls below raise.
        GameServices.eventRouter.addListener<LayerChangedEvent>(e => Console.WriteLine("  heard: layer " + e.myOldLayer + " -> " + e.myNewLayer));
        ObjectTransform tree = new ObjectTransform();
        ObjectTransform hero = new ObjectTransform();
        BaseObject treeObject = Entity(tree);
        BaseObject heroObject = Entity(hero);
        tree.SetSortOrder(3);
        tree.SetLayer(0);
        tree.SetIsDecor(true);
        tree.SetPositionXY(5, 5);
        Console.WriteLine("Decor objects: " + ((EELevelObject)LevelObject.getLevelObject()).myDecorObjects.Count);
        // Frames 1 to 3 give the hero new values: for frame 2, x is 20.246, the angle is 60 and
        // the x scale is 2. Frame 4 sets nothing, so its output shows the state after one more
        // Update with no new input.
        for (int frame = 1; frame <= 4; frame++)
        {
            if (frame < 4)
            {
                hero.SetPositionXY(frame * 10.123f, 50);
                hero.SetXYAngle(frame * 30);
                hero.SetScale(1 + frame * 0.5f, 1);
                hero.SetLayer(frame);
            }
            treeObject.Update();
            heroObject.Update();
            Console.WriteLine("Frame " + frame + ":");
            Print("tree", treeObject);
            Print("hero", heroObject);
        }
        // The transform data kept under the name hero gets ScaleX 2 before saving, and the name is
        // written under the key name next to what hero.serialize adds.
        Str heroName = Str.create("hero");
        ObjectTransform.GetTransformData(heroName).ScaleX = 2;
        JsonSerializer saved = new JsonSerializer();
        saved.add("name", heroName);
        hero.serialize(saved);
        Console.WriteLine("hero saved as " + saved.serialize());
        ObjectTransform copy = new ObjectTransform();
        // The copy is Reset before reading, just as Entity resets each feature before adding it.
        copy.Reset();
        copy.unSerialize(saved);
        Console.WriteLine("read back: x " + copy.x + " scaleX " + copy.GetScaleX() + " angle " + copy.GetXYAngle() + " layer " + copy.GetLayer());
        // The hero entry is reset between saving and loading, so the printed ScaleX shows whether
        // LoadRegistry brought back the 2 set earlier.
        ObjectTransform.SaveRegistry();
        ObjectTransform.GetTransformData(heroName).Reset();
        ObjectTransform.LoadRegistry();
        Console.WriteLine("registry saved and loaded: hero scaleX " + ObjectTransform.GetTransformData(heroName).ScaleX);
    }

    /// <summary>
    /// Builds an entity from a transform, a link, a worker feature, a descriptor carrying the role
    /// name, and an o. It places the entity at (x, 10) and, after Initialize, points its base
    /// feature at home through the dot named door.
    /// </summary>
    static GameObjectContext Worker(string role, GameObjectContext home, float x)
    {
        ObjectTransform transform = new ObjectTransform();
        ObjectLink link = new ObjectLink();
        WorkerFeature worker = new WorkerFeature();
        BaseObject baseObject = Entity(transform, link, worker, new Gameplay.l { myGameObjectDescriptor = new GameObjectDescriptor(Str.create(role)) }, new o());
        transform.SetPositionXY(x, 10);
        link.myIsUpdate = true;
        worker.Initialize();
        worker.myWorkerBaseFeature = new WorkerBaseFeature { myWorkerBaseEntity = home, myDot = "door" };
        return baseObject.getEntity();
    }

    static void Workers()
    {
        // Time starts at 1 and grows by 0.5 each frame, reaching 9 at frame 16.
        UnityEngine.Time.time = 1;
        Str dug = Str.create("dug");
        Str carried = Str.create("carried");
        GameObjectContext home = Entity(new ObjectTransform()).getEntity();
        GameObjectContext[] workers = { Worker("digger", home, 20), Worker("digger", home, 30), Worker("helicopter", home, 40) };
        string[] names = { "digger 1", "digger 2", "helicopter" };
        List<Node>[] behaviours = new List<Node>[3];
        for (int i = 0; i < 3; i++)
        {
            // Each worker gets six nodes, and the result node checks for dug on the two diggers
            // and carried on the helicopter.
            behaviours[i] = new List<Node> { new IfThereIsWorkNode(), new GetWorkNode(), new IsWorkResultNode(i < 2 ? dug : carried), new ReturnToBaseNode(), new IfAtPlaceNode(), new ParkAtBaseNode() };
        }
        // The helicopter's list starts with an extra ParkAtBaseNode, making seven nodes.
        behaviours[2].Insert(0, new ParkAtBaseNode());
        AddEntityToQueueEvent request = new AddEntityToQueueEvent(Entity(new ObjectTransform()).getEntity());
        request.addActor(Str.create("digger"), dug);
        request.addActor(Str.create("digger"), dug);
        request.addActor(Str.create("helicopter"), carried);
        // GameServices' static constructor adds UnitWorkQueue.addEntityToQueue as a listener for
        // this event, so firing it puts the request, with its two digger actors and one helicopter
        // actor, into the work queue.
        GameServices.eventRouter.fireEvent(request);
        int[] steps = new int[3];
        // One blackboard is shared by all three workers.
        Blackboard blackboard = new Blackboard();
        for (int frame = 1; frame <= 16; frame++)
        {
            UnityEngine.Time.time += 0.5f;
            for (int i = 0; i < 3; i++)
            {
                workers[i].a<ObjectLink>(ObjectLink.index).myBaseObject.Update();
                // A node that does not succeed is tried again next frame. On success the worker
                // moves to its next node, and once the last node succeeds the worker is done.
                if (steps[i] < behaviours[i].Count && behaviours[i][steps[i]].doJob(workers[i], blackboard) == NodeResult.Success)
                {
                    Console.WriteLine("frame " + frame + ": " + names[i] + " " + behaviours[i][steps[i]].name + " succeeded, at " + workers[i].a<ObjectTransform>(ObjectTransform.index).GetPositionVector());
                    steps[i]++;
                }
            }
        }
    }

    static Tween Move(ObjectTransform transform, string name, float x)
    {
        // Each tween has a single one-second linear step to (x, 0, 0). Play records the
        // transform's current position as the start.
        Tween tween = new PositionTween(transform).Then(1, new UnityEngine.Vector3(x, 0, 0), TweenEaseType.Linear, TweenLoopType.None);
        tween.SetCallback(() => Console.WriteLine("  callback: " + name + " completed, x " + transform.x));
        tween.Play();
        return tween;
    }

    static void Tweens()
    {
        ObjectTransform transform = new ObjectTransform();
        TweenManager tweens = new TweenManager();
        Entity(transform, tweens);
        Console.WriteLine("Tweens: walk, an unnamed one, then walk again");
        tweens.AddTween(Str.create("walk"), Move(transform, "walk 1", 10));
        tweens.AddTween(null, Move(transform, "unnamed", 20));
        Tween walk = Move(transform, "walk 2", 30);
        tweens.AddTween(Str.create("walk"), walk);
        Console.WriteLine("found walk 2: " + (tweens.FindTween(Str.create("walk")) == walk));
        // Only walk 2 is updated by hand, with 0.4 s of game time per frame. From a start x of 0,
        // it gives 12 and then 24. On the third frame the elapsed 1.2 s reaches the 1 s duration,
        // so Complete sets x to 30 and runs the callback.
        for (int frame = 1; frame <= 3; frame++)
        {
            UnityEngine.Time.time += 0.4f;
            walk.update();
            Console.WriteLine("  frame " + frame + ": x " + transform.x);
        }
        tweens.AddTween(Str.create("jump"), Move(transform, "jump", 40));
        Console.WriteLine("destroyTween jump");
        tweens.destroyTween(Str.create("jump"));
        tweens.AddTween(Str.create("run"), Move(transform, "run", 50));
        Console.WriteLine("ClearTweens (no callbacks)");
        tweens.ClearTweens();
        Console.WriteLine("  x " + transform.x);
    }
}
