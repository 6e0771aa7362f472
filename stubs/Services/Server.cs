// Stand-in for the game server: there is no server here. The version is the app's own, and a new
// version is one that differs from the version kept at the last run that asked.
using Core.Utils;
using UnityEngine;

namespace Kanga
{
    public class AuthDetails
    {
        public string authGameEditionVersion;
    }

    public class Server : MonoSingleton<Server>
    {
        private const string SAVE_LAST_VERSION = "server_last_version";

        public AuthDetails AuthDetails { get; private set; }
        public bool IsNewVersion { get; private set; }

        protected override void Init()
        {
            AuthDetails = new AuthDetails { authGameEditionVersion = Application.version };
            string lastVersion = SaveDataManager.GetString(SAVE_LAST_VERSION, null);
            IsNewVersion = lastVersion != null && lastVersion != Application.version;
            SaveDataManager.SetString(SAVE_LAST_VERSION, Application.version);
        }
    }
}
