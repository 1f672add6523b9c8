// Stand-in for the Gurock SmartInspect logging library, which no package registry serves.
// Only the members that the project calls: an enabled instance writes each entry at or above its
// Level as one text line, appended to the file of a file(filename=...) connection, or handed to
// System.Diagnostics.Trace for a tcp(...) connection (the desktop viewer is not here).
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gurock.SmartInspect
{
    /// <summary>
    /// Log levels, lowest first.
    /// </summary>
    public enum Level
    {
        Debug,
        Verbose,
        Message,
        Warning,
        Error,
        Fatal,
        Control
    }

    public enum ClockResolution
    {
        Standard,
        High
    }

    /// <summary>
    /// Holds the settings and connections that the sessions write through.
    /// </summary>
    public class SmartInspect : IDisposable
    {
        private static readonly object _writeLock = new object();

        public SmartInspect(string appName)
        {
            AppName = appName;
            DefaultLevel = Level.Message;
        }

        public string AppName { get; set; }
        public Level DefaultLevel { get; set; }
        public Level Level { get; set; }
        public ClockResolution Resolution { get; set; }
        public string Connections { get; set; }
        public bool Enabled { get; set; }

        public Session AddSession(string sessionName)
        {
            return new Session(this, sessionName);
        }

        public void Dispose()
        {
            Enabled = false;
        }

        internal void Write(Level level, string sessionName, string title, string value)
        {
            if (!Enabled || level < Level)
                return;

            // Resolution is not read here: timestamps always come from DateTime.Now, whereas
            // SmartInspect takes them from a high-resolution clock when Resolution is High.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}\t{4}", DateTime.Now, level, sessionName, title, value);
            lock (_writeLock)
            {
                foreach (Match connection in Regex.Matches(Connections ?? string.Empty, @"(\w+)\(([^)]*)\)"))
                {
                    // Each entry goes to the file as one tab-separated text line (time, level,
                    // session, title, value), whereas SmartInspect's file protocol writes binary
                    // log packets; this stub also reads no connection option but filename.
                    if (connection.Groups[1].Value == "file")
                        File.AppendAllText(Regex.Match(connection.Groups[2].Value, @"filename=([^,]*)").Groups[1].Value.Trim(), line + Environment.NewLine);
                    else if (connection.Groups[1].Value == "tcp")
                        Trace.WriteLine(line);
                }
            }
        }
    }

    /// <summary>
    /// A named source of log entries.
    /// </summary>
    public class Session
    {
        private readonly SmartInspect _parent;
        private readonly string _name;

        internal Session(SmartInspect parent, string name)
        {
            _parent = parent;
            _name = name;
        }

        public void LogMessage(string message, params object[] args)
        {
            _parent.Write(Level.Message, _name, args.Length == 0 ? message : string.Format(message, args), null);
        }

        public void LogWarning(string message)
        {
            _parent.Write(Level.Warning, _name, message, null);
        }

        public void LogSeparator()
        {
            _parent.Write(_parent.DefaultLevel, _name, new string('-', 40), null);
        }

        public void LogString(string name, string value)
        {
            LogString(_parent.DefaultLevel, name, value);
        }

        public void LogString(Level level, string name, string value)
        {
            _parent.Write(level, _name, name, value);
        }

        public void LogInt(string name, int value)
        {
            _parent.Write(_parent.DefaultLevel, _name, name, value.ToString());
        }

        public void LogObject(string title, object instance)
        {
            LogObject(_parent.DefaultLevel, title, instance);
        }

        public void LogObject(Level level, string title, object instance)
        {
            _parent.Write(level, _name, title, instance == null ? "null" : instance.ToString());
        }

        public void LogArray(string title, IEnumerable array)
        {
            LogCollection(title, array);
        }

        public void LogCollection(string title, IEnumerable collection)
        {
            _parent.Write(_parent.DefaultLevel, _name, title, string.Join("; ", collection.Cast<object>()));
        }

        public void LogException(Exception exception)
        {
            LogException(exception.GetType().Name, exception);
        }

        public void LogException(string title, Exception exception)
        {
            _parent.Write(Level.Error, _name, title, exception.ToString());
        }

        public void EnterMethod(string methodName)
        {
            EnterMethod(_parent.DefaultLevel, methodName);
        }

        public void EnterMethod(Level level, string methodName)
        {
            _parent.Write(level, _name, "Enter " + methodName, null);
        }

        public void LeaveMethod(string methodName)
        {
            LeaveMethod(_parent.DefaultLevel, methodName);
        }

        public void LeaveMethod(Level level, string methodName)
        {
            _parent.Write(level, _name, "Leave " + methodName, null);
        }

        /// <summary>
        /// Fits AppDomain.UnhandledException: logs the unhandled exception.
        /// </summary>
        public void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            _parent.Write(Level.Error, _name, "Unhandled exception", Convert.ToString(e.ExceptionObject));
        }
    }

    /// <summary>
    /// The ready instance with its main session.
    /// </summary>
    public static class SiAuto
    {
        public static readonly Session Main = new SmartInspect("Auto").AddSession("Main");
    }
}
