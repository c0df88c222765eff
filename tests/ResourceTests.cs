/*
 * Checks that resource lists built from a store's links keep following the store as links are
 * added and deleted, and stop once they are disposed. Each test gets its own instance, so the
 * store, the undirected "knows" and directed "employs" link types and the three resources are made
 * anew: ann and bob of type 1, farm of type 2. Intersections are checked both over these live link
 * lists and over plain fixed id lists.
 */
using System.Collections;
using Database;
using Resources;
using Xunit;

public class ResourceTests
{
    readonly tf _store = tf.B();
    readonly int _employs;
    readonly int _knows;
    readonly tl _ann;
    readonly tl _bob;
    readonly tl _farm;

    public ResourceTests()
    {
        // The second argument is set only for employs, and the reverse-end test shows that its
        // direction matters only when checkDirect is on.
        _employs = _store.NewLinkType("employs", true);
        _knows = _store.NewLinkType("knows", false);
        _ann = _store.NewResource(1);
        _bob = _store.NewResource(1);
        _farm = _store.NewResource(2);
    }

    /// <summary>
    /// A type of -1 takes linked resources of any type, while a type such as 2 keeps only farm. The
    /// list starts from the ids the store links to the resource at the moment of the call.
    /// </summary>
    LinkedResourceList Linked(tl resource, int resType, int propType, bool checkDirect)
    {
        return new LinkedResourceList(resource, resType, propType, true, checkDirect, _store.LinkedIds(resource, propType, checkDirect));
    }

    /// <summary>
    /// The unsorted intersection test expects these ids to stay in the order given.
    /// </summary>
    static tq Plain(params int[] ids)
    {
        tq list = new tq(true);
        list.A((ICollection)ids);
        return list;
    }

    [Fact]
    public void LinkedListFollowsLinksOfItsTypeAndFilter()
    {
        _store.AddLink(_ann, _knows, _bob);
        LinkedResourceList known = Linked(_ann, -1, _knows, false);
        LinkedResourceList knownBuildings = Linked(_ann, 2, _knows, false);
        Assert.Equal(new[] { _bob.A() }, known.F());
        // Because knows is undirected, farm knowing ann puts farm in ann's list too, while the
        // employs link is ignored. Bob stays ahead of farm, hence index 1.
        _store.AddLink(_farm, _knows, _ann);
        _store.AddLink(_ann, _employs, _bob);
        Assert.Equal(new[] { _bob.A(), _farm.A() }, known.F());
        Assert.Equal(new[] { _farm.A() }, knownBuildings.F());
        Assert.Equal(1, known.FindIndex(_farm));
        _store.DeleteLink(_ann, _knows, _bob);
        Assert.Equal(new[] { _farm.A() }, known.F());
        Assert.Equal("LinkedResourceList(" + _ann.A() + ",knows,2)", knownBuildings.Describe());
        // After Dispose the list stops following the store: deleting farm's link leaves farm in
        // it, while the undisposed filtered list empties.
        known.Dispose();
        _store.DeleteLink(_farm, _knows, _ann);
        Assert.Equal(new[] { _farm.A() }, known.F());
        Assert.Empty(knownBuildings.F());
    }

    [Fact]
    public void ReverseEndOfADirectedLinkCountsUnlessCheckDirect()
    {
        // With checkDirect off, farm employing ann still puts farm in ann's list. With it on, only
        // links that start at ann count, so that list stays empty until ann employs bob.
        _store.AddLink(_farm, _employs, _ann);
        LinkedResourceList employers = Linked(_ann, -1, _employs, false);
        LinkedResourceList employed = Linked(_ann, -1, _employs, true);
        Assert.Equal(new[] { _farm.A() }, employers.F());
        Assert.Empty(employed.F());
        _store.AddLink(_ann, _employs, _bob);
        // Links in both directions between ann and bob still put bob in each list only once.
        _store.AddLink(_bob, _employs, _ann);
        Assert.Equal(new[] { _bob.A() }, employed.F());
        Assert.Equal(new[] { _bob.A(), _farm.A() }, employers.F());
    }

    [Fact]
    public void SortedIntersectionFollowsItsSourcesAndNarrowsOnAddSource()
    {
        tl cid = _store.NewResource(1);
        _store.AddLink(_ann, _knows, _bob);
        _store.AddLink(_ann, _knows, _farm);
        _store.AddLink(_farm, _employs, _ann);
        LinkedResourceList known = Linked(_ann, -1, _knows, false);
        LinkedResourceList employers = Linked(_ann, -1, _employs, false);
        // known holds bob and farm and employers holds only farm, so the intersection is farm
        // alone.
        IntersectResourceList both = new IntersectResourceList(known, employers);
        Assert.Equal(new[] { _farm.A() }, both.F());
        Assert.Equal(-1, both.FindIndex(_bob));
        _store.AddLink(_ann, _knows, cid);
        _store.AddLink(cid, _employs, _ann);
        _store.AddLink(_bob, _employs, _ann);
        // Bob is now in both sources and cid is linked both ways, giving bob, farm, cid.
        Assert.Equal(new[] { _bob.A(), _farm.A(), cid.A() }, both.F());
        _store.DeleteLink(_ann, _knows, _farm);
        Assert.Equal(new[] { _bob.A(), cid.A() }, both.F());
        // The added source keeps only type-1 employers, so farm (type 2) stays out even after ann
        // knows it again.
        both.AddSource(Linked(_ann, 1, _employs, false));
        _store.AddLink(_ann, _knows, _farm);
        Assert.Equal(new[] { _bob.A(), cid.A() }, both.F());
        Assert.Contains("IntersectResourceList( LinkedResourceList(", both.Describe());
        // Once disposed, the intersection no longer tracks its sources.
        both.Dispose();
        _store.DeleteLink(_ann, _knows, _bob);
        Assert.Equal(new[] { _bob.A(), cid.A() }, both.F());
    }

    [Fact]
    public void UnsortedIntersectionFollowsItsSources()
    {
        tq first = Plain(5, 3, 1);
        tq second = Plain(1, 5, 7);
        // The sources 5, 3, 1 and 1, 5, 7 share 1 and 5. The changes below are expected to leave
        // 5, 7, 3 shared, and the extra source 3, 9 narrows that to 3.
        IntersectResourceList both = new IntersectResourceList(first, second);
        Assert.Equal(new[] { 1, 5 }, both.F());
        Assert.Equal(new[] { 5, 3, 1 }, first.F());
        first.B(new tl(7, 1));
        second.B(new tl(3, 1));
        first.b(new tl(1, 1));
        Assert.Equal(new[] { 5, 7, 3 }, both.F());
        both.AddSource(Plain(3, 9));
        Assert.Equal(new[] { 3 }, both.F());
    }
}
