using System.Windows;

namespace SQLiteDatabaseUtility
{
    public partial class App : Application
    {
    }
}
