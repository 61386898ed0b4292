using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
    /// <summary>
    /// One file per floating session held by a process, next to the data file. Data file
    /// C:\d\lic.dat with session 7 gives C:\d\lic.7.mcsession. The process ID is paired with its
    /// start time, so a later process that reuses the ID is not mistaken for the holder.
    /// </summary>
    internal sealed class FloatingSessionRecord
    {
        // Adjacent to the data file: {data}.{sessionID}.mcsession
        private const string FileExtension = ".mcsession";
        // Records older than this are discarded regardless of which process wrote them.
        private static readonly TimeSpan MaxAge = TimeSpan.FromDays(1);

        private readonly string mFilePath;
        /// <summary>
        /// Always UTC. On creation it is the current time; when parsed it is the file's last write
        /// time. This keeps IsExpired consistent either way.
        /// </summary>
        private readonly DateTime mWrittenOn;
        private readonly int mProcessID;
        private readonly long mProcessStartTicks;

        public int SessionID { get; }
        public int MajorVersion { get; }
        public int MinorVersion { get; }
        public string ServerPath { get; }

        /// <summary>
        /// Whether this record has outlived <see cref="MaxAge"/>, judging by when the holding
        /// process last (re)wrote it, in coordinated universal time.
        /// </summary>
        public bool IsExpired
        {
            // A record written 25 hours ago is expired; one written 23 hours ago is not.
            get { return DateTime.UtcNow - mWrittenOn > MaxAge; }
        }

        private FloatingSessionRecord(string filePath, DateTime writtenOn, int sessionID, int processID,
            long processStartTicks, int majorVersion, int minorVersion, string serverPath)
        {
            this.mFilePath = filePath;
            this.mWrittenOn = writtenOn;
            this.SessionID = sessionID;
            this.mProcessID = processID;
            this.mProcessStartTicks = processStartTicks;
            this.MajorVersion = majorVersion;
            this.MinorVersion = minorVersion;
            this.ServerPath = serverPath;
        }

        /// <summary>
        /// Records that the current process holds the floating session with the specified ID.
        /// </summary>
        /// <returns>The written record, or <c>null</c> when it could not be written.</returns>
        public static FloatingSessionRecord TryCreate(Url dataFilePath, int sessionID,
            Version version, string serverPath)
        {
            // Stays null until the path is known, so the catch deletes a temp file only when one
            // may have been written.
            string tempFilePath = null;

            try
            {
                string filePath = GetFilePath(dataFilePath, sessionID);

                FloatingSessionRecord record;
                using (Process currentProcess = Process.GetCurrentProcess())
                {
                    record = new FloatingSessionRecord(filePath, DateTime.UtcNow, sessionID,
                        currentProcess.Id, currentProcess.StartTime.ToUniversalTime().Ticks,
                        version.Major, version.Minor, serverPath);
                }

                // Write into the file only once the contents are complete, so a concurrent reader never
                // observes an empty or partial file.
                tempFilePath = filePath + ".tmp";
                // The ".tmp" suffix keeps the partial file out of the "*.mcsession" search in
                // FindOrphaned.
                File.WriteAllText(tempFilePath, record.Serialize());
                // If a record for this session ID already exists, File.Move throws. The existing
                // file is then kept and null is returned.
                File.Move(tempFilePath, filePath);

                return record;
            }
            catch (Exception)
            {
                if (tempFilePath != null)
                    TryDeleteFile(tempFilePath);

                return null;
            }
        }

        /// <summary>
        /// Lists the floating session records which identify sessions that crashed and therefore
        /// never deallocated.
        /// </summary>
        /// <param name="dataFilePath">The floating session data file.</param>
        /// <returns>Records of orphaned sessions. Empty when there are none.</returns>
        public static List<FloatingSessionRecord> FindOrphaned(Url dataFilePath)
        {
            var records = new List<FloatingSessionRecord>();

            string filePathOfData = dataFilePath.ToFileSystemPath();
            string directoryPath = Path.GetDirectoryName(filePathOfData);
            // A missing directory yields an empty list rather than an exception.
            if (!Directory.Exists(directoryPath))
                return records;

            // For lic.dat the pattern is "lic.*.mcsession", matching every session of that data
            // file.
            foreach (string filePath in Directory.GetFiles(directoryPath,
                Path.GetFileNameWithoutExtension(filePathOfData) + ".*" + FileExtension))
            {
                string text;
                try
                {
                    // An unreadable file is skipped but not deleted, since it may still be in use.
                    text = File.ReadAllText(filePath);
                }
                catch (Exception)
                {
                    continue;
                }

                FloatingSessionRecord record = Parse(filePath, text);
                // Unparseable and expired records are deleted here and never returned.
                if (record == null || record.IsExpired)
                {
                    TryDeleteFile(filePath);
                    continue;
                }

                // Returned records stay on disk; the caller removes each one with Delete.
                if (!record.IsHolderRunning())
                    records.Add(record);
            }

            return records;
        }

        /// <summary>
        /// Deletes the record.
        /// </summary>
        public void Delete()
        {
            TryDeleteFile(this.mFilePath);
        }

        // The holder process with this exact start time is the one that wrote the record,
        // so the record still describes something that is alive.
        private bool IsHolderRunning()
        {
            try
            {
                // Throws ArgumentException when no process has this ID.
                using (Process process = Process.GetProcessById(this.mProcessID))
                {
                    if (process.HasExited)
                        return false;

                    // The start time must match to within one second (10,000,000 ticks). A
                    // different start time means the ID now belongs to another process.
                    return Math.Abs(process.StartTime.ToUniversalTime().Ticks - this.mProcessStartTicks) < TimeSpan.TicksPerSecond;
                }
            }
            catch (ArgumentException)
            {
                return false; // No process with that ID exists.
            }
            catch (Exception)
            {
                // The process is running, but it can't be queried (e.g. running elevated).
                // Guard conservatively: the session might still be alive.
                return true;
            }
        }

        private string Serialize()
        {
            // Five lines; the session ID is not stored here but taken from the file name. A server
            // path containing '\n' makes Parse see more than five lines and reject the record.
            return String.Join("\n",
                this.mProcessID.ToString(CultureInfo.InvariantCulture),
                this.mProcessStartTicks.ToString(CultureInfo.InvariantCulture),
                this.MajorVersion.ToString(CultureInfo.InvariantCulture),
                this.MinorVersion.ToString(CultureInfo.InvariantCulture),
                this.ServerPath);
        }

        private static FloatingSessionRecord Parse(string filePath, string text)
        {
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            // "lic.7" becomes "7".
            string sessionIDText = fileName.Substring(fileName.LastIndexOf('.') + 1);

            string[] lines = text.Split('\n');
            int sessionID;
            int processID;
            long processStartTicks;
            int majorVersion;
            int minorVersion;

            // NumberStyles.None rejects signs and whitespace, so "-1" or " 7" make the record
            // invalid. An empty server path is rejected too.
            if (lines.Length != 5 || String.IsNullOrEmpty(lines[4]) ||
                !Int32.TryParse(sessionIDText, NumberStyles.None, CultureInfo.InvariantCulture, out sessionID) ||
                !Int32.TryParse(lines[0], NumberStyles.None, CultureInfo.InvariantCulture, out processID) ||
                !Int64.TryParse(lines[1], NumberStyles.None, CultureInfo.InvariantCulture, out processStartTicks) ||
                !Int32.TryParse(lines[2], NumberStyles.None, CultureInfo.InvariantCulture, out majorVersion) ||
                !Int32.TryParse(lines[3], NumberStyles.None, CultureInfo.InvariantCulture, out minorVersion))
            {
                return null;
            }

            // The write time comes from the file itself, not from its contents.
            return new FloatingSessionRecord(filePath, File.GetLastWriteTimeUtc(filePath),
                sessionID, processID, processStartTicks, majorVersion, minorVersion, lines[4]);
        }

        private static string GetFilePath(Url dataFilePath, int sessionID)
        {
            string filePathOfData = dataFilePath.ToFileSystemPath();
            string fileName = Path.GetFileNameWithoutExtension(filePathOfData) + "." +
                sessionID.ToString(CultureInfo.InvariantCulture) + FileExtension;

            return Path.Combine(Path.GetDirectoryName(filePathOfData), fileName);
        }

        private static void TryDeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception)
            {
                // Deleting a stale record is best-effort maintenance. It must never fail the caller,
                // which is typically establishing a floating session at the moment it starts up.
            }
        }
    }
}
