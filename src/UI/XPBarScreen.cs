/*
 * When game settings have the XP system on, Start clones the XPBar prefab onto the canvas from
 * ScreenManager. The other overrides keep that clone in step with this screen: shown on enable,
 * hidden on disable, destroyed with the screen. The clone is parented to the canvas rather than to
 * this screen, so without these overrides it would stay visible and alive after the screen goes
 * away.
 */
using UnityEngine;
using Core.Utils;
using Core.Debugging;
using EvrarioObjects;
using Evrario;

namespace UI
{
    public class XPBarScreen : Screen
    {
        //=================================================
        [SerializeField]
        XPBar m_XPBar;

        /// <summary>
        /// The live clone, which stays null when the XP system is off or no prefab is assigned, so
        /// every use checks it first.
        /// </summary>
        protected XPBar m_XPBarGO;

        //=================================================

        protected override void Start()
        {
            base.Start();
            //Is XP system on?
            GameSettings gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
            GameSettings.XPSystemSettings xpSettings = gameSettings.xpSystemSettings;
            if (xpSettings.xpSystemOn)
            {
                Canvas sceneCanvas = MonoSingleton<ScreenManager>.Instance.GetCanvas();
                //Create XP Bar
                if (m_XPBar != null)
                {
                    m_XPBarGO = Instantiate(m_XPBar, sceneCanvas.transform);
                }
                else
                {
                    Debugger.Log("m_XPBarGO was not set.");
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (m_XPBarGO != null && m_XPBarGO.gameObject != null)
            {
                Destroy(m_XPBarGO.gameObject);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_XPBarGO != null)
            {
                m_XPBarGO.gameObject.SetActive(false);
            }
            else
            {
                Debugger.Log("OnDisable called but base.Start wasnt. No XP Bar was created");
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Unity calls OnEnable before Start, so on the first enable the bar does not exist yet
            // and this logs; later re-enables find it.
            if (m_XPBarGO != null)
            {
                m_XPBarGO.gameObject.SetActive(true);
            }
            else
            {
                Debugger.Log("OnEnable called but base.Start wasnt. No XP Bar was created");
            }
        }

        public void HideXPBar(bool isHidden)
        {
            if (m_XPBarGO != null)
            {
                m_XPBarGO.gameObject.SetActive(!isHidden);
            }
        }

        public void ShowXPBarOnTop()
        {
            if (m_XPBarGO != null)
            {
                Transform parent =  m_XPBarGO.gameObject.transform.parent;
                // An index past the last child moves the bar to the end of the sibling order,
                // where it draws over the other canvas children.
                m_XPBarGO.gameObject.transform.SetSiblingIndex(parent.childCount + 1);
                m_XPBarGO.SetInitBar();
            }
        }
    }
}
