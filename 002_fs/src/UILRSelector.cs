/*
 * Keeps an integer between min and max, changed by Previous and Next buttons or typed into an
 * optional input field, and mirrors it into an optional label. Every assignment goes through the
 * current setter, which clamps the value, refreshes the label and input, enables or disables each
 * button at its bound, and raises OnChange. With increase-on-hold set, a press starts a coroutine
 * that steps the value once, then repeats at a shrinking interval with growing steps until Release
 * or a bound stops it.
 */
using UnityEngine;

namespace fs
{
    public class UILRSelector : MonoBehaviour
    {
        /// <summary>
        /// Hold timing: first repeat after 0.8 s, each interval 0.85 times the last, never below
        /// 0.04 s.
        /// </summary>
        private const float CHANGE_TIME_DEFAULT = 0.8f;
        private const float CHANGE_TIME_MULTIPLIER = 0.85f;
        private const float CHANGE_TIME_MINIMUM = 0.04f;

        public event EventDelegate.Callback OnChange = null;

        [SerializeField]
        private int m_pMin = 0;
        [SerializeField]
        private int m_pMax = 0;
        [SerializeField]
        private bool m_pIncreaseOnHold = false;

        [SerializeField]
        private UIButton m_pBtnPrevious = null;
        [SerializeField]
        private UIButton m_pBtnNext = null;
        [SerializeField]
        private UIInput m_pInputField = null;
        [SerializeField]
        private UILabel m_pLabel = null;

        /// <summary>
        /// True while a hold coroutine runs; it blocks a second coroutine and lets Release stop the
        /// running one.
        /// </summary>
        private bool m_pBtnPressed = false;
        /// <summary>
        /// Direction of the current hold: true steps up, false steps down.
        /// </summary>
        private bool m_pIsBtnNext = false;

        /// <summary>
        /// -1 until Awake assigns min through the setter.
        /// </summary>
        private int m_pCurrent = -1;

        public int min {
            get { return m_pMin; }
            // Raising min past max pulls max up, and past current pulls current up, which fires
            // OnChange; e.g. min 7 over max 5 and current 3 gives 7, 7, 7.
            set {
                if (m_pMin == value) {
                    return;
                }
                m_pMin = value;
                if (m_pMin > m_pMax) {
                    m_pMax = m_pMin;
                }
                if (m_pMin > current) {
                    current = m_pMin;
                }
            }
        }
        public int max {
            get { return m_pMax; }
            set {
                if (m_pMax == value) {
                    return;
                }
                // Mirror of min: lowering max below min pulls min down, and below current pulls
                // current down through its setter.
                m_pMax = value;
                if (m_pMax < m_pMin) {
                    m_pMin = m_pMax;
                }
                if (m_pMax < current) {
                    current = m_pMax;
                }
            }
        }
        public int current {
            get { return m_pCurrent; }
            set {
                // Equal values return at once; if setting the input field below calls
                // OnInputChange, its parsed value matches and the loop ends here.
                if (m_pCurrent == value) {
                    return;
                }
                m_pCurrent = value;
                // Clamping comes after the comparison, so a value out of range still fires
                // OnChange even when it clamps back to the old value, e.g. 6 with max 5 while
                // current is 5.
                if (min > m_pCurrent) {
                    m_pCurrent = min;
                } else if (m_pCurrent > max) {
                    m_pCurrent = max;
                }
                if (m_pLabel != null) {
                    m_pLabel.text = "" + m_pCurrent;
                }
                if (m_pInputField != null) {
                    m_pInputField.value = "" + m_pCurrent;
                }
                // A button is flipped when its state disagrees with the rule: Previous disabled
                // exactly at min, Next exactly at max. This also re-enables buttons turned off by
                // Disable once the value moves off a bound.
                if (m_pBtnPrevious != null && (m_pCurrent == min) == m_pBtnPrevious.isEnabled) {
                    m_pBtnPrevious.isEnabled = !m_pBtnPrevious.isEnabled;
                }
                if (m_pBtnNext != null && (m_pCurrent == max) == m_pBtnNext.isEnabled) {
                    m_pBtnNext.isEnabled = !m_pBtnNext.isEnabled;
                }
                if (OnChange != null) {
                    OnChange ();
                }
            }
        }

        public UIButton btnPrevious { get { return m_pBtnPrevious; } }
        public UIButton btnNext { get { return m_pBtnNext; } }

        /// <summary>
        /// The button checks only log; the selector still runs with missing buttons because every
        /// use is null-checked.
        /// </summary>
        private void Awake() {
            if (m_pBtnPrevious == null) {
                Debug.LogError("Button \"Previous\" is not set in inspector!\n" + Tools.GetFullName(transform));
            }
            if (m_pBtnNext == null) {
                Debug.LogError("Button \"Next\" is not set in inspector!\n" + Tools.GetFullName(transform));
            }
            if (m_pInputField != null) {
                m_pInputField.onChange.Add(new EventDelegate(OnInputChange));
            }
            // Sets the starting value, updating label, input and buttons and firing OnChange.
            current = min;
        }

        /// <summary>
        /// In hold mode, the coroutine is started by name so Release can stop it by the same name;
        /// otherwise one step down, ignored at min.
        /// </summary>
        public void SetPrev() {
            if (m_pIncreaseOnHold) {
                m_pIsBtnNext = false;
                StartCoroutine("SetPrevNext");
            } else if (current > min) {
                current--;
            }
        }
        public void SetNext() {
            if (m_pIncreaseOnHold) {
                m_pIsBtnNext = true;
                StartCoroutine("SetPrevNext");
            } else if (current < max) {
                current++;
            }
        }
        /// <summary>
        /// Does nothing unless a hold is active; clears the flag first so the loop would also exit
        /// on its own.
        /// </summary>
        public void Release() {
            if (m_pBtnPressed) {
                m_pBtnPressed = false;
                StopCoroutine("SetPrevNext");
            }
        }
        public void Enable() {
            SetState(true);
        }
        public void Disable() {
            SetState(false);
        }
        /// <summary>
        /// Enables or disables both buttons and the input field, including its collider so it stops
        /// receiving clicks.
        /// </summary>
        private void SetState(bool state) {
            if (m_pBtnPrevious != null) {
                m_pBtnPrevious.isEnabled = state;
            }
            if (m_pBtnNext != null) {
                m_pBtnNext.isEnabled = state;
            }
            if (m_pInputField != null) {
                if (m_pInputField.GetComponent<Collider>() != null) {
                    m_pInputField.GetComponent<Collider>().enabled = state;
                }
                m_pInputField.enabled = state;
            }
        }
        /// <summary>
        /// Valid integers pass through the current setter and are clamped; text that does not parse
        /// is replaced by the current value.
        /// </summary>
        private void OnInputChange() {
            if (m_pInputField == null) {
                return;
            }
            int aux;
            if (int.TryParse(m_pInputField.value, out aux)) {
                current = aux;
            } else {
                m_pInputField.value = current.ToString();
            }
        }

        /// <summary>
        /// Applies the first step at once, then one step each time the accumulated real time passes
        /// the current interval, until Release or a bound.
        /// </summary>
        private System.Collections.IEnumerator SetPrevNext() {
            // A second press while a hold is active returns here, so one coroutine runs at a time.
            if (m_pBtnPressed) {
                yield break;
            }
            m_pBtnPressed = true;
            float timeBeforeChange = CHANGE_TIME_DEFAULT;
            float timePassed = 0.0f;
            if (m_pIsBtnNext) {
                if (current < max) {
                    current++;
                }
            } else if (min < current) {
                current--;
            }
            while (m_pBtnPressed) {
                if (timePassed > timeBeforeChange) {
                    // Keeping the remainder carries leftover time into the next interval.
                    timePassed %= timeBeforeChange;
                    // Step size grows as the interval shrinks: 1 while the interval exceeds 0.25
                    // s, 2 at 0.25 s, and 12 at the 0.04 s floor.
                    int val = Mathf.FloorToInt(0.5f / timeBeforeChange);
                    if (val < 1) {
                        val = 1;
                    }
                    if (m_pIsBtnNext) {
                        if (current < max) {
                            // Large steps can overshoot; the setter clamps, e.g. 98 plus 12 with
                            // max 100 gives 100.
                            current += val;
                        } else {
                            Release();
                            yield break;
                        }
                    } else if (min < current) {
                        current -= val;
                    } else {
                        Release();
                        yield break;
                    }
                    // Shrinks the interval by 0.85 until it reaches 0.04 s, e.g. 0.8, 0.68, 0.578,
                    // then clamps it there.
                    if (timeBeforeChange > CHANGE_TIME_MINIMUM) {
                        timeBeforeChange *= CHANGE_TIME_MULTIPLIER;
                    }
                    if (timeBeforeChange < CHANGE_TIME_MINIMUM) {
                        timeBeforeChange = CHANGE_TIME_MINIMUM;
                    }
                }
                // Waits one frame, then adds that frame's real delta time from CoreManager.
                yield return null;
                timePassed += CoreManager.realDeltaTime;
            }
        }
    }
}
