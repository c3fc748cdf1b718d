// Stand-in for Fabric Crashlytics (Fabric.Crashlytics): writes each call to the log.
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void SetUserIdentifier(string identifier)
        {
            // Only logged; nothing links later reports to this identifier.
            Debug.Log("[Crashlytics stand-in] user " + identifier);
        }

        public static void Log(string message)
        {
            Debug.Log("[Crashlytics stand-in] " + message);
        }

        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            Debug.LogWarning("[Crashlytics stand-in] exception " + name + ": " + reason + " " + stackTraceString);
        }
    }
}
