// Stand-in for the ASCOM Platform's ASCOM.Utilities (see README): the profile store, kept in
// the registry (under Mono, files in the home folder), and the trace logger, a text file in
// the home folder.
using System;
using System.IO;
using Microsoft.Win32;

namespace ASCOM.Utilities
{
    public class Util : IDisposable
    {
        public void Dispose() { }
    }

    public class TraceLogger : IDisposable
    {
        private readonly string logFile;

        public TraceLogger(string logFileName, string logFileType)
        {
            // Unlike the ASCOM Platform's TraceLogger, which names and dates its own log folders,
            // this writes one file straight into the home folder.
            logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                logFileName == "" ? "ASCOM." + logFileType + ".txt" : logFileName);
        }

        public bool Enabled { get; set; }

        public void LogMessage(string identifier, string message)
        {
            if (!Enabled)
                return;
            lock (this)
                File.AppendAllText(logFile, DateTime.Now.ToString("HH:mm:ss.fff") + " " + identifier + " " + message + Environment.NewLine);
        }

        public void Dispose() { }
    }

    public class Profile : IDisposable
    {
        public string DeviceType { get; set; }

        private string KeyName(string driverId, string subKey)
        {
            // Keys sit under the current user here, while the ASCOM Platform's Profile keeps them
            // under the local machine.
            return @"Software\ASCOM\" + DeviceType + @" Drivers\" + driverId + (subKey == "" ? "" : @"\" + subKey);
        }

        public void Register(string driverId, string descriptiveName)
        {
            WriteValue(driverId, "", descriptiveName);
        }

        public void Unregister(string driverId)
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyName(driverId, ""), false);
        }

        public string GetValue(string driverId, string name, string subKey)
        {
            return GetValue(driverId, name, subKey, "");
        }

        public string GetValue(string driverId, string name, string subKey, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName(driverId, subKey)))
                return key == null ? defaultValue : (string)key.GetValue(name, defaultValue);
        }

        public void WriteValue(string driverId, string name, string value)
        {
            WriteValue(driverId, name, value, "");
        }

        public void WriteValue(string driverId, string name, string value, string subKey)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName(driverId, subKey)))
                key.SetValue(name, value);
        }

        public void Dispose() { }
    }
}
