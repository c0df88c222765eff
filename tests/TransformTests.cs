/*
 * Tests how an ObjectTransform feature puts its position, depth, rotation and scale onto the
 * engine transform of its base object on each Update. It also checks how decor objects are kept in
 * sort order on the level, which layer changes raise events, and how serialization stores values
 * relative to a per-name TransformData registry. The assembly-wide attribute below turns off
 * parallel tests, because these tests change shared static state such as the event router, the
 * level object, the registry and the frame time.
 */
using System.Collections.Generic;
using A;
using Behaviours;
using Gameplay;
using ni.game.based;
using ni.serialization;
using ni.utils.str;
using Transforms;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TransformTests
{
    /// <summary>
    /// The transform is Reset before it joins the entity, and the base object is created only once
    /// the feature is on the entity.
    /// </summary>
    static ObjectTransform Made(out BaseObject baseObject)
    {
        ObjectTransform transform = new ObjectTransform();
        transform.Reset();
        GameObjectContext entity = new GameObjectContext();
        entity.addFeature(transform);
        baseObject = entity.createBaseObject();
        return transform;
    }

    [Fact]
    public void EachFramePutsPositionDepthRotationAndScaleOnTheEngineObject()
    {
        BaseObject baseObject;
        ObjectTransform transform = Made(out baseObject);
        transform.SetPositionXYZ(1.234f, 2, 7);
        // Before any layer is set, the given z is used as is.
        baseObject.Update();
        Assert.Equal(new Vector3(1.234f, 2, 7), baseObject.transform.localPosition);
        Assert.Equal(new Vector3(0, 0, 0), baseObject.transform.rotation.eulerAngles);
        transform.SetLayer(2);
        transform.SetXYAngle(30);
        transform.SetXZAngle(10);
        transform.SetScale(2, 3);
        baseObject.Update();
        // With layer 2 set, x is pushed rounded to 1.23 and z becomes −200 + 0.01. The rotation's
        // euler angles are (0, XZ angle, XY angle), and the scale keeps z at 1.
        Assert.Equal(new Vector3(1.23f, 2, -200 + 0.01f), baseObject.transform.localPosition);
        Assert.Equal(new Vector3(0, 10, 30), baseObject.transform.rotation.eulerAngles);
        Assert.Equal(new Vector3(2, 3, 1), baseObject.transform.localScale);
        // The previous position is the one from before this update, still unrounded.
        Assert.Equal(new Vector3(1.234f, 2, 7), transform.GetPrevPosition());
        // The engine rotation is cleared by hand, and since the angles are unchanged the next
        // update is expected to leave it alone. With LocalPosition false, the position goes to
        // position instead of localPosition.
        baseObject.transform.rotation = default(Quaternion);
        transform.SetPositionXY(5, 6);
        transform.LocalPosition = false;
        baseObject.Update();
        Assert.Equal(new Vector3(5, 6, -200 + 0.01f), baseObject.transform.position);
        Assert.Equal(default(Quaternion), baseObject.transform.rotation);
        // With AutoUpdate off, Update no longer pushes anything, so the engine keeps (5, 6).
        transform.AutoUpdate = false;
        transform.SetPositionXY(9, 9);
        baseObject.Update();
        Assert.Equal(new Vector3(5, 6, -200 + 0.01f), baseObject.transform.position);
        // A transform with no base object can still apply, and its previous position stays zero.
        ObjectTransform loose = new ObjectTransform();
        loose.SetPositionXY(4, 4);
        loose.ApplyTransform();
        Assert.Equal(Vector3.zero, loose.GetPrevPosition());
    }

    [Fact]
    public void DecorSitsALayerInFrontInSortOrderAndTheLevelKeepsItsList()
    {
        EELevelObject level = new EELevelObject();
        // The level object is a shared static, so this test sets its own.
        LevelObject.setLevelObject(level);
        BaseObject first;
        BaseObject second;
        ObjectTransform late = Made(out first);
        ObjectTransform early = Made(out second);
        late.SetSortOrder(5);
        early.SetSortOrder(2);
        // Late is marked as decor first, yet the list is kept by sort order, early (2) before late
        // (5). Marking early twice does not add it twice.
        late.SetIsDecor(true);
        early.SetIsDecor(true);
        early.SetIsDecor(true);
        Assert.Equal(new[] { second.getEntity(), first.getEntity() }, level.myDecorObjects);
        late.SetLayer(1);
        first.Update();
        // A decor object at layer 1 is expected to sit at z −200 − 0.0005.
        Assert.Equal(-200 - 0.0005f, first.transform.localPosition.z);
        early.SetIsDecor(false);
        Assert.Equal(new[] { first.getEntity() }, level.myDecorObjects);
        // The comparer orders decor entities by sort order: 5 against 2 gives 1, the reverse gives
        // −1, and equal gives 0.
        DecorOrderComparer comparer = ObjectTransform.myDecorComparator;
        Assert.Equal(1, comparer.Compare(first.getEntity(), second.getEntity()));
        Assert.Equal(-1, comparer.Compare(second.getEntity(), first.getEntity()));
        Assert.Equal(0, comparer.Compare(first.getEntity(), first.getEntity()));
    }

    [Fact]
    public void SetLayerFiresTheOldAndNewLayerOnce()
    {
        List<LayerChangedEvent> heard = new List<LayerChangedEvent>();
        GameServices.eventRouter.addListener<LayerChangedEvent>(heard.Add);
        BaseObject baseObject;
        ObjectTransform transform = Made(out baseObject);
        // Setting a layer to its current value fires nothing, so three calls give two events: the
        // first from the reset layer −1 to 3, the second from 3 to 1.
        transform.SetLayer(3);
        transform.SetLayer(3);
        transform.SetLayer(1);
        Assert.Equal(2, heard.Count);
        Assert.Same(baseObject, heard[1].myObject);
        Assert.Equal(new[] { -1, 3 }, new[] { heard[0].myOldLayer, heard[0].myNewLayer });
        Assert.Equal(new[] { 3, 1 }, new[] { heard[1].myOldLayer, heard[1].myNewLayer });
    }

    [Fact]
    public void SerializeIsRelativeToTheRegistryAndReadsBack()
    {
        Str name = Str.create("serialized");
        // GetTransformData gives the registry entry for a name, and serialize works against the
        // entry for the name already added to the serializer.
        TransformData data = ObjectTransform.GetTransformData(name);
        data.ScaleX = 2;
        data.XYAngle = 10;
        data.XZAngle = 5;
        ObjectTransform transform = new ObjectTransform();
        transform.Reset();
        transform.SetPositionXY(1.234f, 0);
        transform.SetScale(3, 1);
        transform.SetXYAngle(40);
        transform.SetXZAngle(5);
        transform.SetIsDecor(false);
        JsonSerializer saved = new JsonSerializer();
        saved.add("name", name);
        transform.serialize(saved);
        // Values are written relative to the entry and only when they are not defaults: x 1.234
        // rounds to 1.23, scaleX is 3 / 2 = 1.5 and the angle is 40 − 10 = 30. y 0, scaleY 1 and
        // the XZ angle 5 − 5 = 0 are left out, while layerNumber −1 is kept.
        Assert.Equal("{\"name\":\"serialized\",\"x\":1.23,\"scaleX\":1.5,\"angle\":30,\"layerNumber\":-1}", saved.serialize());
        ObjectTransform copy = new ObjectTransform();
        copy.Reset();
        // Reading back reverses the relative values: scaleX 1.5 × 2 = 3 and angle 30 + 10 = 40.
        copy.unSerialize(saved);
        Assert.Equal(new[] { 1.23f, 0, 3, 1, 40, 0 }, new[] { copy.x, copy.y, copy.GetScaleX(), copy.GetScaleY(), copy.GetXYAngle(), copy.GetXZAngle() });
        // The saved values stay relative, so with the entry's ScaleX changed to 4 the read-back
        // scale is 1.5 × 4 = 6.
        data.ScaleX = 4;
        copy.unSerialize(saved);
        Assert.Equal(6, copy.GetScaleX());
    }

    [Fact]
    public void SavedRegistryLoadsBackWithIntegerAngles()
    {
        Str name = Str.create("registered");
        ObjectTransform.GetTransformData(name).ScaleY = 0.5f;
        ObjectTransform.GetTransformData(name).XYAngle = 12.7f;
        // Saving and loading round-trips the registry: XYAngle 12.7 comes back as the integer 12,
        // ScaleY 0.5 is kept and untouched fields keep their defaults.
        ObjectTransform.SaveRegistry();
        ObjectTransform.GetTransformData(name).Reset();
        ObjectTransform.LoadRegistry();
        TransformData data = ObjectTransform.GetTransformData(name);
        Assert.Equal(new[] { 1, 0.5f, 12, 0 }, new[] { data.ScaleX, data.ScaleY, data.XYAngle, data.XZAngle });
    }

    [Fact]
    public void NormalizeAngle()
    {
        // Angles fold into the range from 0 up to but not including 360: 725 gives 5, 360 and −360
        // give 0, and −30 gives 330.
        Assert.Equal(5, ObjectTransform.NormalizeAngle(725));
        Assert.Equal(0, ObjectTransform.NormalizeAngle(360));
        Assert.Equal(330, ObjectTransform.NormalizeAngle(-30));
        Assert.Equal(0, ObjectTransform.NormalizeAngle(-360));
    }
}
