using System;

namespace Evrario.Utils
{
    public static class EvrarioEvents
    {
        /// <summary>
        /// Raised when the game settings arrive.
        /// </summary>
        public static event Action GameSettingsUpdated;

        public static void SendGameSettingsUpdated()
        {
            GameSettingsUpdated?.Invoke();
        }
    }
}
