/*
 * Plays cross-promotion videos for one named location, taking that location's videos in turn, with
 * the turn kept in save data across runs. Initialize must come first to fetch the location's
 * settings. PlayAd then picks and starts a video, shows the dependency objects and stores the
 * played and failed callbacks. The player's loopPointReached event leads to VideoEnded, while
 * Update watches the network during playback. Each stored callback is cleared before it is called,
 * so it fires at most once per PlayAd. Hide undoes the showing, and the current video supplies the
 * store link and analytics name.
 */
using System;
using System.Collections.Generic;
using Core.Utils;
using EvrarioObjects;
using UnityEngine;
using UnityEngine.Video;

namespace Kanga
{
    /// <summary>
    /// Plays a location's videos in turn through its VideoPlayer, with the objects that show along
    /// with the video.
    /// </summary>
    public class CrossPromotion : BaseBehaviour
    {
        /// <summary>
        /// Prefix of the save key that holds, per location name, the position of the next video to
        /// play.
        /// </summary>
        private const string SAVE_NEXT_VIDEO = "cross_promotion_next_video_";

        [Serializable]
        public class VisualDependency
        {
            public GameObject visual;
        }

        [SerializeField] private VideoPlayer m_videoPlayer;

        private CrossPromotionLocation m_location;
        private List<VisualDependency> m_visualDependencies = new List<VisualDependency>();
        private GameSettings.CrossPromotionVideo m_currentVideo;
        private Action m_playedCallback;
        private Action m_failedCallback;

        public void Initialize(string location, List<VisualDependency> dependencies)
        {
            m_location = MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(location);
            // A null list becomes empty so that PlayAd and Hide can loop over it without checks.
            m_visualDependencies = dependencies ?? new List<VisualDependency>();
        }

        public bool HasVideosToShow()
        {
            // False while m_location is null, as it is before Initialize.
            return m_location != null && m_location.Videos.Count > 0;
        }

        /// <summary>
        /// Plays the location's next video, which counts as its show. Played comes at the end of a
        /// clip that does not loop; failed when there is nothing to play or the video is lost.
        /// </summary>
        public void PlayAd(Action played, Action failed, bool loop = false)
        {
            if (!HasVideosToShow() || Application.internetReachability == NetworkReachability.NotReachable)
            {
                failed?.Invoke();
                return;
            }
            m_playedCallback = played;
            m_failedCallback = failed;
            // The saved counter modulo the video count gives the turn: with 3 videos and 4 saved,
            // index 1 plays and 2 is saved. The modulo also keeps the index in range if the count
            // has changed.
            int index = (int) (SaveDataManager.GetLong(SAVE_NEXT_VIDEO + m_location.Name, 0) % m_location.Videos.Count);
            SaveDataManager.SetLong(SAVE_NEXT_VIDEO + m_location.Name, index + 1);
            m_currentVideo = m_location.Videos[index];
            m_location.RegisterShow();
            foreach (VisualDependency dependency in m_visualDependencies)
            {
                dependency.visual.SetActive(true);
            }
            m_videoPlayer.url = m_currentVideo.url;
            m_videoPlayer.isLooping = loop;
            // Removing first keeps a repeated PlayAd from subscribing VideoEnded twice.
            m_videoPlayer.loopPointReached -= VideoEnded;
            m_videoPlayer.loopPointReached += VideoEnded;
            m_videoPlayer.Play();
        }

        protected override void Update()
        {
            base.Update();
            // A streamed video is lost with the network.
            if (m_videoPlayer.isPlaying && Application.internetReachability == NetworkReachability.NotReachable)
            {
                m_videoPlayer.Stop();
                // The callback is taken and cleared before the call, so it is not invoked again on
                // a later frame.
                Action failed = m_failedCallback;
                m_failedCallback = null;
                failed?.Invoke();
            }
        }

        private void VideoEnded(VideoPlayer source)
        {
            // A looping clip reaches its loop point on every pass, so it never reports played.
            if (!source.isLooping && m_playedCallback != null)
            {
                Action played = m_playedCallback;
                m_playedCallback = null;
                played();
            }
        }

        public void Hide()
        {
            m_videoPlayer.Stop();
            foreach (VisualDependency dependency in m_visualDependencies)
            {
                dependency.visual.SetActive(false);
            }
            // Deactivating the object also stops Update until the object is shown again.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Opens the current video's store page.
        /// </summary>
        public void PressedAdd()
        {
            if (m_currentVideo != null)
            {
                Application.OpenURL(m_currentVideo.storeLink);
            }
        }

        public string GetCurrentAdAnalyticName()
        {
            // Empty before any video has been picked.
            return m_currentVideo != null ? m_currentVideo.analyticsName : string.Empty;
        }
    }
}
