// Stand-in for the sign-in service: there is no sign-in here. The player id is made on the device
// and kept.
using System;
using Core.Utils;

namespace Kanga
{
    public class PlayerHandler : MonoSingleton<PlayerHandler>
    {
        private const string SAVE_PLAYER_ID = "player_id";

        public string GetPlayerID()
        {
            string playerID = SaveDataManager.GetString(SAVE_PLAYER_ID, null);
            if (playerID == null)
            {
                playerID = Guid.NewGuid().ToString("N");
                SaveDataManager.SetString(SAVE_PLAYER_ID, playerID);
            }
            return playerID;
        }
    }
}
