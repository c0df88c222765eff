/*
 * Runs a disk-backed table through its life. Each test makes a folder of its own under the temp
 * path and opens a table with six columns, with indexes on Name and Pay and, when asked, the
 * compound Level#Pay; Dispose shuts the table and deletes the folder. Records go in through
 * ClearColumns, SetValue and Commit, and come out through selects, finds and record loads. Tests
 * that reopen the table shut the old one first and call RebuildIndexes before querying, so the
 * rows must survive on disk while the indexes are built anew.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Database;
using ni.db;
using Xunit;
using Record = Database.Record;

public class StoreTests : IDisposable
{
    /// <summary>
    /// A fresh GUID per test instance keeps each test's files apart from those of any other run.
    /// </summary>
    readonly string _folder = Path.Combine(Path.GetTempPath(), "store-tests-" + Guid.NewGuid());
    readonly Behaviours.Y _database;
    Table _table;

    public StoreTests()
    {
        Directory.CreateDirectory(_folder);
        _database = new Behaviours.Y(_folder, "Db", 1, 4);
        _table = Open(true);
    }

    public void Dispose()
    {
        _table.Shutdown();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Level has no index of its own here. In the compound setup, Level queries go through
    /// Level#Pay, and once that index is dropped a Level select throws just like one on the
    /// unindexed Hired column.
    /// </summary>
    Table Open(bool compound)
    {
        Table table = new Table(_database, new B.p("T", DatabaseMode.ReadWrite, true));
        table.AddColumn(new B.sy("Id", ColumnType.Int));
        table.AddColumn(new B.sy("Name", ColumnType.String));
        table.AddColumn(new B.sy("Level", ColumnType.Int));
        table.AddColumn(new B.sy("Pay", ColumnType.Double));
        table.AddColumn(new B.sy("Hired", ColumnType.DateTime));
        table.AddColumn(new Behaviours.u("Photo", table));
        table.AddIndex("Name", new B.Index(table.GetColumn("Name")));
        table.AddIndex("Pay", new B.Index(table.GetColumn("Pay")));
        if (compound)
        {
            table.AddCompoundIndex("Level#Pay", new B.Index(table.GetColumn("Level"), table.GetColumn("Pay")));
        }
        return table;
    }

    void Add(string name, int level, double pay)
    {
        // ClearColumns comes first so that no value from the previous record carries over. A
        // Commit after ClearColumns alone stores a record whose Name and Photo read back as null.
        _table.ClearColumns();
        _table.SetValue("Name", name);
        _table.SetValue("Level", level);
        _table.SetValue("Pay", pay);
        // The level doubles as the day of the month, so only levels that are valid days can be
        // added; the tests use 1 and 2.
        _table.SetValue("Hired", new DateTime(2026, 3, level));
        _table.SetValue("Photo", new MemoryStream(Encoding.UTF8.GetBytes("img " + name)));
        _table.Commit();
    }

    void AddFour()
    {
        Add("Ann", 1, 10);
        Add("Bob", 2, 20);
        Add("Cid", 1, 30);
        Add("Dee", 2, 40);
    }

    /// <summary>
    /// Joins the Name of each row with single spaces, giving an empty string for no rows. The
    /// result is disposed here, so callers pass it straight in.
    /// </summary>
    static string Names(B.f result)
    {
        StringBuilder names = new StringBuilder();
        for (int i = 0; i < result.Count; i++)
        {
            names.Append(result.A(i).a("Name")).Append(' ');
        }
        result.Dispose();
        return names.ToString().Trim();
    }

    /// <summary>
    /// Reads a blob stream to its end as text, to compare it with the "img " bytes that Add wrote.
    /// </summary>
    static string Text(Stream stream)
    {
        return new StreamReader(stream).ReadToEnd();
    }

    [Fact]
    public void StoresEveryValueTypeAndReadsItBack()
    {
        Add("Ann", 2, 12.5);
        _table.ClearColumns();
        _table.Commit();
        B.G record = _table.FindFirst("Name", "Ann");
        // Add never sets Id: the table numbers records from 0 in commit order, so the blank record
        // committed after Ann gets 1.
        Assert.Equal(0, record.B("Id"));
        Assert.Equal("Ann", record.a("Name"));
        Assert.Equal(2, record.B("Level"));
        Assert.Equal(12.5, record.C("Pay"));
        Assert.Equal(new DateTime(2026, 3, 2), record.c("Hired"));
        Assert.Equal("img Ann", Text(record.b("Photo")));
        // An equal-select on a null Name finds just the blank record.
        Assert.Single(_table.Select("Name", null, SortOrder.Asc, Restriction.Equal));
        B.G empty = _table.FindFirst("Name", null);
        Assert.Equal(1, empty.B("Id"));
        Assert.Null(empty.b("Photo"));
        // A missing key gives null rather than throwing.
        Assert.Null(_table.FindFirst("Name", "Zed"));
    }

    [Fact]
    public void QueriesFollowTheIndexes()
    {
        AddFour();
        Assert.Equal("Dee Cid Bob Ann", Names(_table.SelectOrdered("Name", SortOrder.Desc)));
        // Both bounds are inclusive: 15 to 30 takes Bob at 20 and Cid at 30, and 30 to 30 still
        // takes Cid.
        Assert.Equal("Bob Cid", Names(_table.SelectBetween("Pay", 15.0, 30.0, SortOrder.Asc)));
        Assert.Equal("Cid", Names(_table.SelectBetween("Pay", 30.0, 30.0, SortOrder.Asc)));
        Assert.Equal("Ann Cid", Names(_table.Select("Level", 1, SortOrder.Asc, Restriction.Equal)));
        Assert.Equal("Cid", Names(_table.Find("Level", 1, "Pay", 30.0)));
        // Dee earns 40 but is level 2, so level 1 with pay 40 matches nothing.
        Assert.Equal("", Names(_table.Find("Level", 1, "Pay", 40.0)));
        Assert.Equal("Bob Dee", Names(_table.FindCompound("Level", 2, "Pay", 20.0, 40.0)));
        // Both conditions may name the same column: equal values match Ann, and differing ones
        // match nobody.
        Assert.Equal("Ann", Names(_table.Find("Name", "Ann", "Name", "Ann")));
        Assert.Equal("", Names(_table.Find("Name", "Ann", "Name", "Bob")));
        // Offset is the record's position, which SelectIds, LoadRecord and GetRecord take.
        int bob = ((Record)_table.FindFirst("Name", "Bob")).Offset;
        Assert.Equal("Bob", Names(_table.SelectIds(new ArrayList { bob })));
    }

    [Fact]
    public void WithoutACompoundIndexFindIntersectsTwoSelects()
    {
        AddFour();
        _table.Shutdown();
        _table = Open(false);
        // Without the compound index, Level needs its own index, and RebuildIndexes builds it over
        // the existing rows.
        _table.AddIndex("Level", new B.Index(_table.GetColumn("Level")));
        _table.RebuildIndexes();
        // IndexCount follows live records, not indexes: four rows here, and three after a delete
        // in the delete test.
        Assert.Equal(4, _table.IndexCount);
        // Level 2 with pay 20 leaves only Bob, since Dee earns 40; level 3 and the 50 to 60 pay
        // range match no one.
        Assert.Equal("Bob", Names(_table.Find("Level", 2, "Pay", 20.0)));
        Assert.Equal("", Names(_table.Find("Level", 3, "Pay", 20.0)));
        Assert.Equal("Bob Dee", Names(_table.FindCompound("Level", 2, "Pay", 15.0, 45.0)));
        Assert.Equal("", Names(_table.FindCompound("Level", 2, "Pay", 50.0, 60.0)));
    }

    [Fact]
    public void UpdateShowsThroughThenMovesTheIndexesAndKeepsTheBlob()
    {
        AddFour();
        Record bob = (Record)_table.FindFirst("Name", "Bob");
        // Before CommitChanges, the new name shows on the record found under the old key, while
        // the index still holds Bob, so Bea cannot be found.
        bob.SetField("Name", "Bea");
        Assert.Equal("Bea", ((B.G)_table.FindFirst("Name", "Bob")).a("Name"));
        Assert.Null(_table.FindFirst("Name", "Bea"));
        // Committing moves the index entries: Bob disappears, Bea keeps Id 1 and the original
        // photo, and the record count stays four.
        bob.CommitChanges();
        Assert.Null(_table.FindFirst("Name", "Bob"));
        B.G bea = _table.FindFirst("Name", "Bea");
        Assert.Equal(1, bea.B("Id"));
        Assert.Equal("img Bob", Text(bea.b("Photo")));
        Assert.Equal(4, _table.IndexCount);
        Assert.Equal("Bea Dee", Names(_table.Select("Level", 2, SortOrder.Asc, Restriction.Equal)));
    }

    [Fact]
    public void DeleteDropsTheEntriesAndTheRecordCannotBeLoaded()
    {
        AddFour();
        Record cid = (Record)_table.FindFirst("Name", "Cid");
        // The photo stream is opened before the delete, and afterwards it is expected to be
        // unreadable.
        Stream photo = ((B.G)cid).b("Photo");
        cid.Delete();
        Assert.False(photo.CanRead);
        // Loading the deleted offset throws, and a second attempt throws the same way.
        Assert.Throws<B.M>(() => _table.LoadRecord(cid.Offset, null));
        Assert.Throws<B.M>(() => _table.LoadRecord(cid.Offset, null));
        Assert.Equal(3, _table.IndexCount);
        Assert.Equal("Ann", Names(_table.Select("Level", 1, SortOrder.Asc, Restriction.Equal)));
        _table.Shutdown();
        // After reopening and rebuilding, Cid does not come back and its offset still cannot be
        // read.
        _table = Open(true);
        _table.RebuildIndexes();
        Assert.Equal("Ann Bob Dee", Names(_table.SelectOrdered("Name", SortOrder.Asc)));
        Assert.Throws<B.M>(() => _table.GetRecord(cid.Offset));
    }

    [Fact]
    public void ReopenedTableRebuildsItsIndexesAndCarriesOnTheIds()
    {
        AddFour();
        _table.Shutdown();
        _table = Open(true);
        _table.RebuildIndexes();
        Assert.Equal("Ann Bob Cid Dee", Names(_table.SelectOrdered("Name", SortOrder.Asc)));
        Assert.Equal("Cid", Names(_table.Find("Level", 1, "Pay", 30.0)));
        // New ids continue after those stored before the reopen, so Eve's is above 3. At pay 50
        // she sorts last.
        Add("Eve", 1, 50);
        Assert.Equal("Ann Bob Cid Dee Eve", Names(_table.SelectOrdered("Pay", SortOrder.Asc)));
        Assert.True(_table.FindFirst("Name", "Eve").B("Id") > 3);
    }

    [Fact]
    public void PrintTableShowsLiveRecordsOnly()
    {
        AddFour();
        ((Record)_table.FindFirst("Name", "Bob")).Delete();
        int ann = ((Record)_table.FindFirst("Name", "Ann")).Offset;
        // Console output is captured to check PrintTable, and the finally puts the real writer
        // back even if printing throws.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            _table.PrintTable();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Ann", output.ToString());
        // Bob was deleted, so only the live records are printed.
        Assert.DoesNotContain("Bob", output.ToString());
        C.WorkerTimeTable<string, object> fields = new C.WorkerTimeTable<string, object>();
        // LoadRecord fills the given field table by column name.
        _table.LoadRecord(ann, fields);
        Assert.Equal("Ann", fields.B("Name"));
    }

    [Fact]
    public void ErrorPaths()
    {
        AddFour();
        // An unknown column fails with the same exception type on both select and set.
        Assert.Throws<B.k>(() => _table.Select("Age", 1, SortOrder.Asc, Restriction.Equal));
        Assert.Throws<B.k>(() => _table.SetValue("Age", 1));
        // Hired has no index: selecting on it, dropping its index and adding one for it each fail,
        // each with its own exception type.
        Assert.Throws<B.L>(() => _table.Select("Hired", DateTime.Now, SortOrder.Asc, Restriction.Equal));
        Assert.Throws<B.i>(() => _table.DropIndex("Hired"));
        Assert.Throws<B.m>(() => _table.AddIndex("Hired", new B.Index(_table.GetColumn("Hired"))));
        // With Level#Pay dropped, Level has no index left, and its select fails like the one on
        // Hired.
        _table.DropIndex("Level#Pay");
        Assert.Throws<B.L>(() => _table.Select("Level", 1, SortOrder.Asc, Restriction.Equal));
    }
}
