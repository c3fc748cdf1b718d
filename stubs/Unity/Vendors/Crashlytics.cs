// Stand-in for Fabric Crashlytics (Fabric.Crashlytics): keeps the user id and the recent log
// lines (what a crash report would carry) and writes each call to the log.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        private const int MaxLogLines = 200;

        private static readonly List<string> logLines = new List<string>();

        public static string UserIdentifier { get; private set; }

        public static IList<string> LogLines
        {
            get
            {
                lock (logLines)
                {
                    return logLines.ToArray();
                }
            }
        }

        public static void SetUserIdentifier(string identifier)
        {
            UserIdentifier = identifier;
            Debug.Log("[Crashlytics stand-in] user " + identifier);
        }

        public static void Log(string message)
        {
            lock (logLines)
            {
                if (logLines.Count == MaxLogLines)
                {
                    logLines.RemoveAt(0);
                }
                logLines.Add(message);
            }
            Debug.Log("[Crashlytics stand-in] " + message);
        }

        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            Debug.LogWarning("[Crashlytics stand-in] exception " + name + ": " + reason + " " + stackTraceString);
        }
    }
}
