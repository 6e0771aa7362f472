/*
 * Runs a star-rating popup that sends players to the store review page or to a feedback email,
 * depending on their score. Start fills the texts and hides the single action button. Each star
 * press redraws the stars with staggered fill animations and compares the rating with the
 * ratingReviewThreshold game setting. A higher rating shows the Rate button at once, while a lower
 * one shows the Feedback button only after a delay. The button and Not Now handlers record the
 * outcome on RateAppManager and close the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Core.Analytics;
using Core.Localisation;
using Core.Utils;
using Core.Audio;
using Kanga;

namespace Core.UI
{
    public class RateUsPopUp : PopupBase
    {
        public const string PREFAB_NAME = "Prefabs/Popups/RateUsPopup";
        const float SHOW_BUTTON_DELAY = 1.5f;

        /// <summary>
        /// Stars in display order: element 0 is the first star, so a rating of n fills elements 0
        /// to n-1.
        /// </summary>
        [SerializeField] Animator[] m_stars;
        [SerializeField] Text m_title;
        [SerializeField] Text m_content;
        [SerializeField] Text m_buttonText;
        [SerializeField] Button m_button;


        /// <summary>
        /// Zero means no star has been pressed yet, and OnNotNowPressed treats that like a high
        /// rating.
        /// </summary>
        int m_rating = 0;
        /// <summary>
        /// Set once the action button's final text is shown; after that OnStarPressed ignores
        /// input.
        /// </summary>
        bool m_rated = false;

        Coroutine m_showButtonsCoroutine;


        const string SFX_POPUP_APPEARS = "AUDIO_SFX_POPUP_APPEARS";
        const string SFX_PRESSED_STAR = "AUDIO_SFX_PRESSED_STAR";
        const string SFX_NOT_NOW = "AUDIO_SFX_NOT_NOW";
        const string SFX_LEAVE_FEEDBACK = "AUDIO_SFX_LEAVE_FEEDBACK";
        const string SFX_CONFIRM = "AUDIO_SFX_CONFIRM";


        const string TEXT_TITLE = "RatingWidget.Title";
        const string TEXT_GAMENAME = "Generic.GameName";
        const string TEXT_PLEASERATE = "RatingWidget.PleaseRate";
        const string TEXT_FEEDBACK = "RatingWidget.Feedback";
        const string TEXT_RATE = "RatingWidget.Rate";

        const string ANIM_EMPTY = "Empty";
        const string ANIM_FILLEDIN = "FilledIn";
        const string ANIM_FILLEDLOOP = "FilledLoop";
        const float STAR_DELAY = 0.1f;


        #region Mono
        protected override void Start()
        {
            m_title.text = string.Format(TextManager.Get(TEXT_TITLE), TextManager.Get(TEXT_GAMENAME));
            m_content.text = TextManager.Get(TEXT_PLEASERATE);
            m_button.gameObject.SetActive(false);
            MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_POPUP_APPEARS, Core.Audio.AudioCategory.SFX_UI);
        }
        #endregion ///Unity


        #region Public
        public void OnStarPressed(int number)
        {
            if (m_rated)
            {
                return;
            }

            MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_PRESSED_STAR, Core.Audio.AudioCategory.SFX_UI);

            EvrarioObjects.GameSettings v_gameSettings = MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings();
            m_rating = number;
            // Star fills still pending from an earlier press would fill stars above this rating.
            StopAllCoroutines();

            // Every star is reset to empty, then those below the rating fill 0.1 s apart: a rating
            // of 3 fills stars 0, 1 and 2 at 0, 0.1 and 0.2 s and leaves the rest empty.
            for (int i = 0; i < m_stars.Length; i++)
            {
                if (i < m_rating)
                {
                    m_stars[i].Play(ANIM_EMPTY);
                    StartCoroutine(ShowStarCoroutine(i, (i * STAR_DELAY)));
                }
                else
                {
                    m_stars[i].Play(ANIM_EMPTY);
                }
            }

            // The comparison is strictly greater, so a rating equal to the threshold takes the
            // feedback branch. With a threshold of 3, a 4 shows the Rate button at once, while a 3
            // waits for the delay.
            if (m_rating > v_gameSettings.ratingsSettings.ratingReviewThreshold)
            {
                m_buttonText.text = TextManager.Get(TEXT_RATE);
                m_button.gameObject.SetActive(true);

                if (m_showButtonsCoroutine != null)
                {
                    StopCoroutine(m_showButtonsCoroutine);
                }

                m_rated = true;
                Dispatcher.SendEvent("rate_us_pressed", "rating", "" + m_rating);
            }
            else
            {
                if (m_showButtonsCoroutine != null)
                {
                    StopCoroutine(m_showButtonsCoroutine);
                }
                // The low-rating result waits SHOW_BUTTON_DELAY seconds, and pressing another star
                // within that time restarts the wait, so the player can still raise the rating
                // before it locks.
                m_showButtonsCoroutine = StartCoroutine(ShowButtonsCoroutine());
            }
        }

        IEnumerator ShowStarCoroutine (int starIndex, float delay)
        {
            yield return new WaitForSeconds(delay);
            
            m_stars[starIndex].Play(ANIM_FILLEDIN);
        }

        IEnumerator ShowButtonsCoroutine ()
        {
            yield return new WaitForSeconds(SHOW_BUTTON_DELAY);

            m_buttonText.text = TextManager.Get(TEXT_FEEDBACK);
            m_button.gameObject.SetActive(true);

            m_rated = true;
            Dispatcher.SendEvent("rate_us_pressed", "rating", "" + m_rating);
        }
                                
        public void OnNotNowPressed()
        {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_NOT_NOW, Core.Audio.AudioCategory.SFX_UI);

            EvrarioObjects.GameSettings v_gameSettings = MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings();


            // No star pressed, or a high rating, counts as positive, and RateAppManager resets its
            // not-now session count to 0. A low rating marks the app reviewed, which makes
            // RetrieveSettings return before it registers the prompt again.
            if (m_rating == 0 || m_rating > v_gameSettings.ratingsSettings.ratingReviewThreshold)
            {
                MonoSingleton<RateAppManager>.Instance.SetAppRatedPositiveNotNow();
            }
            else
            {
                MonoSingleton<RateAppManager>.Instance.SetAppReviewed();
            }

            Close();
        }

        public void OnConfirmPressed()
        {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_CONFIRM, Core.Audio.AudioCategory.SFX_UI);

            EvrarioObjects.GameSettings v_gameSettings = MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings();

            if (m_rating > v_gameSettings.ratingsSettings.ratingReviewThreshold)
            {
                MonoSingleton<RateAppManager>.Instance.GoToReviewPage();
            }
            else
            {
                LeaveFeedback();
            }

            Close();
        }

        public void LeaveFeedback()
        {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_LEAVE_FEEDBACK, Core.Audio.AudioCategory.SFX_UI);

            string v_playerID = MonoSingleton<PlayerHandler>.Instance.GetPlayerID();
            string v_gameVersion = MonoSingleton<Kanga.Server>.Instance.AuthDetails.authGameEditionVersion;

            string v_gameName = TextManager.Get(TEXT_GAMENAME);

            // The recipient is formatted with the game name but not escaped; the subject and body
            // go through EscapeURL so they survive inside the mailto query.
            string v_emailRecipient = string.Format(TextManager.Get("Feedback.EmailRecipient"), v_gameName);
            string v_emailSubject = EscapeURL(string.Format(TextManager.Get("Feedback.EmailSubject"), v_gameName));
            string v_emailBody = EscapeURL(string.Format(TextManager.Get("Feedback.EmailBody"), v_playerID));

            string link = "mailto:" + v_emailRecipient + "?subject=" + v_emailSubject + "&body=" + v_emailBody;
            Application.OpenURL(link);
        }

        string EscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }
        #endregion //Public
    }
}
