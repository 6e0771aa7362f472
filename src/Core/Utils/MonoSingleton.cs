using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// One live instance of T: the one in the scene, else a new object holding it. Init runs once,
    /// in the instance's Awake.
    /// </summary>
    public class MonoSingleton<T> : BaseBehaviour where T : MonoSingleton<T>
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<T>();
                    if (s_instance == null)
                    {
                        // Awake sets the instance.
                        new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return s_instance;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (s_instance == null)
            {
                s_instance = (T) this;
                Init();
            }
        }

        protected virtual void Init()
        {
        }
    }
}
