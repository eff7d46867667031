// Stand-in for DbLinq's SQL dialects (DbLinq is not served by a registry here). The stand-in's
// DataContext writes plain SQL with parameters, so a vendor is only passed along.
namespace DbLinq.Vendor
{
  public interface IVendor
  {
  }
}

namespace DbLinq.Sqlite
{
  public class SqliteVendor : DbLinq.Vendor.IVendor
  {
  }
}
