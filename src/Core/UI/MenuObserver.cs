using System.Collections.Generic;
using System.Linq;
using Core.Utils;

namespace Core.UI
{
    /// <summary>
    /// The screens that the observer tells apart; a screen with no id (0) matches none.
    /// </summary>
    public enum ScreenID
    {
        START_SCREEN = 1,
        CHALLENGES_SCREEN
    }

    public enum Operator
    {
        GREATER
    }

    /// <summary>
    /// Keeps the last value of each trigger and the screen showing, and notifies an observer once
    /// for each of its interests that is met: its screen shows and its trigger's value compares
    /// true. Checked on registering, on each trigger and on each screen change.
    /// </summary>
    public class MenuObserver : MonoSingleton<MenuObserver>
    {
        public enum Triggers
        {
            SESSIONS_SINCE_UPDATE,
            SESSIONS_SINCE_RATING_NOT_NOW,
            TIMES_HIGHSCORE_BEATEN,
            COMPLETED_CHALLENGE
        }

        public interface IDelegate
        {
            void Notify(System.Object data);
        }

        public class Interest
        {
            public ScreenID screen;
            public Triggers trigger;
            public Operator op;
            public int value;
            public System.Object data;
            public bool notified;
        }

        public class Observer
        {
            public string name;
            public Interest[] interests;
            public IDelegate observerInterface;
        }

        private readonly Dictionary<Triggers, int> m_triggerValues = new Dictionary<Triggers, int>();
        private readonly List<Observer> m_observers = new List<Observer>();
        private ScreenID m_currentScreen;

        public static Interest GenerateInterest(ScreenID screen, Triggers trigger, Operator op, int value, System.Object data)
        {
            return new Interest { screen = screen, trigger = trigger, op = op, value = value, data = data };
        }

        public void RegisterInterests(Observer observer)
        {
            m_observers.Add(observer);
            CheckInterests();
        }

        public void FireTrigger(Triggers trigger, int value)
        {
            m_triggerValues[trigger] = value;
            CheckInterests();
        }

        public void SetCurrentScreen(ScreenID screen)
        {
            m_currentScreen = screen;
            CheckInterests();
        }

        private void CheckInterests()
        {
            foreach (Observer observer in m_observers.ToList())
            {
                foreach (Interest interest in observer.interests)
                {
                    if (!interest.notified && interest.screen == m_currentScreen
                        && m_triggerValues.TryGetValue(interest.trigger, out int value) && Compare(value, interest.op, interest.value))
                    {
                        interest.notified = true;
                        observer.observerInterface.Notify(interest.data);
                    }
                }
            }
        }

        private static bool Compare(int value, Operator op, int threshold)
        {
            switch (op)
            {
                case Operator.GREATER:
                    return value > threshold;
            }
            return false;
        }
    }
}
