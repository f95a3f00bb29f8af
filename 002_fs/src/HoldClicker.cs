/*
 * Turns a held press into repeat clicks that speed up over time. Call Click once per frame while
 * the press lasts. The first call fires a single click; after that, time from
 * CoreManager.realDeltaTime builds up until the current interval is used up. Then a click count is
 * returned, and the interval shrinks by the multiplier down to the minimum. Reset makes the next
 * Click count as a fresh press.
 */
namespace fs
{
    using UnityEngine;

    /// <summary>
    /// 按钮点击器，用于触发连点
    /// </summary>
    public class HoldClicker
    {
        private const float CHANGE_TIME_DEFAULT = 0.5f;
        private const float CHANGE_TIME_MULTIPLIER = 0.85f;
        private const float CHANGE_TIME_MINIMUM = 0.1f;

        private float changeTimeDefautlt = CHANGE_TIME_DEFAULT;
        private float changeTimeMultiplier = CHANGE_TIME_MULTIPLIER;
        private float changeTimeMinimum = CHANGE_TIME_MINIMUM;

        private bool m_isStarted = false;
        private float m_timePassed;
        private float m_timeBeforeChange;

        public HoldClicker()
        {
        }

        public HoldClicker(float _default, float _multiplier, float _minimum)
        {
            changeTimeDefautlt = _default;
            changeTimeMultiplier = _multiplier;
            changeTimeMinimum = _minimum;
        }

        public void Reset()
        {
            m_isStarted = false;
        }

        public int Click()
        {
            if (!m_isStarted) {
                m_isStarted = true;
                m_timePassed = 0;
                // The first interval before repeating starts is the configured default, which is
                // 0.5 seconds unless the constructor overrides it.
                m_timeBeforeChange = changeTimeDefautlt;
                return 1;
            }

            // Unscaled frame time is used, so repeats still advance when the game's time scale
            // changes.
            m_timePassed += CoreManager.realDeltaTime;

            int repeated = 0;
            if (m_timePassed >= m_timeBeforeChange) {
                // Keeps any overshoot, so the next interval is counted from where this one really
                // ended.
                m_timePassed %= m_timeBeforeChange;
                // Once the interval is short, each fire returns several clicks. With an interval
                // of 0.25 this gives floor(0.5 / 0.25) = 2.
                repeated = Mathf.FloorToInt(CHANGE_TIME_DEFAULT / m_timeBeforeChange);
                if (repeated < 1) {
                    repeated = 1;
                }

                if (m_timeBeforeChange > changeTimeMinimum) {
                    // With the default values, the interval goes 0.5 to 0.425, then about 0.361,
                    // and so on.
                    m_timeBeforeChange *= changeTimeMultiplier;
                }

                // Clamps an interval that has shrunk past the minimum back up to it.
                if (m_timeBeforeChange < changeTimeMinimum) {
                    m_timeBeforeChange = changeTimeMinimum;
                }
            }
            // Returns 0 on frames where the interval has not yet run out.
            return repeated;
        }

        public bool isStarted
        {
            get { return m_isStarted; }
        }
    }
}
