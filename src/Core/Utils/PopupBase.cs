/*
 * Base for popups: ShowPopup instantiates a prefab under the screen manager's canvas and returns
 * its component. Each instance adds itself to a static list in Awake and removes itself on Close
 * or destroy, so IsTherePopupActive can report whether any popup is up.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// A popup shown from its view on the canvas, over the screens, until it closes.
    /// </summary>
    public class PopupBase : BaseBehaviour
    {
        /// <summary>
        /// Shared by every popup subclass, so one open popup of any kind counts.
        /// </summary>
        private static readonly List<PopupBase> s_openPopups = new List<PopupBase>();

        public static T ShowPopup<T>(string prefabPath) where T : PopupBase
        {
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            GameObject popup = Instantiate(prefab, MonoSingleton<ScreenManager>.Instance.GetCanvas().transform);
            // Gives null when the prefab has no T component.
            return popup.GetComponent<T>();
        }

        public static bool IsTherePopupActive()
        {
            return s_openPopups.Count > 0;
        }

        protected override void Awake()
        {
            base.Awake();
            // Registered in Awake, so a popup counts as open from the frame it is created.
            s_openPopups.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            s_openPopups.Remove(this);
        }

        protected virtual void Close()
        {
            // Removed here and again in OnDestroy; List.Remove does nothing when the item is
            // already gone, so the pair is harmless.
            s_openPopups.Remove(this);
            Destroy(gameObject);
        }
    }
}
