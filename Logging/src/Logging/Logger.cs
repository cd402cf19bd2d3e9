/*
 * Logger sends each message to any mix of console, debug output, an in-memory string, a text file
 * and an XML file, chosen by flags. Enabling logging opens the sinks according to LoggingMode.
 * Each Write then builds a prefixed line in WriteActual, sends it to every selected target and
 * raises EntryAdded. Text lines go to disk as they arrive, but XML entries collect in an in-memory
 * LogFile that is written to disk only by EndLogging. Sinks are created only when logging begins,
 * so a target flag added afterwards has no sink opened for it.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace Logging
{
    /// <summary>
    /// Each value is a distinct bit, so targets combine with |, for example Console | TextFile is
    /// 3.
    /// </summary>
    [Flags]
    public enum LoggingTargets
    {
        None = 0,
        Console = 1,
        TextFile = 2,
        XmlFile = 4,
        Debug = 8,
        String = 16
    }

    /// <summary>
    /// Create overwrites Name.log or Name.xml, Append keeps their existing content, and Enumerate
    /// opens a numbered file whose suffix is the count of matching files already present.
    /// </summary>
    public enum LoggingMode
    {
        Create,
        Append,
        Enumerate
    }

    /// <summary>
    /// Carries the fully prefixed line, not the raw value, to EntryAdded handlers.
    /// </summary>
    public class LoggerEventArgs : EventArgs
    {
        public string EntryText
        {
            get;
            private set;
        }

        public LoggerEventArgs(string i_EntryText)
        {
            EntryText = i_EntryText;
        }
    }


    public class Logger
    {
        #region Private Members

        /// <summary>
        /// Holds the in-memory XML log, which is filled only when the XmlFile target is selected
        /// and saved to m_LogXmlPath by EndLogging.
        /// </summary>
        LogFile m_LogXml;
        string m_LogXmlPath;
        TextWriter m_LogTxt;
        /// <summary>
        /// Collects lines for the String target; EndLogging sets it to null, so LogText returns
        /// null once logging stops.
        /// </summary>
        StringBuilder m_StringBuilder;
        bool m_LoggingEnabled;

        /// <summary>
        /// Taken only when ThreadSafe is true.
        /// </summary>
        private object lockObject = new object();

        #endregion

        #region Public Events

        /// <summary>
        /// Raised once for every entry written while logging is enabled, whatever targets are
        /// selected.
        /// </summary>
        public event EventHandler<LoggerEventArgs> EntryAdded;

        #endregion

        #region Public Properties

        /// <summary>
        /// The setter acts only on a change of state, so assigning the current value does not
        /// reopen or close any file.
        /// </summary>
        public bool LoggingEnabled
        {
            get
            {
                return m_LoggingEnabled;
            }
            set
            {
                if (value && !m_LoggingEnabled)
                {
                    BeginLogging();
                }
                else if (!value && m_LoggingEnabled)
                {
                    EndLogging();
                }
            }
        }

        /// <summary>
        /// When true, only WriteActual runs under the lock; the LoggingEnabled check in Write and
        /// BeginLogging or EndLogging do not.
        /// </summary>
        public bool ThreadSafe { get; set; }

        public string Name { get; private set; }

        public LoggingTargets LoggingTargets { get; set; }

        public LoggingMode LoggingMode { get; private set; }

        public bool LogDateTime { get; set; }

        /// <summary>
        /// Returns null unless the String target was selected when logging began.
        /// </summary>
        public string LogText
        {
            get
            {
                if (m_StringBuilder == null)
                {
                    return null;
                }
                return m_StringBuilder.ToString();
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Uses Enumerate mode, so each run writes to a new numbered file.
        /// </summary>
        public Logger(string name, LoggingTargets loggingTargets) : this(name, loggingTargets, LoggingMode.Enumerate)
        {
        }

        /// <summary>
        /// Stores the settings only; no file is opened until logging is enabled.
        /// </summary>
        public Logger(string name, LoggingTargets loggingTargets, LoggingMode loggingMode)
        {
            Name = name;
            LoggingTargets = loggingTargets;
            LoggingMode = loggingMode;
            m_LogXml = null;
            m_LogTxt = null;
            m_StringBuilder = null;
            m_LogXmlPath = String.Empty;
            m_LoggingEnabled = false;
            ThreadSafe = false;
        }

        private Logger()
        {
        }
        
        public void Write(string format, params object[] args)
        {
            Write(String.Format(format, args));
        }

        public void Write(string description, string format, params object[] args)
        {
            Write(description, String.Format(format, args));
        }

        public void Write(string value)
        {
            Write(String.Empty, value);
        }

        /// <summary>
        /// All Write overloads end here, and messages are dropped while logging is disabled.
        /// </summary>
        public void Write(string description, string value)
        {
            if (LoggingEnabled)
            {
                if (ThreadSafe)
                {
                    lock (lockObject)
                    {
                        WriteActual(description, value);
                    }
                }
                else
                {
                    WriteActual(description, value);
                }
            }
        }

        /// <summary>
        /// Unlike the LoggingEnabled setter, this does not check the current state, so a second
        /// call runs OpenFiles again.
        /// </summary>
        public void BeginLogging()
        {
            m_LoggingEnabled = true;
            OpenFiles();
        }

        /// <summary>
        /// The whole XML log is written to m_LogXmlPath in one step here, so XML entries reach disk
        /// only when logging ends.
        /// </summary>
        public void EndLogging()
        {
            m_LoggingEnabled = false;
            m_StringBuilder = null;
            if (m_LogTxt != null)
            {
                m_LogTxt.Close();
            }
            if (m_LogXml != null)
            {
                SerializeXml(m_LogXmlPath, m_LogXml);
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Builds "[description] date: value". For example, description "Net" with LogDateTime on
        /// and value "up" gives "[Net] " plus the date text plus ": up". With no description and no
        /// date the line is just "up", with no colon.
        /// </summary>
        private void WriteActual(string description, string value)
        {
            DateTime dt = System.DateTime.Now;
            StringBuilder sbPrefix = new StringBuilder();
            if (description != null && description != string.Empty)
            {
                sbPrefix.Append(String.Format("[{0}]", description));
            }
            if (LogDateTime)
            {
                if (sbPrefix.Length > 0)
                {
                    sbPrefix.Append(" ");
                }
                sbPrefix.Append(dt.ToString());
            }
            if (sbPrefix.Length > 0)
            {
                sbPrefix.Append(": ");
            }
            sbPrefix.Append(value);

            value = sbPrefix.ToString();

            // The builder exists only if this flag was set when logging began.
            if ((LoggingTargets & LoggingTargets.String) == LoggingTargets.String)
            {
                m_StringBuilder.AppendLine(value);
            }
            if ((LoggingTargets & LoggingTargets.Console) == LoggingTargets.Console)
            {
                Console.WriteLine(value);
            }
            if ((LoggingTargets & LoggingTargets.Debug) == LoggingTargets.Debug)
            {
                System.Diagnostics.Debug.WriteLine(value);
            }
            if ((LoggingTargets & LoggingTargets.TextFile) == LoggingTargets.TextFile)
            {
                if (m_LogTxt != null)
                {
                    m_LogTxt.WriteLine(value);
                }
            }
            // The XML entry stores the already-prefixed line as Message, plus the raw description.
            // Date fields are filled only when LogDateTime is set, while time fields are always
            // filled.
            if ((LoggingTargets & LoggingTargets.XmlFile) == LoggingTargets.XmlFile)
            {
                if (m_LogXml != null)
                {
                    LogFileLogEntry entry = new LogFileLogEntry();
                    entry.Date = new LogFileLogEntryDate();
                    if (LogDateTime)
                    {
                        // The casts always fit, since day and month stay within byte range and the
                        // year stays within ushort range.
                        entry.Date.day = (byte)dt.Day;
                        entry.Date.month = (byte)dt.Month;
                        entry.Date.year = (ushort)dt.Year;
                    }
                    entry.Time = new LogFileLogEntryTime();
                    entry.Time.hour = (byte)dt.Hour;
                    entry.Time.minute = (byte)dt.Minute;
                    entry.Time.second = (byte)dt.Second;

                    entry.Message = value;
                    // Write(value) passes String.Empty rather than null, so such entries carry an
                    // empty Description.
                    if (description != null)
                    {
                        entry.Description = description;
                    }
                    m_LogXml.LogEntry.Add(entry);
                }
            }

            // Fires after every target is written, and inside the lock when ThreadSafe is set.
            OnEntryAdded(value);
        }

        /// <summary>
        /// Creates a sink for each selected target, using relative file names built from Name.
        /// </summary>
        private void OpenFiles()
        {
            if ((LoggingTargets & LoggingTargets.String) == LoggingTargets.String)
            {
                m_StringBuilder = new StringBuilder();
            }
            if ((LoggingTargets & LoggingTargets.TextFile) == LoggingTargets.TextFile)
            {
                if (LoggingMode == LoggingMode.Append)
                {
                    m_LogTxt = new StreamWriter(Name + ".log", true);
                }
                else if (LoggingMode == LoggingMode.Create)
                {
                    m_LogTxt = new StreamWriter(Name + ".log", false);
                }
                else if (LoggingMode == LoggingMode.Enumerate)
                {
                    // The count of files matching Name*.log becomes the suffix. For example, if
                    // app.log and app0.log exist, the count is 2 and app2.log is opened for
                    // appending.
                    string[] fileNames = Directory.GetFiles(Environment.CurrentDirectory, Name + "*.log");
                    m_LogTxt = new StreamWriter(Name + fileNames.Length.ToString() + ".log", true);
                }
            }
            if ((LoggingTargets & LoggingTargets.XmlFile) == LoggingTargets.XmlFile)
            {
                m_LogXmlPath = String.Empty;
                if (LoggingMode == LoggingMode.Append || LoggingMode == LoggingMode.Create)
                {
                    m_LogXmlPath = Name + ".xml";
                }
                else if (LoggingMode == LoggingMode.Enumerate)
                {
                    string[] fileNames = Directory.GetFiles(Environment.CurrentDirectory, Name + "*.xml");
                    m_LogXmlPath = Name + fileNames.Length.ToString() + ".xml";
                }
                // Append mode loads the existing XML so that new entries follow old ones, and
                // falls back to an empty LogFile if loading fails. Create and Enumerate start
                // empty, and the file is overwritten by EndLogging.
                if (m_LogXmlPath != string.Empty && LoggingMode == LoggingMode.Append)
                {
                    if (!DeserializeXml<LogFile>(m_LogXmlPath, out m_LogXml) || m_LogXml == null)
                    {
                        m_LogXml = new LogFile();
                    }
                }
                else if (m_LogXmlPath != string.Empty)
                {
                    m_LogXml = new LogFile();
                }
            }
        }

        /// <summary>
        /// Returns false and leaves type null on any exception, such as a missing file. DTD
        /// processing is prohibited and the resolver is null, so no DTD or external resource is
        /// processed.
        /// </summary>
        private bool DeserializeXml<T>(string xmlPath, out T type) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            bool success = true;
            FileStream fs;
            XmlTextReader reader = null;
            type = null;
            try
            {
                fs = new FileStream(xmlPath, FileMode.Open);
                reader = new XmlTextReader(fs);
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                type = (T)serializer.Deserialize(reader);
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return success;
        }

        /// <summary>
        /// FileMode.Create creates the file or truncates an existing one. The output is indented
        /// UTF-8, and any exception makes the method return false.
        /// </summary>
        private bool SerializeXml<T>(string xmlPath, T type) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            bool success = true;
            FileStream fs;
            XmlTextWriter writer = null;
            try
            {
                fs = new FileStream(xmlPath, FileMode.Create);
                writer = new XmlTextWriter(fs, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                serializer.Serialize(writer, type);
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
            return success;
        }

        /// <summary>
        /// Raises EntryAdded only when at least one handler is subscribed.
        /// </summary>
        protected void OnEntryAdded(string i_EntryText)
        {
            if (EntryAdded != null)
            {
                EntryAdded(this, new LoggerEventArgs(i_EntryText));
            }
        }
        #endregion

    }
}
