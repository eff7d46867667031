/*
 * Drives the SQLite console's view model as a user would, typing a command with Run and reading
 * the last output line; one test uses SQLiteExecutor on its own. Control commands start with '!',
 * and a connection string is a file path, optionally followed by ':' and a key. Query results come
 * back as lines of comma-and-tab separated values under a header row.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using SQLiteDatabaseUtility.ViewModel;
using SQLLib;
using Xunit;

namespace Tests
{
  public class SQLiteConsoleTests
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and its own
    /// console.
    /// </summary>
    private readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    private readonly MainViewModel Console = new MainViewModel();

    private string File(string name) { return Path.Combine(Folder, name); }

    /// <summary>
    /// This libc call writes the link target without a trailing zero byte and returns its length,
    /// or -1 on failure.
    /// </summary>
    [DllImport("libc")]
    private static extern int readlink(string path, byte[] target, int size);

    // Whether this process still holds the file open (Linux: its descriptors in /proc/self/fd).
    private static bool IsOpen(string file)
    {
      var target = new byte[4096];
      // Only the first n bytes hold the path, so the rest of the reused buffer is ignored.
      return Directory.GetFiles("/proc/self/fd").Any(x => { int n = readlink(x, target, target.Length); return n > 0 && Encoding.UTF8.GetString(target, 0, n) == file; });
    }

    // Types a command into the prompt and presses Enter, returning what the executor answered.
    private string Run(string command)
    {
      // Setting Command first makes the execute command available. The console echoes the command
      // before its answer, which is checked as the next-to-last output line.
      Console.Command = command;
      Assert.True(Console.ExecuteCommandCommand.CanExecute(null));
      Console.ExecuteCommandCommand.Execute(null);
      Assert.Equal("\nExecuting Command: " + command, Console.Output[Console.Output.Count - 2]);
      return Console.Output.Last();
    }

    [Fact]
    public void ConnectCreateInsertAndSelect()
    {
      Assert.StartsWith("Connection changed to", Run("!CONNECT " + File("a.db") + ":secret"));
      Run("CREATE TABLE People (Id INTEGER, Name varchar(20))");
      Run("INSERT INTO People VALUES (1, 'Ann')");
      Run("INSERT INTO People VALUES (2, 'Bob')");
      // Each row, header included, is one line with every value followed by a comma and a tab.
      Assert.Equal("Id,\tName,\t\n1,\tAnn,\t\n2,\tBob,\t\n", Run("SELECT Id, Name FROM People ORDER BY Id"));
      // Statements are finalized, so closing really releases the file.
      Run("!CLOSE");
      // No descriptor of this process points at the database any more.
      Assert.False(IsOpen(File("a.db")));
    }

    [Fact]
    public void ControlCommands()
    {
      Assert.Contains("NOT connected.", Run("!STATUS"));
      // Without a connection, SQL gets the same answer as an unknown control command.
      Assert.Equal("Not Fully Implemented", Run("SELECT 1"));
      Assert.Equal("Not Fully Implemented", Run("!nonsense"));
      Assert.Contains("Control Commands:", Run("!HELP"));
      // help works without the '!', and control commands ignore case, as '!status' shows.
      Assert.Contains("Control Commands:", Run("help"));
      Run("!CONNECT " + File("b.db"));
      Assert.Contains("Connected to: ", Run("!status"));
      Assert.StartsWith("Something went wrong", Run("SELEC 1"));
      // '!!' reruns the previous command and prefixes its answer with that command.
      Assert.StartsWith("Executing Last Command: \"SELEC 1\"\nSomething went wrong", Run("!!"));
      Assert.Equal("Connection Closed", Run("!CLOSE"));
      Assert.Contains("NOT connected.", Run("!STATUS"));
      Assert.Equal("Not Fully Implemented", Run("SELECT 1"));
    }

    [Fact]
    public void SetPasswordEncryptsTheFile()
    {
      // Changing the key needs an open connection.
      Assert.Equal("Not connected to a databse.", Run("!SET PASSWORD pw"));
      // SQLCipher changes the key of an encrypted file; a plain file stays plain.
      Run("!CONNECT " + File("c.db") + ":first");
      Run("CREATE TABLE T (X INTEGER)");
      Assert.Equal("Password Changed", Run("!SET PASSWORD middle"));
      // '!ChangePassword' is a second spelling of the same command, and the key is now 'second'.
      Assert.Equal("Password Changed", Run("!ChangePassword second"));
      Run("!CLOSE");
      Run("!CONNECT " + File("c.db") + ":first");
      // The first key no longer opens the file.
      Assert.StartsWith("Something went wrong", Run("SELECT COUNT(*) FROM T"));
      Run("!CONNECT " + File("c.db") + ":second");
      Assert.Equal("COUNT(*),\t\n0,\t\n", Run("SELECT COUNT(*) FROM T"));
    }

    [Fact]
    public void RunScriptFile()
    {
      System.IO.File.WriteAllText(File("s.sql"), "CREATE TABLE T (X INTEGER);\nINSERT INTO T VALUES (7);\nINSERT INTO T VALUES (8);\n");
      Run("!CONNECT " + File("d.db"));
      Run("!RUN " + File("s.sql"));
      Assert.Equal("X,\t\n7,\t\n8,\t\n", Run("SELECT X FROM T"));
      // The script file is closed once read, so it can be edited again.
      System.IO.File.WriteAllText(File("s.sql"), "INSERT INTO T VALUES (9);\n");
      // A missing script gives an error instead of running.
      Assert.StartsWith("Failed to open script file", Run("!RUN " + File("missing.sql")));
    }

    [Fact]
    public void HistoryWalksUpAndDown()
    {
      Run("!STATUS");
      Run("!HELP");
      // Up walks from the newest command to older ones and stays at the oldest.
      Console.HistoryUpCommand.Execute(null);
      Assert.Equal("!HELP", Console.Command);
      Console.HistoryUpCommand.Execute(null);
      Assert.Equal("!STATUS", Console.Command);
      Console.HistoryUpCommand.Execute(null);
      Assert.Equal("!STATUS", Console.Command);
      Console.HistoryDownCommand.Execute(null);
      Assert.Equal("!HELP", Console.Command);
      // Down past the newest command clears the prompt, and an empty prompt cannot be executed.
      Console.HistoryDownCommand.Execute(null);
      Assert.Equal("", Console.Command);
      Assert.False(Console.ExecuteCommandCommand.CanExecute(null));
    }

    [Fact]
    public void ExecutorConnectsFromItsConstructor()
    {
      bool error;
      // The constructor connects at once, so commands run without a !CONNECT.
      var executor = new SQLiteExecutor(File("e.db") + ":key");
      Assert.Contains("Connected to: ", executor.ExecuteCommand("!STATUS", out error));
      Assert.Equal("V,\t\n5,\t\n", executor.ExecuteCommand("SELECT 5 AS V", out error));
      Assert.False(error);
    }
  }
}
