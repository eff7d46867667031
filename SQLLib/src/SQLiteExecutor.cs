/*
 * Wraps a System.Data.SQLite connection behind a text command interpreter. ExecuteCommand takes
 * one line of input and routes it: lines starting with "help" get the help text, lines starting
 * with '!' go to ExecuteControlCommand, and everything else is sent to the database as SQL. SQL
 * results come back as comma-and-tab separated text that is also echoed to the console. Control
 * commands open, close and re-key the connection, show status, repeat the previous command or run
 * a script file, whose statements loop back through ExecuteCommand. The Connection object and the
 * IsConnected and ConnectionIsValid flags are shared state: SQL, password changes and scripts run
 * only when both flags are true, and only a successful SetConnection sets both to true.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;

namespace SQLLib
{
    public class SQLiteExecutor
    {
        /// <summary>
        /// Null until the first SetConnection call. Each later SetConnection closes and replaces
        /// it, and !close closes it but keeps the object, so DisplayStatus can still read its
        /// DataSource.
        /// </summary>
        SQLiteConnection Connection;
        /// <summary>
        /// True only after the most recent SetConnection opened successfully. A failed open sets it
        /// false while leaving IsConnected as it was, which is the state DisplayStatus reports as
        /// "Failed to connect".
        /// </summary>
        private bool ConnectionIsValid = false;
        /// <summary>
        /// Set true by a successful SetConnection and set false only by !close.
        /// </summary>
        private bool IsConnected = false;

        // For persistence sake, we'll keep track of the last command passed.
        private string LastCommand = "!help";

        /// <summary>
        /// Starting with "!help" means a "!!" entered before any other input shows the help text.
        /// </summary>
        public SQLiteExecutor() { LastCommand = "!help"; }
        /// <summary>
        /// Connects at once, but the status text and error flag from SetConnection are discarded. A
        /// failed open shows up later, through !status or through SQL no longer running.
        /// </summary>
        public SQLiteExecutor(string connection) : this() { bool error; SetConnection(connection, out error); }

        // Returns the result of the passed command.
        public string ExecuteCommand(string command, out bool error)
        {
            error = false;

            // The test is a case-insensitive prefix, so "help", "HELP me" and "helpful" all show
            // help, while "!help" is handled by the control branch. The length checks keep
            // Substring from throwing on shorter input.
            if ((command.Length >= 4) && (command.Substring(0, 4).Equals("help", StringComparison.CurrentCultureIgnoreCase)))
            {

                LastCommand = command;
                return DisplayHelp();
            } else if ((command.Length >= 1) && (command[0] == '!'))
            {
                // LastCommand is not set here; ExecuteControlCommand decides, so that "!!" itself
                // is never stored and can be repeated.
                return ExecuteControlCommand(command, out error);
            } else
            {
                LastCommand = command;
                try
                {
                    // When either flag is false, no SQL is sent and the using block is skipped.
                    // The method then falls through to the "Not Fully Implemented" text with error
                    // still false.
                    if (IsConnected && ConnectionIsValid)
                    using (SQLiteCommand cmd = new SQLiteCommand(command, Connection))
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // Output layout is a header line of column names, then one line per row,
                        // with every field followed by ",\t". For example, columns id and name
                        // with one row (1, "a") give "id,\tname,\t\n1,\ta,\t\n".
                        StringBuilder ret = new StringBuilder();

                        // Display those headers
                        int FieldCount = reader.FieldCount;
                        string[] headers = new string[FieldCount];
                        // Column types are read once from the reader and used to choose the cast
                        // for every row.
                        Type[] FieldTypes = new Type[FieldCount];
                        object[] values = new object[FieldCount];

                        for (int i = 0; i < FieldCount; i++)
                        {

                            headers[i] = reader.GetName(i);
                            Console.Write(headers[i] + ",\t");
                            ret.Append(headers[i] + ",\t");

                            // Determine the data types
                            FieldTypes[i] = reader.GetFieldType(i);
                            
                        }
                        
                        Console.Write("\n");
                        ret.Append("\n");

                        while (reader.Read() ) // Loops through all the results.
                        {
                            // GetValues refills the same array for each row, so values only ever
                            // holds the current row.
                            reader.GetValues(values);
                            for (int i = 0; i < FieldCount; i++)
                            {
                                // Each branch casts with "as T?", so a NULL column (DBNull) prints
                                // as an empty field rather than throwing. So does a value whose
                                // runtime type differs from the reported field type.
                                if (FieldTypes[i] == typeof(int))
                                {
                                    Console.Write((values[i] as int?) + ",\t");
                                    ret.Append((values[i] as int?) + ",\t");
                                } else if (FieldTypes[i] == typeof(System.Int64))
                                {
                                    Console.Write((values[i] as Int64?) + ",\t");
                                    ret.Append((values[i] as Int64?) + ",\t");
                                } else if (FieldTypes[i] == typeof(System.Int16))
                                {
                                    Console.Write((values[i] as Int16?) + ",\t");
                                    ret.Append((values[i] as Int16?) + ",\t");
                                } else if (FieldTypes[i] == typeof(string))
                                {
                                    Console.Write((values[i] as string) + ",\t");
                                    ret.Append((values[i] as string) + ",\t");
                                } else if (FieldTypes[i] == typeof(bool))
                                {
                                    Console.Write((values[i] as bool?) + ",\t");
                                    ret.Append((values[i] as bool?) + ",\t");
                                } else if (FieldTypes[i] == typeof(decimal))
                                {
                                    Console.Write((values[i] as decimal?) + ",\t");
                                    ret.Append((values[i] as decimal?) + ",\t");
                                } else if (FieldTypes[i] == typeof(DateTime))
                                {
                                    Console.Write((values[i] as DateTime?) + ",\t");
                                    ret.Append((values[i] as DateTime?) + ",\t");
                                } else if (FieldTypes[i] == typeof(double))
                                {
                                    Console.Write((values[i] as double?) + ",\t");
                                    ret.Append((values[i] as double?) + ",\t");
                                } else if (FieldTypes[i] == typeof(byte))
                                {
                                    Console.Write((values[i] as byte?) + ",\t");
                                    ret.Append((values[i] as byte?) + ",\t");
                                } else if (FieldTypes[i] == typeof(float))
                                {
                                    Console.Write((values[i] as float?) + ",\t");
                                    ret.Append((values[i] as float?) + ",\t");
                                } else if (FieldTypes[i] == typeof(Guid))
                                {
                                    Console.Write((values[i] as Guid?) + ",\t");
                                    ret.Append((values[i] as Guid?) + ",\t");
                                } else
                                {
                                    // Columns of any other type, such as byte arrays, print the
                                    // type name followed by "is unhandled" in each row instead of
                                    // a value.
                                    Console.Write(FieldTypes[i] + " is unhandled,\t");
                                    ret.Append(FieldTypes[i] + " is unhandled,\t");
                                }
                            }
                            Console.Write("\n");
                            ret.Append("\n");

                        }

                        // The return sits inside the using blocks, so the reader and command are
                        // disposed before the caller receives the text.
                        return ret.ToString();
                    }
                }
                catch (Exception e)
                {
                    error = true;
                    // Failures while preparing or reading the statement land here. Newlines in the
                    // message are indented with a tab so multi-line errors stay under the heading;
                    // console output already written is not undone.
                    return "Something went wrong. Error Message:\n\t "+ e.Message.Replace("\n", "\n\t");
                }

                return "Not Fully Implemented";
            }
        }

        // Responds to commands that control the database interface.
        private string ExecuteControlCommand(string command, out bool error)
        {
            // Repeat the last command.
            if ((command.Length == 2) && (command.Equals("!!", StringComparison.CurrentCultureIgnoreCase)))
            {
                // "!!" does not overwrite LastCommand, so entering it twice runs the same command
                // twice, and error comes from the repeated ExecuteCommand call. LastCommand can
                // never be "!!", so this cannot call itself again.
                return "Executing Last Command: \"" + LastCommand + "\"\n" + ExecuteCommand(LastCommand, out error);
            } else
            {
                // Every other control command, including ones that match nothing below, becomes
                // the new LastCommand before it runs.
                LastCommand = command;
                error = false;
                // These are prefix matches, so "!helpX" and "!statusX" are accepted, while !exit
                // and !close must match exactly.
                if ((command.Length >= 5) && (command.Substring(0,5).Equals("!help", StringComparison.CurrentCultureIgnoreCase)))
                {
                    return DisplayHelp();
                } else if ((command.Length >= 7) && (command.Substring(0, 7).Equals("!status", StringComparison.CurrentCultureIgnoreCase)))
                {
                    return DisplayStatus();
                } else if ((command.Length == 5) && (command.Equals("!exit", StringComparison.CurrentCultureIgnoreCase)))
                {
                    // This closes the connection and ends the whole process with exit code 0.
                    if (Connection != null) { Connection.Close(); }
                    // Environment.Exit does not return, so this branch needs no return statement.
                    Environment.Exit(0);
                } else if ((command.Length == 6) && (command.Equals("!close", StringComparison.CurrentCultureIgnoreCase)))
                {
                    try
                    {
                        // A successful close clears IsConnected and ConnectionIsValid, so the
                        // status reports not connected and no SQL is sent to the closed connection.
                        // When nothing was ever connected, Connection is null and the catch below
                        // handles it.
                        Connection.Close();
                        IsConnected = false;
                        ConnectionIsValid = false;
                        return "Connection Closed";
                    } catch (Exception)
                    {
                        error = true;
                        return "Connection failed to close.  Perhaps we weren't connected?";
                    }
                } else if ((command.Length >= 11) && (command.Substring(0, 11).Equals("!ConnectTo ", StringComparison.CurrentCultureIgnoreCase)))
                {
                    // "!Connect To x" also starts with "!Connect ", so the "!Connect To " test
                    // must stay ahead of the "!Connect " test. Otherwise "To x" would be passed on
                    // as the file name.
                    return SetConnection(command.Substring(11), out error);
                } else if ((command.Length >= 12) && (command.Substring(0, 12).Equals("!Connect To ", StringComparison.CurrentCultureIgnoreCase)))
                {
                    return SetConnection(command.Substring(12), out error);
                } else if ((command.Length >= 9) && (command.Substring(0, 9).Equals("!Connect ", StringComparison.CurrentCultureIgnoreCase)))
                {
                    return SetConnection(command.Substring(9), out error);
                } else if ((command.Length >= 17) && (command.Substring(0, 17).Equals("!Change Password ", StringComparison.CurrentCultureIgnoreCase)))
                {
                    // Everything after the prefix, spaces included, is passed on as the new
                    // password.
                    return ChangePassword(command.Substring(17), out error);
                } else if ((command.Length >= 16) && (command.Substring(0, 16).Equals("!ChangePassword ", StringComparison.CurrentCultureIgnoreCase)))
                {
                    return ChangePassword(command.Substring(16), out error);
                } else if ((command.Length >= 14) && (command.Substring(0, 14).Equals("!Set Password ", StringComparison.CurrentCultureIgnoreCase)))
                {
                    return ChangePassword(command.Substring(14), out error);
                } else if ((command.Length >= 13) && (command.Substring(0, 13).Equals("!SetPassword ", StringComparison.CurrentCultureIgnoreCase)))
                {
                    return ChangePassword(command.Substring(13), out error);
                } else if ((command.Length >= 5) && (command.Substring(0, 5).Equals("!run ", StringComparison.CurrentCultureIgnoreCase)))
                {
                    // The remainder is used as the file path exactly as typed; quotes are not
                    // stripped here, unlike in SetConnection.
                    return RunScriptFile(command.Substring(5), out error);
                }
      

                // Unrecognised '!' commands return this text with error false.
                return "Not Fully Implemented";
            }
        }
        private string DisplayHelp() // This routine displays help information.
        {
            
            // Lists each control command with its aliases; the tabs only line up the description
            // column.
            StringBuilder ret = new StringBuilder();

            ret.Append("\n");
            ret.AppendLine("Control Commands:");
            ret.AppendLine("    !HELP\t\t\t\t--Display this list.");
            ret.AppendLine("    !STATUS\t\t\t--Display the current status of connected database.");
            ret.AppendLine("    !!\t\t\t\t--Repeat the last command.");
            ret.AppendLine("    !EXIT\t\t\t\t--Close this program.");
            ret.Append("    !CONNECT File[:Password]\t--Connects to the database found in the specified file.  ");
            ret.Append("A password must be provided if the file requires one.\n");
            ret.Append("    !CONNECTTO File[:Password]\t--Same as !CONNECT.\n");
            ret.Append("    !CONNECT TO File[:Password]\t--Same as !CONNECT.\n");
            ret.AppendLine("    !CLOSE\t\t\t--Close the connection to the database.");
            ret.AppendLine("    !RUN script file\t\t\t--Runs the commands in a script file.");
            ret.AppendLine("    !SET PASSWORD password\t--Sets or Changes the current database's password.");
            ret.AppendLine("    !SETPASSWORD password\t--Same as !SET PASSWORD.");
            ret.AppendLine("    !CHANGE PASSWORD password\t--Same as !SET PASSWORD.");
            ret.AppendLine("    !CHANGEPASSWORD password\t--Same as !SET PASSWORD.");
            ret.Append("\n");
            ret.AppendLine("SQLite Commands:");
            return ret.ToString();
        }
        private string DisplayStatus() // Displays connection status.
        {
            // Reads only the two flags and Connection.DataSource. The invalid case shows the data
            // source of the connection that failed to open, because SetConnection replaces
            // Connection before opening it. Before any attempt the output is "NOT connected.",
            // even though Connection is null.
            StringBuilder ret = new StringBuilder();

            ret.Append("\n");
            ret.Append("STATUS: \n    ");
            if (!IsConnected)
            {
                ret.Append("    NOT connected.");
            } else
            {
                if (!ConnectionIsValid)
                {
                    ret.Append("    Failed to connect to: " + Connection.DataSource);
                    ret.Append("\n");
                } else {
                    ret.Append("    Connected to: " + Connection.DataSource);
                    ret.Append("\n");
                }
            }
            return ret.ToString();
        }
        private string SetConnection(string connection, out bool error) // Changes the connection.
        {
            
            // Quotes are removed and the text is split on ':', which catches a drive-letter colon
            // as well as the password separator. "test.db" gives db test.db, and "test.db:pw"
            // gives db test.db with password pw. "C:\data\test.db" splits into "C" and
            // "\data\test.db", which the drive test rejoins. "C:\data\test.db:pw" is the
            // three-part case. Any other three-part input, or four or more parts, leaves db empty.
            string[] parameter = connection.Replace("\"", "").Split(':');
            string db = "";
            string pwd = "";

            if (parameter.Length == 1)
            {
                db = parameter[0];
            } else if (parameter.Length == 2)
            {
                // A one-letter first part followed by a backslash is read as a drive letter, not
                // as a file name with a password.
                if ((parameter[0].Length == 1) && (parameter[1][0] == '\\'))
                {
                    db = parameter[0] + ':' + parameter[1];
                } else
                {
                    db = parameter[0];
                    pwd = parameter[1];
                }
            } else if (parameter.Length == 3)
            {
                if ((parameter[0].Length == 1) && (parameter[1][0] == '\\'))
                {
                    db = parameter[0] + ':' + parameter[1];
                    pwd = parameter[2];
                }
            }

            // For example, db test.db and password pw give "Data
            // Source=test.db;Version=3;Password=pw;". With no password the Password key is left
            // out.
            StringBuilder con = new StringBuilder();
            con.Append("Data Source=");
            con.Append(db);
            con.Append(";Version=3;");
            if (pwd != "")
            {
                con.Append("Password=");
                con.Append(pwd);
                con.Append(";");
            }

            // Close existing connection.
            try
            {
                // On the first call Connection is null, so this throws and the catch only logs it.
                // A close failure never stops the new connection from being created.
                Connection.Close();
            } catch (Exception e)
            {
                Debug.WriteLine("ERROR: Minor.  Caught an excpetion while closing the current connection.\n" + e.Message);
            }

            // Replaced before opening, so after a failed open the old connection is gone and
            // Connection holds the one that failed.
            Connection = new SQLiteConnection(con.ToString());

            try
            {
                Connection.Open();
            } catch (Exception e)
            {
                // Only ConnectionIsValid is cleared; IsConnected keeps its previous value. A
                // failed reconnect after a good connection therefore reads as "Failed to connect"
                // in the status, and SQL is refused.
                ConnectionIsValid = false;
                error = true;
                return "ERROR: Connection Failed!\n  Error message: " + e.Message;
            }

            error = false;
            IsConnected = true;
            ConnectionIsValid = true;
            // The reported name is db, which is empty when none of the parsing cases matched.
            return "Connection changed to \"" + db + "\".";
        }
        private string ChangePassword(string password, out bool error) // Changes the Database's Password...
        {
            // Both flags must be true. These checks also keep ChangePassword from reaching a null
            // Connection, since IsConnected only becomes true after a successful open.
            if (!IsConnected)
            {
                error = true;
                return "Not connected to a databse.";
            } else if (!ConnectionIsValid)
            {
                error = true;
                return "The current Database connection is invalid.  No change made";
            } else
            {
                try
                {
                    // The password stored in the open database changes, but no connection string
                    // is updated. Reconnecting to the same file afterwards needs the new password.
                    Connection.ChangePassword(password);
                    error = false;
                    return "Password Changed";
                } catch (Exception e)
                {
                    error = true;
                    return "Password Change FAILED.  \n\tError Message:" + e.Message.Replace("\n", "\n\t");
                }
            }
        }
        private string RunScriptFile(string file, out bool error) // Runs a script file...
        {
            error = false;
            StringBuilder ret = new StringBuilder();
            // Scripts need the same two flags as password changes.
            if (!IsConnected)
            {
                error = true;
                return "Not connected to a Database";
            } else if (!ConnectionIsValid)
            {
                error = true;
                return "Database Connection is not valid.";
            } else
            {
                try
                {
                    string[] cmds;
                    using (StreamReader reader = new StreamReader(file))
                    {
                        // The whole file is read and the reader closed before any statement runs.
                        // Splitting on ';' yields each statement without its ';', usually with the
                        // preceding line break at its start.
                        cmds = reader.ReadToEnd().Split(';');
                    }
                    foreach (string cmd in cmds)
                    {
                        // Pieces of two characters or fewer, such as the trailing newline after
                        // the last ';', are skipped. The error flag is set if any statement failed.
                        if (cmd.Length > 2) // Don't bother with empty or near-empty commands.
                        {
                            bool failed;
                            // Each piece goes through ExecuteCommand, so a piece beginning exactly
                            // with '!' or "help" runs as a control or help command. Each SQL piece
                            // also becomes LastCommand, so after a script "!!" repeats its last
                            // statement rather than the !run line.
                            ret.Append(ExecuteCommand(cmd, out failed));
                            ret.Append("\n");
                            error |= failed;
                        }
                    }

                    // Results of all executed pieces are joined, with an extra newline after each.
                    return ret.ToString();
                } catch (Exception e)
                {
                    // Exceptions escaping the try, such as a missing file, discard any output
                    // gathered so far.
                    error = true;
                    return "Failed to open script file.  \n\tError Message: \n\t" + e.Message.Replace("\n", "\n\t");
                }
            }
        }
    }
}
