using System.Collections;
using Core.Utils;
using Evrario.Utils;
using EvrarioObjects;
using UnityEngine;

namespace Evrario
{
    /// <summary>
    /// The game settings, from the settings file. GameSettingsUpdated is raised once they arrive,
    /// after the manager's first frame, so what subscribed meanwhile hears it.
    /// </summary>
    public class GameSettingsManager : MonoSingleton<GameSettingsManager>
    {
        private const string SETTINGS_PATH = "Settings/GameSettings";

        private GameSettings m_gameSettings;

        protected override void Init()
        {
            m_gameSettings = JsonUtility.FromJson<GameSettings>(Resources.Load<TextAsset>(SETTINGS_PATH).text);
        }

        protected override void Start()
        {
            base.Start();
            StartCoroutine(SendSettingsArrived());
        }

        private IEnumerator SendSettingsArrived()
        {
            yield return null;
            EvrarioEvents.SendGameSettingsUpdated();
        }

        public GameSettings GetGameSettings()
        {
            return m_gameSettings;
        }
    }
}
