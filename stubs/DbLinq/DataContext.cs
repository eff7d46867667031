// Stand-in for DbLinq's DataContext (DbLinq is not served by a registry here): it maps rows by the
// [Table]/[Column] attributes of the entity classes and does the work on the IDbConnection it is
// given. The mapping source and the vendor are not used.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Linq.Mapping;
using DbLinq.Vendor;

namespace DbLinq.Data.Linq
{
  internal interface ISubmittable
  {
    void Submit(IDbTransaction transaction);
  }

  public class DataContext
  {
    private readonly IDbConnection Connection;
    private readonly Dictionary<Type, ISubmittable> Tables = new Dictionary<Type, ISubmittable>();

    /// <summary>
    /// The connection string names the connection class as DbLinqConnectionType (an assembly-qualified type name).
    /// </summary>
    public DataContext(string connectionString)
      : this(CreateConnection(connectionString), (IVendor)null)
    {
    }

    public DataContext(string connectionString, MappingSource mappingSource)
      : this(connectionString)
    {
    }

    public DataContext(IDbConnection connection, MappingSource mappingSource)
      : this(connection, (IVendor)null)
    {
    }

    public DataContext(IDbConnection connection, IVendor vendor)
    {
      Connection = connection;
    }

    public DataContext(IDbConnection connection, MappingSource mappingSource, IVendor vendor)
      : this(connection, vendor)
    {
    }

    private static IDbConnection CreateConnection(string connectionString)
    {
      var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
      var connection = (IDbConnection)Activator.CreateInstance(Type.GetType((string)builder["DbLinqConnectionType"], true));
      builder.Remove("DbLinqConnectionType");
      builder.Remove("DbLinqProvider");
      connection.ConnectionString = builder.ConnectionString;
      return connection;
    }

    public Table<T> GetTable<T>() where T : class, new()
    {
      ISubmittable table;
      if (!Tables.TryGetValue(typeof(T), out table))
      {
        Tables[typeof(T)] = table = new Table<T>(this);
      }
      return (Table<T>)table;
    }

    /// <summary>
    /// Inserts the new entities and updates the changed columns of the loaded ones, in one transaction.
    /// </summary>
    public void SubmitChanges()
    {
      using (var transaction = Open().BeginTransaction())
      {
        foreach (var table in Tables.Values)
        {
          table.Submit(transaction);
        }
        transaction.Commit();
      }
    }

    private IDbConnection Open()
    {
      if (Connection.State != ConnectionState.Open)
      {
        Connection.Open();
      }
      return Connection;
    }

    /// <summary>
    /// A command whose values are bound to the parameters @p0, @p1, ... in order.
    /// </summary>
    internal IDbCommand Command(string sql, IEnumerable<object> values, IDbTransaction transaction = null)
    {
      var command = Open().CreateCommand();
      command.CommandText = sql;
      command.Transaction = transaction;
      foreach (var value in values)
      {
        var parameter = command.CreateParameter();
        parameter.ParameterName = "@p" + command.Parameters.Count;
        parameter.Value = value ?? DBNull.Value;
        command.Parameters.Add(parameter);
      }
      return command;
    }
  }
}
