// Stand-in for the game engine (not the engine itself): the built-in components and assets that the
// scripts and views use. Nothing is drawn or heard; the screen print and the log show their state.
using System;
using System.Globalization;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    /// <summary>Missing art: a blank placeholder named by its path.</summary>
    public class Sprite : Object { }

    /// <summary>Missing sound: a silent placeholder named by its path.</summary>
    public class AudioClip : Object { }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class Animator : Behaviour
    {
        public float speed = 1;
        /// <summary>Length in seconds of each clip, for callbacks after a clip ends.</summary>
        public float clipLength = 0.5f;
        public string currentState;
        public float normalizedTime;

        public void Play(string stateName) { Play(stateName, 0, 0); }

        /// <summary>Deactivation rebinds the animator: its state and speed go back to the defaults.</summary>
        private void OnDisable()
        {
            currentState = null;
            speed = 1;
        }

        /// <summary>
        /// The layer argument is ignored here; Unity plays the state on the given layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentState = stateName;
            this.normalizedTime = normalizedTime;
        }

        internal override string Describe()
        {
            return currentState == null ? null : "[" + currentState + (speed == 0 ? " " + normalizedTime.ToString("0.00", CultureInfo.InvariantCulture) : "") + "]";
        }
    }

    public class ParticleSystem : Component
    {
        private float m_duration = 1;
        private float m_stopAt = -1;

        public struct MainModule
        {
            internal ParticleSystem m_system;
            public float duration { get { return m_system.m_duration; } set { m_system.m_duration = value; } }
        }

        public MainModule main { get { return new MainModule { m_system = this }; } }

        /// <summary>Plays until stopped or its duration has passed.</summary>
        public bool isPlaying { get { return Time.time < m_stopAt; } }

        public void Play() { m_stopAt = Time.time + m_duration; }
        public void Stop() { m_stopAt = -1; }

        internal override string Describe() { return isPlaying ? "(particles)" : null; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop is called, even for a clip that does not loop,
            // whereas in Unity it turns false when the clip ends.
            isPlaying = true;
            Debug.Log("Sound " + clip + " plays");
        }

        public void Stop()
        {
            if (isPlaying)
            {
                isPlaying = false;
                Debug.Log("Sound " + clip + " stops");
            }
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            Debug.Log("Sound " + oneShot + " once at " + (volume * volumeScale).ToString(CultureInfo.InvariantCulture));
        }

        internal override string Describe()
        {
            return isPlaying ? "(sound " + clip + " volume " + volume.ToString(CultureInfo.InvariantCulture) + ")" : null;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class Text : Behaviour
    {
        public string text;
        internal override string Describe() { return "\"" + text + "\""; }
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);

        internal override string Describe()
        {
            return sprite == null ? null : "<" + sprite + (color.a < 1 ? " faded" : "") + ">";
        }
    }

    public class Button : Behaviour
    {
        internal override string Describe() { return "[button]"; }
    }

    /// <summary>Logs the drags and scrolls it receives.</summary>
    public class ScrollRect : Behaviour
    {
        public Transform content;

        /// <summary>
        /// Each handler only logs and the content never moves, unlike Unity's ScrollRect, which
        /// drags and scrolls it.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData) { Received("OnBeginDrag"); }
        public void OnDrag(PointerEventData eventData) { Received("OnDrag"); }
        public void OnEndDrag(PointerEventData eventData) { Received("OnEndDrag"); }
        public void OnScroll(PointerEventData data) { Received("OnScroll"); }

        private void Received(string what) { Debug.Log("ScrollRect " + name + " " + what); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler { void OnScroll(PointerEventData eventData); }
}

namespace UnityEngine.Video
{
    /// <summary>Plays nothing: a non-looping clip reports its end after clipLength seconds of game time.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        public string url;
        public bool isLooping;
        public float clipLength = 3;
        private float m_endAt = -1;

        public bool isPlaying { get { return m_endAt >= 0; } }

        public void Play()
        {
            m_endAt = Time.time + clipLength;
            Debug.Log("Video " + url + " plays");
        }

        public void Stop() { m_endAt = -1; }

        private void Update()
        {
            if (isPlaying && Time.time >= m_endAt)
            {
                m_endAt = isLooping ? Time.time + clipLength : -1;
                loopPointReached?.Invoke(this);
            }
        }

        internal override string Describe() { return isPlaying ? "(video " + url + ")" : null; }
    }
}
