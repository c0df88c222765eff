/*
 * Stores one table as a file of records, each a type byte, Normal or Deleted, followed by every
 * column's serialized value, with plain and compound indexes that take keys and record offsets.
 * Writing goes through the shared column objects: ClearColumns and SetValue fill them, then Commit
 * writes them as a new record and gives each index its key; DeleteRecord overwrites a record's
 * type byte in place and passes its old keys to every index. The column objects also act as a
 * one-record buffer, and _currentOffset and _lastCommitted track which offset they hold so
 * LoadRecord can skip a read. Queries return tb results built from one index, a compound index or
 * the intersection of two results.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using ni.algo.cache;
using ni.db;

namespace Database
{
    class Table : B.e, B.F
    {
        Behaviours.Y _database;
        FileStream _file;
        BinaryReader _reader;
        BinaryWriter _writer;
        /// <summary>
        /// Record objects keyed by file offset, so GetRecord hands out one instance per offset
        /// while it stays cached.
        /// </summary>
        ObjectCache _cache;
        /// <summary>
        /// Built once around the B.O in _searchCompoundKey; Find and DeleteRecord overwrite that
        /// instance's _primary and _secondary and then pass this object to a compound index, so its
        /// contents belong to whichever call filled it last.
        /// </summary>
        Behaviours.Z _searchDBKeyForCompound;
        B.O _searchCompoundKey;
        B.p _tblStructure;
        B.sy _idColumn;
        /// <summary>
        /// Column objects keyed by name. Commit writes a record by walking this collection, and
        /// LoadRecord, RebuildIndexes and PrintTable read one back by walking it the same way, so
        /// each column reads the bytes it wrote.
        /// </summary>
        C.WorkerTimeTable<string, object> _columns = new C.WorkerTimeTable<string, object>();
        C.WorkerTimeTable<string, object> _BLOBcolumns = new C.WorkerTimeTable<string, object>();
        /// <summary>
        /// Plain indexes keyed by column name; compound indexes keyed by their own name, which Find
        /// and FindCompound build as first + "#" + second; and compound indexes again keyed by f(),
        /// for GetIndex.
        /// </summary>
        C.WorkerTimeTable<string, object> _indexes = new C.WorkerTimeTable<string, object>();
        C.WorkerTimeTable<string, object> _compoundIndexes = new C.WorkerTimeTable<string, object>();
        C.WorkerTimeTable<string, object> _compoundIndexesByFirstColumn = new C.WorkerTimeTable<string, object>();
        /// <summary>
        /// Last offset LoadRecord read from, or after Commit the stream position past the written
        /// record; -1 makes the next LoadRecord read the file and the next Commit seek to the end,
        /// since no real position equals it.
        /// </summary>
        int _currentOffset = -1;
        /// <summary>
        /// Offset of the record whose values the column objects hold, letting LoadRecord serve it
        /// from memory; -1 when they hold none.
        /// </summary>
        int _lastCommitted = -1;
        C.G _emptyArrayList = new C.G();
        /// <summary>
        /// Per-name lists of streams from AddBlobStream, kept until CloseBlobStreams or Shutdown
        /// closes them.
        /// </summary>
        C.WorkerTimeTable<string, object> _blobStreams = new C.WorkerTimeTable<string, object>();

        internal Table(Behaviours.Y database, B.p tblStructure)
        {
            _database = database;
            _tblStructure = tblStructure;
            _cache = new ObjectCache(database.c());
            BufferedStream bufferedStream;
            global::B.P.A(global::B.P.A(_database.a(), _database.A(), TableName), FileMode.OpenOrCreate, out _file, out bufferedStream);
            // The reader and writer wrap one BufferedStream, so reading moves the write position
            // and writing moves the read position; Commit and DeleteRecord compare against that
            // shared position before writing.
            _reader = new BinaryReader(bufferedStream);
            _writer = new BinaryWriter(bufferedStream);
            _searchCompoundKey = new B.O();
            _searchDBKeyForCompound = new Gameplay.z(_searchCompoundKey);
        }

        public DatabaseMode Mode
        {
            get
            {
                return _tblStructure.b();
            }
        }

        public int DatabaseId
        {
            get
            {
                return _database.B();
            }
        }

        /// <summary>
        /// Each loop returns on its first entry: the d() of the first plain index, or of the first
        /// compound one when there are no plain ones. CheckIndexConsistency compares every index
        /// with this value.
        /// </summary>
        public int IndexCount
        {
            get
            {
                if (_indexes.Count == 0 && _compoundIndexes.Count == 0)
                {
                    throw new Exception("Cannot access count for tables with no indexes");
                }
                foreach (C.WorkerTimeTable<string, object>.ux entry in _indexes)
                {
                    return ((B.D)entry.Value).d();
                }
                foreach (C.WorkerTimeTable<string, object>.ux entry in _compoundIndexes)
                {
                    return ((B.D)entry.Value).d();
                }
                throw new Exception("Cannot access count for tables with no indexes");
            }
        }

        public string TableName
        {
            get
            {
                return _tblStructure.B();
            }
        }

        public B.E Database
        {
            get
            {
                return _database;
            }
        }

        public bool HasFixedStructure
        {
            get
            {
                return _tblStructure.C();
            }
        }

        private void PrintIndexCounts()
        {
            Console.WriteLine("#############################################");
            foreach (C.WorkerTimeTable<string, object>.ux entry in _indexes)
            {
                B.D index = (B.D)entry.Value;
                Console.WriteLine(index.F() + " index count: " + index.d().ToString());
            }
            foreach (C.WorkerTimeTable<string, object>.ux entry in _compoundIndexes)
            {
                B.D index = (B.D)entry.Value;
                Console.WriteLine(index.F() + " index count: " + index.d().ToString());
            }
        }

        /// <summary>
        /// Catching the exception lets a table without indexes pass. Otherwise every plain and
        /// compound index must report the same d() as IndexCount, or the counts are printed and B.m
        /// is thrown with the table name. Commit, DeleteRecord, RebuildIndexes and both Add methods
        /// run it after each change.
        /// </summary>
        private void CheckIndexConsistency()
        {
            int count = 0;
            try
            {
                count = IndexCount;
            }
            catch (Exception)
            {
                return;
            }
            foreach (C.WorkerTimeTable<string, object>.ux entry in _indexes)
            {
                if (((B.D)entry.Value).d() != count)
                {
                    PrintIndexCounts();
                    throw new B.m("Table: " + TableName);
                }
            }
            foreach (C.WorkerTimeTable<string, object>.ux entry in _compoundIndexes)
            {
                if (((B.D)entry.Value).d() != count)
                {
                    PrintIndexCounts();
                    throw new B.m("Table: " + TableName);
                }
            }
        }

        /// <summary>
        /// Plain indexes are searched first, so a compound index with the same name is left in
        /// place. A plain index is detached from its column, and a compound one from its first
        /// column's name. Throws B.i when neither holds the name.
        /// </summary>
        internal void DropIndex(string name)
        {
            if (_indexes.a(name))
            {
                ((B.sy)_columns.B(name)).A((B.D)null);
                _indexes.b(name);
                return;
            }
            if (_compoundIndexes.a(name))
            {
                _compoundIndexesByFirstColumn.b(((B.D)_compoundIndexes.B(name)).f());
                _compoundIndexes.b(name);
                return;
            }
            throw new B.i(name);
        }

        private void CloseIndexes(C.WorkerTimeTable<string, object> indexes)
        {
            foreach (C.WorkerTimeTable<string, object>.ux entry in indexes)
            {
                ((B.D)entry.Value).B();
            }
        }

        /// <summary>
        /// Shutdown calls this after closing blob streams and before flushing and closing the file.
        /// </summary>
        public void CloseIndexes()
        {
            global::b.S.A(this);
            CloseIndexes(_indexes);
            CloseIndexes(_compoundIndexes);
            _tblStructure.A(false);
            global::b.S.a(this);
        }

        /// <summary>
        /// A list is created with the first stream for a name; later streams for that name are
        /// added to it until it is closed.
        /// </summary>
        internal void AddBlobStream(string name, Stream stream)
        {
            ArrayList streams = (ArrayList)_blobStreams.B(name);
            if (streams == null)
            {
                streams = new ArrayList();
                _blobStreams.A(name, streams);
            }
            streams.Add(stream);
        }

        private void CloseAllBlobStreams()
        {
            foreach (C.WorkerTimeTable<string, object>.ux entry in _blobStreams)
            {
                CloseStreams((ArrayList)entry.Value);
            }
        }

        internal void CloseBlobStreams(string name)
        {
            ArrayList streams = (ArrayList)_blobStreams.B(name);
            if (streams != null)
            {
                CloseStreams(streams);
                _blobStreams.b(name);
            }
        }

        /// <summary>
        /// A failing Close is ignored so the remaining streams still get closed.
        /// </summary>
        private void CloseStreams(ArrayList streams)
        {
            foreach (Stream stream in streams)
            {
                try
                {
                    stream.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Holding the table's lock here makes a concurrent DeleteRecord, which only tries the
        /// lock, throw rather than wait. The writer is flushed before it and the file are closed.
        /// </summary>
        internal void Shutdown()
        {
            lock (this)
            {
                CloseAllBlobStreams();
                CloseIndexes();
                _writer.Flush();
                _writer.Close();
                _file.Close();
            }
        }

        /// <summary>
        /// Throws B.k for an unknown column. The index is handed to the column and stored under the
        /// column's name, then must match the d() of the indexes already present or the consistency
        /// check throws.
        /// </summary>
        public void AddIndex(string name, B.D index)
        {
            object column = _columns.B(name);
            if (column == null)
            {
                throw new B.k("Column does not exist", name);
            }
            ((B.sy)column).A(index);
            _indexes.A(name, index);
            CheckIndexConsistency();
        }

        /// <summary>
        /// No column check is made; the index is registered under its name and under f(), its first
        /// column, which DropIndex and GetIndex use.
        /// </summary>
        public void AddCompoundIndex(string name, B.D index)
        {
            _compoundIndexes.a(name, index);
            _compoundIndexesByFirstColumn.a(index.f(), index);
            CheckIndexConsistency();
        }

        public ArrayList GetColumnInfos()
        {
            ArrayList infos = new ArrayList(_columns.Count);
            foreach (C.WorkerTimeTable<string, object>.ux entry in _columns)
            {
                B.sy column = (B.sy)entry.Value;
                infos.Add(new B.g(column.C(), column.b()));
            }
            return infos;
        }

        public B.sy GetColumn(string name)
        {
            object column = _columns.B(name);
            if (column != null)
            {
                return (B.sy)column;
            }
            throw new B.k("Column does not exist", name);
        }

        /// <summary>
        /// A column named exactly "Id", compared case-sensitively, becomes the Id column that GetId
        /// reads and ClearColumns refills. A BLOB column must also be a Behaviours.u or the cast
        /// throws, and SetValue relies on that type to wrap streams.
        /// </summary>
        public void AddColumn(B.sy column)
        {
            if (column.C() == "Id")
            {
                _idColumn = column;
            }
            _columns.A(column.C(), column);
            if (column.b() == ColumnType.BLOB)
            {
                _BLOBcolumns.A(column.C(), (Behaviours.u)column);
            }
        }

        public int GetLastCommittedOffset()
        {
            return _lastCommitted;
        }

        /// <summary>
        /// Writes the column values as a new record and gives every index its key. Example: on a
        /// new file _currentOffset is -1 and the position 0, so it seeks to the end, takes 0 as the
        /// offset, writes the type byte and columns, and leaves _currentOffset at the new end; a
        /// second Commit with no read in between finds them equal and skips the seek.
        /// </summary>
        public void Commit()
        {
            _tblStructure.A(true);
            if (_currentOffset != _writer.BaseStream.Position)
            {
                _writer.BaseStream.Seek(0L, SeekOrigin.End);
                _currentOffset = (int)_writer.BaseStream.Position;
            }
            // Marks the written record as held by the columns, which Record.CommitChanges relies
            // on when it reloads from GetLastCommittedOffset.
            _lastCommitted = _currentOffset;
            _writer.Write((byte)RecordType.Normal);
            foreach (C.WorkerTimeTable<string, object>.ux entry in _columns)
            {
                B.sy column = (B.sy)entry.Value;
                // Whatever each column's write returns is the key given to that column's index,
                // when c() is not null.
                object key = column.A(_writer);
                object index = column.c();
                if (index != null)
                {
                    ((B.D)index).A(key, _currentOffset);
                }
            }
            _writer.Flush();
            // Compound keys pair the current values of the f() and G() columns, each passed
            // through that column's a().A, with the offset of the record written above.
            foreach (C.WorkerTimeTable<string, object>.ux entry in _compoundIndexes)
            {
                B.D index = (B.D)entry.Value;
                B.sy primaryColumn = (B.sy)_columns.B(index.f());
                B.sy secondaryColumn = (B.sy)_columns.B(index.G());
                object primaryValue = primaryColumn.B();
                object secondaryValue = secondaryColumn.B();
                B.O key = new B.O(primaryColumn.a().A(primaryValue), secondaryColumn.a().A(secondaryValue));
                index.A(key, _currentOffset);
            }
            // The next record starts here, so a following Commit matches the position and writes
            // without seeking.
            _currentOffset = (int)_writer.BaseStream.Position;
            CheckIndexConsistency();
        }

        /// <summary>
        /// A Behaviours.u column gets the value wrapped in a new B.C tied to this table, so the
        /// value must be a Stream or the cast throws; other columns take the value as it is.
        /// Unknown names throw B.k.
        /// </summary>
        public void SetValue(string name, object value)
        {
            object column = _columns.B(name);
            if (column != null)
            {
                B.sy field = (B.sy)column;
                if (column is Behaviours.u)
                {
                    field.A(new B.C(this, (Stream)value));
                    return;
                }
                field.A(value);
                return;
            }
            throw new B.k("'" + TableName + "' table does not contain '" + name + "' field.", name);
        }

        /// <summary>
        /// On a cache miss a new Record loads its fields through LoadRecord, which throws B.M for a
        /// deleted record, so nothing is cached then.
        /// </summary>
        public Record GetRecord(int offset)
        {
            Record record = (Record)_cache.TryKey(offset);
            if (record == null)
            {
                record = new Record(this, offset);
                _cache.CacheObject(offset, record);
            }
            return record;
        }

        internal object GetValue(string name)
        {
            object column = _columns.B(name);
            if (column != null)
            {
                return ((B.sy)column).B();
            }
            throw new B.k("'" + TableName + "' table does not contain '" + name + "' field.", name);
        }

        /// <summary>
        /// Returns 0 without an Id column; a null Id value throws NullReferenceException on
        /// unboxing.
        /// </summary>
        public int GetId()
        {
            if (_idColumn == null)
            {
                return 0;
            }
            return (int)_idColumn.B();
        }

        /// <summary>
        /// The offset is ignored and values come from the columns as they are, so callers use it
        /// only when the columns hold that record.
        /// </summary>
        public void LoadFields(long offset, C.WorkerTimeTable<string, object> fields)
        {
            if (fields == null)
            {
                return;
            }
            foreach (C.WorkerTimeTable<string, object>.ux entry in _columns)
            {
                ((B.sy)entry.Value).A(fields);
            }
        }

        /// <summary>
        /// Clears every index, then rescans the file from the start. Each record's columns are read
        /// even when the record is deleted, to step past it, but only Normal records are indexed.
        /// The end of the file arrives as EndOfStreamException, which ends the loop. The columns
        /// then hold no record that LoadRecord may serve, so both offsets are reset.
        /// </summary>
        internal void RebuildIndexes()
        {
            foreach (C.WorkerTimeTable<string, object>.ux entry in _indexes)
            {
                ((B.D)entry.Value).e();
            }
            foreach (C.WorkerTimeTable<string, object>.ux entry in _compoundIndexes)
            {
                ((B.D)entry.Value).e();
            }
            _reader.BaseStream.Seek(0L, SeekOrigin.Begin);
            _currentOffset = -1;
            _lastCommitted = -1;
            _tblStructure.A();
            _tblStructure.a();
            try
            {
                while (true)
                {
                    _tblStructure.a();
                    // The offset is taken before the type byte, matching the offset Commit gives
                    // to the indexes.
                    int offset = (int)_reader.BaseStream.Position;
                    RecordType recordType = (RecordType)_reader.ReadByte();
                    foreach (C.WorkerTimeTable<string, object>.ux entry in _columns)
                    {
                        ((B.sy)entry.Value).A(_reader);
                    }
                    if (recordType == RecordType.Normal)
                    {
                        foreach (C.WorkerTimeTable<string, object>.ux entry in _indexes)
                        {
                            B.D index = (B.D)entry.Value;
                            index.A(((B.sy)_columns.B(index.F())).B(), offset);
                        }
                        foreach (C.WorkerTimeTable<string, object>.ux entry in _compoundIndexes)
                        {
                            B.D index = (B.D)entry.Value;
                            object primaryValue = ((B.sy)_columns.B(index.f())).B();
                            object secondaryValue = ((B.sy)_columns.B(index.G())).B();
                            B.O key = new B.O(index.c().A(primaryValue), index.D().A(secondaryValue));
                            index.A(key, offset);
                        }
                    }
                }
            }
            catch (EndOfStreamException)
            {
                global::A.GameServices.A(global::A.l.db)?.A("blue", TableName + " index rebuilded successfully");
            }
            CheckIndexConsistency();
        }

        /// <summary>
        /// Three cases: offset equals _lastCommitted, served from the columns; offset differs from
        /// _currentOffset, read from the file into the columns and copied into fields when given;
        /// otherwise offset equals _currentOffset but not _lastCommitted, as after DeleteRecord
        /// clears only the latter, and the columns are copied without a read. Example: after Commit
        /// wrote a record at 120, LoadRecord(120, f) takes the first case.
        /// </summary>
        public void LoadRecord(int offset, C.WorkerTimeTable<string, object> fields)
        {
            lock (this)
            {
                if (_lastCommitted == offset)
                {
                    LoadFields(offset, fields);
                    return;
                }
                if (_currentOffset != offset)
                {
                    _currentOffset = offset;
                    _reader.BaseStream.Seek(offset, SeekOrigin.Begin);
                    if ((RecordType)_reader.ReadByte() == RecordType.Deleted)
                    {
                        // The columns do not hold it, so a second request reads the file again.
                        _currentOffset = -1;
                        throw new B.M("Record was deleted already");
                    }
                    foreach (C.WorkerTimeTable<string, object>.ux entry in _columns)
                    {
                        B.sy column = (B.sy)entry.Value;
                        column.A(_reader);
                        if (fields != null)
                        {
                            column.A(fields);
                        }
                    }
                    // Marks the columns as holding this record, so the next request for it takes
                    // the first case.
                    _lastCommitted = _currentOffset;
                    return;
                }
                LoadFields(offset, fields);
                _lastCommitted = _currentOffset;
            }
        }

        /// <summary>
        /// Dumps the table to the console. Deleted records are read to step past them but are not
        /// printed. Like RebuildIndexes, it resets both offsets, as it overwrites the columns.
        /// </summary>
        public void PrintTable()
        {
            Console.WriteLine("Table = " + TableName);
            _reader.BaseStream.Seek(0L, SeekOrigin.Begin);
            _currentOffset = -1;
            _lastCommitted = -1;
            try
            {
                foreach (C.WorkerTimeTable<string, object>.ux entry in _columns)
                {
                    Console.Write(((B.sy)entry.Value).C() + "\t\t");
                }
                Console.WriteLine(string.Empty);
                while (true)
                {
                    RecordType recordType = (RecordType)_reader.ReadByte();
                    foreach (C.WorkerTimeTable<string, object>.ux entry in _columns)
                    {
                        B.sy column = (B.sy)entry.Value;
                        column.A(_reader);
                        if (recordType == RecordType.Normal)
                        {
                            Console.Write(column.B()?.ToString() + "\t\t");
                        }
                    }
                    if (recordType == RecordType.Normal)
                    {
                        Console.WriteLine(string.Empty);
                    }
                }
            }
            catch (EndOfStreamException)
            {
                Console.WriteLine("______________________________________________________________________");
            }
        }

        /// <summary>
        /// Record.CommitChanges calls this before its SetValue calls and Commit. Each column gets
        /// A(null), then the Id column, when there is one, gets _tblStructure.a().
        /// </summary>
        public void ClearColumns()
        {
            foreach (C.WorkerTimeTable<string, object>.ux entry in _columns)
            {
                ((B.sy)entry.Value).A((object)null);
            }
            if (_idColumn != null)
            {
                _idColumn.A(_tblStructure.a());
            }
        }

        /// <summary>
        /// Takes element 0 of an ascending Equal Select, or returns null when nothing matches; the
        /// result is disposed even when later steps throw, and B.k from Select passes through.
        /// </summary>
        public B.G FindFirst(string name, object value)
        {
            B.f result = null;
            B.G record = null;
            try
            {
                result = Select(name, value, SortOrder.Asc, Restriction.Equal);
                if (result.Count > 0)
                {
                    record = result.A(0);
                }
            }
            finally
            {
                if (result != null)
                {
                    result.Dispose();
                }
            }
            return record;
        }

        /// <summary>
        /// Sorts the ids of forSearch, skipping the sort for a single id, then keeps each id of
        /// forCycle, in forCycle's order, that a binary search finds. Example: forSearch 9, 3, 5
        /// sorts to 3, 5, 9, and forCycle 5, 7, 9 yields 5, 9. Once the null checks pass, both
        /// inputs are disposed in every case, so callers must not use them afterwards.
        /// </summary>
        private tb IntersectResults(tb forCycle, tb forSearch)
        {
            if (forCycle == null)
            {
                throw new ArgumentNullException("forCycle");
            }
            if (forSearch == null)
            {
                throw new ArgumentNullException("forSearch");
            }
            try
            {
                ArrayList searchIds = new ArrayList();
                for (int i = 0; i < forSearch.Count; i++)
                {
                    searchIds.Add(forSearch.A().C(i));
                }
                if (searchIds.Count != 1)
                {
                    searchIds.Sort();
                }
                C.G result = new C.G();
                foreach (int id in forCycle.A())
                {
                    if (searchIds.BinarySearch(id) >= 0)
                    {
                        result.A(id);
                    }
                }
                return new tb(this, result);
            }
            finally
            {
                forCycle.Dispose();
                forSearch.Dispose();
            }
        }

        /// <summary>
        /// The same column twice gives one Equal result for equal values and an empty one
        /// otherwise; a null value makes value.Equals throw NullReferenceException. A compound
        /// index is looked up only under name + "#" + secondName, so argument order matters.
        /// Otherwise two Equal results are intersected, the smaller one as forCycle.
        /// </summary>
        public B.f Find(string name, object value, string secondName, object secondValue)
        {
            global::b.S.A(this);
            if (name == secondName)
            {
                if (value.Equals(secondValue))
                {
                    return new tb(this, name, value, SortOrder.Asc, Restriction.Equal);
                }
                return new tb(this, _emptyArrayList);
            }
            object compound = _compoundIndexes.B(name + "#" + secondName);
            if (compound != null)
            {
                B.D index = (B.D)compound;
                // Fills the shared search key, which the index receives through
                // _searchDBKeyForCompound.
                _searchCompoundKey._primary = index.c();
                _searchCompoundKey._primary.a(value);
                _searchCompoundKey._secondary = index.D();
                _searchCompoundKey._secondary.a(secondValue);
                Behaviours.Z found = index.A(_searchDBKeyForCompound);
                if (found != null)
                {
                    C.G ids = new C.G(found.b());
                    return new tb(this, ids);
                }
                return new tb(this, _emptyArrayList);
            }
            tb first = null;
            try
            {
                first = new tb(this, name, value, SortOrder.Asc, Restriction.Equal);
                int firstCount = first.Count;
                if (firstCount == 0)
                {
                    first.Dispose();
                    // Nulled after disposal so the catch block cannot dispose it again if building
                    // the empty result throws.
                    first = null;
                    return new tb(this, _emptyArrayList);
                }
                tb second = new tb(this, secondName, secondValue, SortOrder.Asc, Restriction.Equal);
                int secondCount = second.Count;
                if (secondCount == 0)
                {
                    second.Dispose();
                    first.Dispose();
                    first = null;
                    return new tb(this, _emptyArrayList);
                }
                if (firstCount < secondCount)
                {
                    return IntersectResults(first, second);
                }
                return IntersectResults(second, first);
            }
            catch (Exception ex)
            {
                global::A.GameServices.errorManager.registerException(ex, "");
                if (first != null)
                {
                    first.Dispose();
                }
                global::b.S.a(this);
                throw;
            }
        }

        public B.f SelectIds(ArrayList ids)
        {
            global::b.S.A(this);
            return new tb(this, new C.G(ids));
        }

        /// <summary>
        /// Overwrites the record's type byte with Deleted in place, then passes every plain and
        /// compound index a key built from record.GetField together with the record's offset.
        /// Throws at once if another thread holds the table's lock.
        /// </summary>
        public void DeleteRecord(Record record)
        {
            if (!Monitor.TryEnter(this))
            {
                throw new Exception("Table was locked when trying delete record");
            }
            _tblStructure.A(true);
            // A record starting exactly at the stream position needs no seek.
            if (record.Offset != _writer.BaseStream.Position)
            {
                _writer.BaseStream.Seek(record.Offset, SeekOrigin.Begin);
                // The write leaves the position inside the file, where -1 never matches it, so
                // the next Commit seeks to the end and the next LoadRecord reads the file.
                _currentOffset = -1;
            }
            _writer.Write((byte)RecordType.Deleted);
            _writer.Flush();
            // The columns may hold the deleted record, which must not be served again.
            _lastCommitted = -1;
            foreach (C.WorkerTimeTable<string, object>.ux entry in _indexes)
            {
                B.D index = (B.D)entry.Value;
                Behaviours.Z key = index.C();
                key.a(record.GetField(index.F()));
                index.A(key, record.Offset);
            }
            foreach (C.WorkerTimeTable<string, object>.ux entry in _compoundIndexes)
            {
                B.D index = (B.D)entry.Value;
                _searchCompoundKey._primary = index.c();
                _searchCompoundKey._primary.a(record.GetField(index.f()));
                _searchCompoundKey._secondary = index.D();
                _searchCompoundKey._secondary.a(record.GetField(index.G()));
                index.A(_searchDBKeyForCompound, record.Offset);
            }
            CheckIndexConsistency();
            global::b.S.a(this);
        }

        /// <summary>
        /// An unknown column throws B.k after b.S.a(this), which pairs with the b.S.A(this) at
        /// entry, as the catch blocks of Find and FindCompound also do.
        /// </summary>
        public B.f Select(string name, object value, SortOrder order, Restriction restriction)
        {
            global::b.S.A(this);
            if (_columns.a(name))
            {
                return new tb(this, name, value, order, restriction);
            }
            global::b.S.a(this);
            throw new B.k("Column does not exist", name);
        }

        public B.f SelectOrdered(string name, SortOrder order)
        {
            global::b.S.A(this);
            return new tb(this, name, order);
        }

        /// <summary>
        /// With a compound index named name + "#" + secondName, one range scan runs from (value,
        /// from) to (value, to), both keys sharing the primary value. Otherwise an Equal result on
        /// name is intersected with a range result on secondName, and an empty side is returned as
        /// it is. Unlike Find, first is always forCycle.
        /// </summary>
        public B.f FindCompound(string name, object value, string secondName, object from, object to)
        {
            global::b.S.A(this);
            object compound = _compoundIndexes.B(name + "#" + secondName);
            if (compound != null)
            {
                C.G result = new C.G();
                B.D index = (B.D)compound;
                B.O fromKey = new B.O();
                fromKey._primary = index.c().A(value);
                fromKey._secondary = index.D().A(from);
                B.O toKey = new B.O();
                toKey._primary = index.c().A(value);
                toKey._secondary = index.D().A(to);
                index.A(result, new Gameplay.z(fromKey), new Gameplay.z(toKey));
                return new tb(this, result);
            }
            tb first = null;
            try
            {
                first = new tb(this, name, value, SortOrder.Asc, Restriction.Equal);
                if (first.Count == 0)
                {
                    return first;
                }
                tb second = new tb(this, secondName, from, to, SortOrder.Asc);
                if (second.Count == 0)
                {
                    first.Dispose();
                    first = null;
                    return second;
                }
                return IntersectResults(first, second);
            }
            catch (Exception ex)
            {
                global::A.GameServices.errorManager.registerException(ex, "");
                if (first != null)
                {
                    first.Dispose();
                }
                global::b.S.a(this);
                throw;
            }
        }

        /// <summary>
        /// Equal bounds use an Equal restriction instead of a range; a null from throws
        /// NullReferenceException.
        /// </summary>
        public B.f SelectBetween(string name, object from, object to, SortOrder order)
        {
            global::b.S.A(this);
            if (from.Equals(to))
            {
                return new tb(this, name, from, order, Restriction.Equal);
            }
            return new tb(this, name, from, to, order);
        }

        /// <summary>
        /// Looks in plain indexes, then compound ones by name, then compound ones by first column,
        /// setting byFirstColumn only in the last case; throws B.L when none match.
        /// </summary>
        public B.D GetIndex(string name, out bool byFirstColumn)
        {
            byFirstColumn = false;
            object index = _indexes.B(name);
            if (index != null)
            {
                return (B.D)index;
            }
            index = _compoundIndexes.B(name);
            if (index != null)
            {
                return (B.D)index;
            }
            index = _compoundIndexesByFirstColumn.B(name);
            if (index != null)
            {
                byFirstColumn = true;
                return (B.D)index;
            }
            throw new B.L("Column '" + name + "' has not index");
        }

        /// <summary>
        /// The first byte of every record. DeleteRecord overwrites Normal with Deleted in place,
        /// and the readers still read a deleted record's columns to step past it.
        /// </summary>
        private enum RecordType
        {
            Normal = 0,
            Deleted = 1,
        }
    }
}
