// Stand-in for the Firebase Unity SDK's app core (Firebase.FirebaseApp, DependencyStatus) and the
// editor helper Firebase.Unity.Editor.FirebaseEditorExtensions. Nothing has to be installed on a
// standalone player, so the dependency check answers Available. The database address set through
// SetEditorDatabaseUrl is recorded; the database stand-in sends its requests to the game's server
// stand-in and names that address as the original host. FirebaseLoop is the hidden object whose
// Update delivers the Firebase stand-ins' events on the main thread.
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public sealed class FirebaseApp
    {
        static FirebaseApp defaultInstance;

        internal string databaseUrl = "https://firebaseio.com/";

        FirebaseApp() { }

        public static FirebaseApp DefaultInstance => defaultInstance ??= new FirebaseApp();

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }

    internal sealed class FirebaseLoop : MonoBehaviour
    {
        static FirebaseLoop instance;

        internal static void Ensure()
        {
            if (instance != null) return;
            var go = new GameObject("[Firebase]");
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<FirebaseLoop>();
        }

        void Update()
        {
            Database.FirebaseDatabase.Poll();
            Messaging.FirebaseMessaging.Flush();
            DynamicLinks.DynamicLinks.Flush();
        }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) => app.databaseUrl = url;
    }
}
