/*
 * Plays a cross-promotion ad whenever this object starts or is re-enabled, as long as the device
 * is online and the location settings allow it, and hides the promotion otherwise. The public Init
 * stores the promo and analytics locations plus optional visual dependencies, and it must run
 * before Start, which is the first to read them.
 */
using Kanga;
using UnityEngine;
using Core.Analytics;
using System.Collections.Generic;
using Core.Events;
using Core.Utils;

public class CrossPromotionAmbient : BaseBehaviour
{
    CrossPromotion m_crossPromotion;

    private string m_crossPromoLocation = "";
    private string m_analyticsLocation = "";
    private bool m_started;

    private List<CrossPromotion.VisualDependency> m_visualDependencies;

    /// <summary>
    /// Needs m_crossPromotion, which the private Init sets on every run, whether it shows or hides.
    /// </summary>
    public void PressedButton()
    {
        m_crossPromotion.PressedAdd();

        //Analytics
        string adName = m_crossPromotion.GetCurrentAdAnalyticName();
        List<Dispatcher.Param> parameters = new List<Dispatcher.Param>();
        parameters.Add(new Dispatcher.Param("name", adName));
        parameters.Add(new Dispatcher.Param("location", m_analyticsLocation));
        Dispatcher.SendEvent("ambient_video_clicked", parameters.ToArray());
    }

    public void Init(string crossPromoLocation, string analyticsLocation, List<CrossPromotion.VisualDependency> dependencies = null)
    {
        m_analyticsLocation = analyticsLocation;
        m_crossPromoLocation = crossPromoLocation;
        m_visualDependencies = dependencies;
    }

    protected override void Start()
    {
        base.Start();
        Init();
        m_started = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // OnEnable fires before Start on the first enable; the flag skips that call so the
        // promotion is set up only after the public Init has supplied its locations.
        if (m_started)
        {
            Init();
        }
    }

    #region Private
    private void Init()
    {
        bool shown = false;

        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            CrossPromotionLocation v_locationSettings = MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(m_crossPromoLocation);
            // All three location checks must pass; without settings for the location the promotion
            // is hidden.
            if (v_locationSettings != null && v_locationSettings.CanShow() && v_locationSettings.CanShow_BootsBetween() && v_locationSettings.CanShow_TimeBefore())
            {
                // Start the cross promotion
                // Empty means it hasn't been initialised yet so do it
                if (m_crossPromotion == null)
                {
                    // The component is initialised only once; later enables reuse it and just play
                    // again.
                    m_crossPromotion = GetComponent<CrossPromotion>();
                    m_crossPromotion.Initialize(m_crossPromoLocation, m_visualDependencies);
                    m_crossPromotion.PlayAd(null, null, true);

                    m_visualDependencies = null; // Clear it after init is called in case its required for reinitialisation
                }
                else // Its already been initialised so just play
                {
                    m_crossPromotion.PlayAd(null, null, true);
                }

                shown = true;
            }
        }

        if (!shown)
        {
            // Otherwise make it inactive
            if (m_crossPromotion == null)
            {
                // Fetched here too, so Hide works even when the promotion was never initialised.
                m_crossPromotion = GetComponent<CrossPromotion>();
            }
            m_crossPromotion.Hide();
        }
    }
    #endregion
}
