using Core.UI;
using Core.Utils;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// A screen that ScreenManager pushes on the canvas; its id tells MenuObserver which screen shows.
    /// </summary>
    public class Screen : BaseBehaviour
    {
        [SerializeField] protected UIAnimator m_uiAnimator;
        [SerializeField] private ScreenID m_screenID;

        public ScreenID GetScreenID()
        {
            return m_screenID;
        }
    }
}
