using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace PhotoLib
{
    /// <summary>
    /// The program's file and log helper. Everything it writes lies in AppDataFolder.
    /// </summary>
    public static class ClassIO
    {
        private const string LogFileName = "ElroRio.log";
        private const string LatestDateFileName = "LatestDate.txt";
        private static readonly object fileLock = new object();

        /// <summary>
        /// The ElroRio folder under the common application data folder, created on first use.
        /// </summary>
        public static string AppDataFolder
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElroRio");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }

        public static object ReadClassFile(string path, Type type)
        {
            XmlSerializer xs = new XmlSerializer(type);
            using (FileStream fs = File.OpenRead(path))
            {
                return xs.Deserialize(fs);
            }
        }

        /// <summary>
        /// Writes the object as XML to fileName in AppDataFolder, replacing any earlier file.
        /// </summary>
        public static void WriteClassFile(string fileName, object value, Type type)
        {
            XmlSerializer xs = new XmlSerializer(type);
            using (FileStream fs = File.Create(Path.Combine(AppDataFolder, fileName)))
            {
                xs.Serialize(fs, value);
            }
        }

        /// <summary>
        /// Writes the line, after the date and time, to logFile in AppDataFolder (the program's
        /// log when null); append false starts the file anew.
        /// </summary>
        public static void WriteLine(string logFile, string line, bool append)
        {
            lock (fileLock)
            {
                using (StreamWriter sw = new StreamWriter(Path.Combine(AppDataFolder, logFile ?? LogFileName), append))
                {
                    sw.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, line));
                }
            }
        }

        /// <summary>
        /// True when the folder exists or, with create, was made. A blank path, or one that cannot
        /// be made, gives false and is logged under its name.
        /// </summary>
        public static bool ValidatePath(string path, string name, bool create)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            if (Directory.Exists(path))
                return true;
            if (create)
            {
                try
                {
                    Directory.CreateDirectory(path);
                    return true;
                }
                catch (Exception ex)
                {
                    WriteLine(null, string.Format("ERROR: {0} '{1}' could not be made: {2}", name, path, ex.Message), true);
                    return false;
                }
            }
            WriteLine(null, string.Format("ERROR: {0} '{1}' does not exist", name, path), true);
            return false;
        }

        /// <summary>
        /// The expiry guard. It keeps the latest date it has been given, in UTC, and when this
        /// machine's clock stands more than a day before that date, the clock has been set back:
        /// the error is logged and the application ends. The day's margin spares a camera whose
        /// clock runs a few hours ahead.
        /// </summary>
        public static void CheckDate(DateTime date)
        {
            DateTime latest = date.ToUniversalTime();
            lock (fileLock)
            {
                string path = Path.Combine(AppDataFolder, LatestDateFileName);
                if (File.Exists(path))
                {
                    DateTime saved = DateTime.ParseExact(File.ReadAllText(path), "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    if (saved > latest)
                        latest = saved;
                }
                File.WriteAllText(path, latest.ToString("o", CultureInfo.InvariantCulture));
                if (DateTime.UtcNow >= latest.AddDays(-1))
                    return;
            }
            WriteLine(null, string.Format("ERROR: the clock stands before {0:u}, the latest date seen", latest), true);
            EndApplication();
        }

        /// <summary>
        /// Apart from CheckDate, so that CheckDate itself touches no WPF type.
        /// </summary>
        private static void EndApplication()
        {
            // Photo loading calls CheckDate from worker threads: the application ends on its own
            // dispatcher.
            Application app = Application.Current;
            app.Dispatcher.BeginInvoke(new Action(() => app.Shutdown()));
        }
    }
}
