// Stand-in for Microsoft.Office.Server.Search.Query.ResultTable (MOSS 2007): one page of search
// results read forward like a data reader (DataTable.Load accepts it). A multi-valued managed
// property comes back as string[] with the type name "System.String[]"; a missing one as null.
namespace Microsoft.Office.Server.Search.Query
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Xml.Linq;

    public partial class ResultTable : IDataReader
    {
        private readonly List<string> columns;
        private readonly List<XElement> rows;
        private readonly int totalRows;
        private readonly bool[] multiValued;
        private int current = -1;

        internal ResultTable(List<string> columns, List<XElement> rows, int totalRows)
        {
            this.columns = columns;
            this.rows = rows;
            this.totalRows = totalRows;
            // a column is multi-valued when some row holds several values; it then always gives string[]
            multiValued = columns.Select(c => rows.Any(r => PeopleIndex.Value(r, c) is string[])).ToArray();
        }

        /// <summary>Rows matching the query, all pages together.</summary>
        public int TotalRows { get { return totalRows; } }

        /// <summary>Rows in this page.</summary>
        public int RowCount { get { return rows.Count; } }

        public int FieldCount { get { return columns.Count; } }

        public bool Read()
        {
            if (current + 1 >= rows.Count) return false;
            current++;
            return true;
        }

        public string GetName(int i) { return columns[i]; }

        public int GetOrdinal(string name)
        {
            int i = columns.FindIndex(c => c.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new IndexOutOfRangeException(name);
            return i;
        }

        public object GetValue(int i)
        {
            if (current < 0 || current >= rows.Count) throw new InvalidOperationException("No current row.");
            object value = PeopleIndex.Value(rows[current], columns[i]);
            return multiValued[i] && value is string ? new[] { (string)value } : value;
        }

        public string GetDataTypeName(int i)
        {
            object value = current >= 0 && current < rows.Count ? GetValue(i) : null;
            return value is string[] ? "System.String[]" : "System.String";
        }

        /// <summary>Object: a column may hold string[] values, which a typed column would not take back as text.</summary>
        public Type GetFieldType(int i) { return typeof(object); }

        public int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i) ?? DBNull.Value;
            return n;
        }

        public bool IsDBNull(int i) { return GetValue(i) == null; }

        public object this[int i] { get { return GetValue(i); } }

        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public DataTable GetSchemaTable()
        {
            DataTable schema = new DataTable("SchemaTable");
            schema.Columns.Add("ColumnName", typeof(string));
            schema.Columns.Add("ColumnOrdinal", typeof(int));
            schema.Columns.Add("ColumnSize", typeof(int));
            schema.Columns.Add("DataType", typeof(Type));
            schema.Columns.Add("AllowDBNull", typeof(bool));
            schema.Columns.Add("IsKey", typeof(bool));
            schema.Columns.Add("IsUnique", typeof(bool));
            schema.Columns.Add("IsReadOnly", typeof(bool));
            schema.Columns.Add("IsAutoIncrement", typeof(bool));
            schema.Columns.Add("IsLong", typeof(bool));
            for (int i = 0; i < columns.Count; i++)
            {
                schema.Rows.Add(columns[i], i, -1, GetFieldType(i), true, false, false, false, false, false);
            }
            return schema;
        }

        public int Depth { get { return 0; } }
        public bool IsClosed { get; private set; }
        public int RecordsAffected { get { return -1; } }
        public bool NextResult() { return false; }
        public void Close() { IsClosed = true; }
        public void Dispose() { Close(); }

        public bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { throw new NotSupportedException(); }
        public char GetChar(int i) { return Convert.ToChar(GetValue(i)); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { throw new NotSupportedException(); }
        public IDataReader GetData(int i) { throw new NotSupportedException(); }
        public DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i)); }
        public decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i)); }
        public double GetDouble(int i) { return Convert.ToDouble(GetValue(i)); }
        public float GetFloat(int i) { return Convert.ToSingle(GetValue(i)); }
        public Guid GetGuid(int i) { return new Guid(Convert.ToString(GetValue(i))); }
        public short GetInt16(int i) { return Convert.ToInt16(GetValue(i)); }
        public int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public long GetInt64(int i) { return Convert.ToInt64(GetValue(i)); }
        public string GetString(int i) { return PeopleIndex.Text(GetValue(i)); }
    }
}
