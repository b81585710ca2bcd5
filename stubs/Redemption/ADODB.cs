// Stand-in for ADODB (ActiveX Data Objects): the Recordset that Redemption's MAPITable.ExecSQL returns, over the rows it read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ADODB
{
    public class Field
    {
        internal Field(string name, object value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class Fields : IEnumerable
    {
        readonly Recordset rs;
        internal Fields(Recordset recordset) { rs = recordset; }
        public int Count { get { return rs.Names.Count; } }

        /// <summary>By 0-based position or by column name as written in the select list (case-insensitive, quotes optional).</summary>
        public Field this[object index]
        {
            get
            {
                int i = index is string ? Find((string)index) : Convert.ToInt32(index);
                if (i < 0 || i >= rs.Names.Count) throw new IndexOutOfRangeException("Item cannot be found in the collection: " + index);
                return new Field(rs.Names[i], rs.Off ? null : rs.Rows[rs.Position][i]);
            }
        }

        int Find(string name)
        {
            int i = rs.Names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : rs.Names.FindIndex(n => string.Equals(n.Trim('"'), name.Trim('"'), StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator() { return Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator(); }
    }

    public class _Recordset
    {
        internal List<string> Names;
        internal List<object[]> Rows;
        internal int Position;

        public Fields Fields { get { return new Fields((Recordset)this); } }
        internal bool Off { get { return Position < 0 || Position >= Rows.Count; } }
        public bool EOF { get { return Position >= Rows.Count; } }
        public bool BOF { get { return Position < 0 || Rows.Count == 0; } }
        public int RecordCount { get { return Rows.Count; } }
        public void MoveNext() { if (!EOF) Position++; }
        public void MovePrevious() { if (!BOF) Position--; }
        public void MoveLast() { Position = Rows.Count - 1; }
    }

    public class Recordset : _Recordset
    {
        public Recordset(List<string> names, List<object[]> rows) { Names = names; Rows = rows; }
    }
}
