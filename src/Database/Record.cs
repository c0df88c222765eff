/*
 * Holds one table row's values by field name, loaded from the owning Table at a file offset when
 * built. SetField edits a private copy that GetField then reads, so edits stay out of the table
 * until CommitChanges marks the old row deleted, sets the copy into the table's columns, commits
 * it as a new row and reloads from the new offset. The explicit B.G members cast GetField's
 * result.
 */
using System;
using System.IO;

namespace Database
{
    class Record : B.G
    {
        Table _table;
        /// <summary>
        /// File offset of this row's type byte; DeleteRecord seeks here, and CommitChanges moves it
        /// to the new row.
        /// </summary>
        int _offset;

        C.WorkerTimeTable<string, object> _fields;

        /// <summary>
        /// Null until the first SetField, then a copy of _fields plus the edits; _bChanged tells
        /// GetField which map to read.
        /// </summary>
        C.WorkerTimeTable<string, object> _changedFields;
        bool _bChanged;

        internal Record(Table table, int offset)
        {
            _table = table;
            _offset = offset;
            _fields = new C.WorkerTimeTable<string,object>();
            // Throws B.M when the byte at offset marks the row deleted, so no Record is built for
            // it.
            _table.LoadRecord(_offset, _fields);
        }
        /// <summary>
        /// Walks the loaded values, not pending edits, and calls A() on each B.C value, the wrapper
        /// Table.SetValue makes for Behaviours.u columns, before the table marks the row deleted.
        /// </summary>
        public void Delete()
        {
            foreach (object x in _fields)
            {
                object value = ((C.WorkerTimeTable<string,object>.ux)x).Value;

                if (value is B.C)
                {
                    ((B.C)value).A();
                }
            }
            _table.DeleteRecord(this);
        }

        public object GetField(string name)
        {
            object o;
            if (_bChanged)
            {
                o = _changedFields.B(name);
            }
            else
            {
                o = _fields.B(name);
            }
            
            if (o is B.C)
            {
                return ((B.C)o).b();
            }
            return o;
        }
        public void SetField(string name, object value)
        {
            // The first edit copies every loaded value, because from then on GetField reads only
            // _changedFields and would otherwise miss untouched fields.
            if (!_bChanged)
            {
                _bChanged = true;
                _changedFields = new C.WorkerTimeTable<string,object>();
                CopyFields(_fields, _changedFields);
            }
            _changedFields.A(name, value);
        }
        private void CopyFields(C.WorkerTimeTable<string,object> src, C.WorkerTimeTable<string,object> dst)
        {
            foreach (C.WorkerTimeTable<string,object>.ux field in src)
            {
                dst.a(field.Key, field.Value);
            }
        }
        public void CommitChanges()
        {
            if (_bChanged)
            {
                // Cleared before Delete so that GetField reads the old values, which DeleteRecord
                // needs to find the existing index entries.
                _bChanged = false;
                Delete();
                _table.ClearColumns();
                foreach (C.WorkerTimeTable<string,object>.ux field in _changedFields)
                {
                    _table.SetValue(field.Key, field.Value);
                }
                _table.Commit();
                // Commit set _lastCommitted to the new row's offset, so the LoadRecord below
                // copies from the table's columns without reading the file.
                _offset = _table.GetLastCommittedOffset();
                _fields = new C.WorkerTimeTable<string,object>();
                _table.LoadRecord(_offset, _fields);
                _changedFields = null;
            }
        }
        string B.G.a(string name)
        {
            return (string)GetField(name);
        }

        /// <summary>
        /// These casts unbox, so a null field makes the value-type readers throw
        /// NullReferenceException, and a value of another type throws InvalidCastException.
        /// </summary>
        int B.G.B(string name)
        {
            return (int)GetField(name);
        }


        double B.G.C(string name)
        {
            return (Double)GetField(name);
        }

        Stream B.G.b(string name)
        {
            return (Stream)GetField(name);
        }

        DateTime B.G.c(string name)
        {
            return (DateTime)GetField(name);
        }

        internal int Offset
        {
            get
            {
                return _offset;
            }
        }
    }
}
