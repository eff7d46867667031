using DbLinq.Data.Linq;
using DbLinq.Vendor;
using System.Data;
using System.Linq.Expressions;

public class UsersDataContext: DataContext
{
	//--- Constructors
	public UsersDataContext(string connectionString)
		: base(connectionString)
	{
	}
	public UsersDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource)
		: base(connection, mappingSource)
	{
	}

	public UsersDataContext(IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource)
		: base(connection, mappingSource)
	{
	}

public Table<Users> Users
		{
			get { return this.GetTable<Users>(); }
		}
	//--- Constructors
	public UsersDataContext(IDbConnection connection)
		: base(connection, new DbLinq.Sqlite.SqliteVendor())
	{
	}

	public UsersDataContext(IDbConnection connection, IVendor sqlDialect)
		: base(connection, sqlDialect)
	{
	}

	public UsersDataContext(IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource, IVendor sqlDialect)
		: base(connection, mappingSource, sqlDialect)
	{
	}
}
