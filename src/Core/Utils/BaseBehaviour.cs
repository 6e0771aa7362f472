using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Base of the game's behaviours: the engine's life-cycle messages as methods to override.
    /// </summary>
    public class BaseBehaviour : MonoBehaviour
    {
        #region Unity Calls
        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void Update()
        {
        }
        #endregion
    }
}
