/*
 * Keeps the player's count of each item code in a dictionary that is loaded from save data at
 * start and saved again in full after every transaction.
 */
using System.Collections.Generic;
using Core.Debugging;
using Core.Utils;
using UnityEngine;

namespace Evrario
{
    /// <summary>
    /// The player's owned count of each item code, kept across runs.
    /// </summary>
    public class MutationHistoryManager : MonoSingleton<MutationHistoryManager>
    {
        private const string SAVE_KEY = "inventory_counts";

        private Dictionary<string, int> m_counts;

        protected override void Init()
        {
            // The "{}" default gives an empty table on a first run.
            m_counts = JsonUtility.FromJson<Dictionary<string, int>>(SaveDataManager.GetString(SAVE_KEY, "{}"));
        }

        public void DoInventoryTransaction(string code, int amount)
        {
            // An unknown code starts from 0, and a negative amount subtracts with no lower bound:
            // 2 plus -3 gives -1.
            m_counts[code] = GetInventoryCount(code) + amount;
            // The whole table is saved on every transaction.
            SaveDataManager.SetString(SAVE_KEY, JsonUtility.ToJson(m_counts));
            Debugger.Log("Inventory " + code + ": " + m_counts[code]);
        }

        public int GetInventoryCount(string code)
        {
            return m_counts.TryGetValue(code, out int count) ? count : 0;
        }
    }
}
