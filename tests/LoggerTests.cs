/*
 * Tests the Logger's targets and file modes, each in a fresh temporary working folder, because the
 * logger writes test.log and test.xml there. Writes made before BeginLogging are dropped. After
 * it, an entry reaches the text file, the XML file, LogText, the trace listeners and EntryAdded.
 * Files are read back only after EndLogging or a false LoggingEnabled has closed them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Logging;
using Xunit;

namespace Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Collects whatever reaches the trace listeners, which Debug output also goes to, so the
        /// test can inspect it.
        /// </summary>
        private class DebugCapture : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();

            public override void Write(string message)
            {
                Text.Append(message);
            }

            public override void WriteLine(string message)
            {
                Text.AppendLine(message);
            }
        }

        /// <summary>
        /// The logger writes its files in the working folder: each test gets an empty one.
        /// </summary>
        public LoggerTests()
        {
            // A new GUID-named folder per test keeps files left by other tests or runs out of the
            // mode checks.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>
        /// Deserializes the whole XML log into its entries, so the file must be complete when this
        /// is called.
        /// </summary>
        private static List<LogFileLogEntry> readXml(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return ((LogFile)new XmlSerializer(typeof(LogFile)).Deserialize(stream)).LogEntry;
            }
        }

        /// <summary>
        /// One full session: logging begins, one value is written, and logging ends, which closes
        /// the files.
        /// </summary>
        private static void session(LoggingTargets targets, LoggingMode mode, string value)
        {
            Logger logger = new Logger("test", targets, mode);
            logger.BeginLogging();
            logger.Write(value);
            logger.EndLogging();
        }

        [Fact]
        public void WriteReachesEveryTargetWithItsPrefixOnceLoggingBegins()
        {
            Logger logger = new Logger("test", LoggingTargets.TextFile | LoggingTargets.XmlFile | LoggingTargets.String | LoggingTargets.Debug, LoggingMode.Create);
            logger.LogDateTime = true;
            List<string> added = new List<string>();
            logger.EntryAdded += (sender, e) => added.Add(e.EntryText);
            DebugCapture debug = new DebugCapture();
            Trace.Listeners.Add(debug);
            string entry;
            try
            {
                // Before BeginLogging, no target is written and EntryAdded is not raised.
                logger.Write("IO", "before");
                Assert.Empty(added);

                logger.BeginLogging();
                logger.Write("IO", "hello {0}", 1);
                entry = Assert.Single(added);
                Assert.StartsWith("[IO] ", entry);
                Assert.EndsWith(": hello 1", entry);
                // With LogDateTime the entry reads "[IO] ", then a date and time, then ": hello
                // 1". Cutting the 5 prefix characters and the 9 suffix characters must leave text
                // that parses as a date.
                DateTime.Parse(entry.Substring(5, entry.Length - 5 - 9));
                Assert.Equal(entry + Environment.NewLine, logger.LogText);
                // Contains is used because other output may also reach the trace listeners.
                Assert.Contains(entry + Environment.NewLine, debug.Text.ToString());
                logger.EndLogging();
            }
            finally
            {
                Trace.Listeners.Remove(debug);
            }

            // The XML entry keeps the whole text as Message and the prefix alone as Description.
            Assert.Equal(entry + Environment.NewLine, File.ReadAllText("test.log"));
            LogFileLogEntry xmlEntry = Assert.Single(readXml("test.xml"));
            Assert.Equal(entry, xmlEntry.Message);
            Assert.Equal("IO", xmlEntry.Description);
        }

        [Fact]
        public void ModesDecideWhatEarlierSessionsLeave()
        {
            // Create overwrites the file in each session, so only the last value remains.
            session(LoggingTargets.TextFile, LoggingMode.Create, "one");
            session(LoggingTargets.TextFile, LoggingMode.Create, "two");
            Assert.Equal("two" + Environment.NewLine, File.ReadAllText("test.log"));

            // Append adds to the existing text file and keeps earlier XML entries, giving two XML
            // entries after two Append sessions.
            session(LoggingTargets.TextFile | LoggingTargets.XmlFile, LoggingMode.Append, "three");
            session(LoggingTargets.TextFile | LoggingTargets.XmlFile, LoggingMode.Append, "four");
            Assert.Equal("two" + Environment.NewLine + "three" + Environment.NewLine + "four" + Environment.NewLine, File.ReadAllText("test.log"));
            Assert.Equal(2, readXml("test.xml").Count);

            File.Delete("test.log");
            // Enumerate writes each session to the next numbered file: test0.log first, then
            // test1.log.
            session(LoggingTargets.TextFile, LoggingMode.Enumerate, "five");
            session(LoggingTargets.TextFile, LoggingMode.Enumerate, "six");
            Assert.Equal("five" + Environment.NewLine, File.ReadAllText("test0.log"));
            Assert.Equal("six" + Environment.NewLine, File.ReadAllText("test1.log"));
        }

        [Fact]
        public void LoggingEnabledEndsWithTheXmlFileAndBeginsAgain()
        {
            Logger logger = new Logger("test", LoggingTargets.XmlFile, LoggingMode.Create);
            // Setting LoggingEnabled begins or ends logging, so the XML file is complete and
            // readable once it turns false.
            logger.LoggingEnabled = true;
            logger.Write("one");
            logger.LoggingEnabled = false;
            Assert.Equal("one", Assert.Single(readXml("test.xml")).Message);

            // A write made while disabled is dropped, and the next enable starts the Create file
            // over, so only "two" remains.
            logger.Write("dropped");
            logger.LoggingEnabled = true;
            logger.Write("two");
            logger.LoggingEnabled = false;
            Assert.Equal("two", Assert.Single(readXml("test.xml")).Message);
        }
    }
}
