/*
 * Keeps a stack of screens that are instantiated under one shared canvas. Pushing adds a screen on
 * top, popping destroys the top one, and after each change MenuObserver is told the ID of the new
 * top screen, or 0 when none is left.
 */
using System.Collections.Generic;
using Core.UI;
using Core.Utils;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Pushes screens on the scene canvas, each over the one before, and pops them.
    /// </summary>
    public class ScreenManager : MonoSingleton<ScreenManager>
    {
        private const string CANVAS_NAME = "Canvas";

        private Canvas m_canvas;
        private readonly List<Screen> m_screens = new List<Screen>();

        /// <summary>
        /// The scene's canvas; a new one when the scene has none.
        /// </summary>
        public Canvas GetCanvas()
        {
            // Unity's == treats a destroyed canvas as null, so a canvas that is gone is looked up
            // again.
            if (m_canvas == null)
            {
                m_canvas = FindObjectOfType<Canvas>();
                if (m_canvas == null)
                {
                    m_canvas = new GameObject(CANVAS_NAME).AddComponent<Canvas>();
                }
            }
            return m_canvas;
        }

        public Screen PushScreen(Screen screenPrefab)
        {
            // Instantiated last under the canvas, so it draws over the screens before it.
            Screen screen = Instantiate(screenPrefab, GetCanvas().transform);
            m_screens.Add(screen);
            MonoSingleton<MenuObserver>.Instance.SetCurrentScreen(screen.GetScreenID());
            return screen;
        }

        public void PopScreen()
        {
            // Drops screens destroyed elsewhere, so that the top one is live.
            m_screens.RemoveAll(screen => screen == null);
            if (m_screens.Count == 0)
            {
                return;
            }
            Screen top = m_screens[m_screens.Count - 1];
            m_screens.Remove(top);
            Destroy(top.gameObject);
            // 0 is reported when the stack is empty.
            MonoSingleton<MenuObserver>.Instance.SetCurrentScreen(m_screens.Count > 0 ? m_screens[m_screens.Count - 1].GetScreenID() : 0);
        }
    }
}
