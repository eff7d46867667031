// Stand-in for DbLinq's Table<T> (DbLinq is not served by a registry here): the rows of one mapped
// table, read from the connection each time it is enumerated. A row read twice is the same object,
// and the values last read or written are kept, so that SubmitChanges updates only what changed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;

namespace DbLinq.Data.Linq
{
  public class Table<T> : IEnumerable<T>, ISubmittable where T : class, new()
  {
    private readonly DataContext Context;
    private readonly string Name = typeof(T).GetCustomAttribute<TableAttribute>().Name;
    // Each column's attribute (Name for the column) and the field named by its Storage.
    private readonly List<Tuple<ColumnAttribute, FieldInfo>> Columns = typeof(T).GetProperties()
      .Select(x => x.GetCustomAttribute<ColumnAttribute>()).Where(x => x != null)
      .Select(x => Tuple.Create(x, typeof(T).GetField(x.Storage, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))).ToList();
    private readonly Dictionary<object, T> Rows = new Dictionary<object, T>();
    private readonly Dictionary<T, object[]> Loaded = new Dictionary<T, object[]>();
    private readonly List<T> Inserts = new List<T>();

    internal Table(DataContext context)
    {
      Context = context;
    }

    private int KeyIndex { get { return Columns.FindIndex(x => x.Item1.IsPrimaryKey); } }

    public void InsertOnSubmit(T entity)
    {
      Inserts.Add(entity);
    }

    public IEnumerator<T> GetEnumerator()
    {
      var rows = new List<T>();
      using (var command = Context.Command(string.Format("SELECT {0} FROM {1}", string.Join(", ", Columns.Select(x => x.Item1.Name)), Name), new object[0]))
      using (var reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          var values = Columns.Select((x, i) => reader.IsDBNull(i) ? null
            : Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(x.Item2.FieldType) ?? x.Item2.FieldType)).ToArray();
          T row;
          if (!Rows.TryGetValue(values[KeyIndex], out row))
          {
            row = new T();
            for (int i = 0; i < Columns.Count; i++)
            {
              Columns[i].Item2.SetValue(row, values[i]);
            }
            Rows[values[KeyIndex]] = row;
            Loaded[row] = values;
          }
          rows.Add(row);
        }
      }
      return rows.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    void ISubmittable.Submit(IDbTransaction transaction)
    {
      // The database generates its keys, so they are left out of inserts.
      var inserted = Columns.Where(x => !x.Item1.IsDbGenerated).ToList();
      foreach (var row in Inserts)
      {
        var sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Name, string.Join(", ", inserted.Select(x => x.Item1.Name)), string.Join(", ", inserted.Select((x, i) => "@p" + i)));
        Context.Command(sql, inserted.Select(x => x.Item2.GetValue(row)), transaction).ExecuteNonQuery();
      }
      Inserts.Clear();

      foreach (var pair in Loaded)
      {
        var values = Columns.Select(x => x.Item2.GetValue(pair.Key)).ToArray();
        var changed = Enumerable.Range(0, Columns.Count).Where(i => !Equals(values[i], pair.Value[i])).ToList();
        if (changed.Count > 0)
        {
          var sql = string.Format("UPDATE {0} SET {1} WHERE {2} = @p{3}", Name, string.Join(", ", changed.Select((x, i) => Columns[x].Item1.Name + " = @p" + i)), Columns[KeyIndex].Item1.Name, changed.Count);
          Context.Command(sql, changed.Select(i => values[i]).Concat(new[] { pair.Value[KeyIndex] }), transaction).ExecuteNonQuery();
          values.CopyTo(pair.Value, 0);
        }
      }
    }
  }
}
