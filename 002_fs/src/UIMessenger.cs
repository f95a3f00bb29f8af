/*
 * Shows timestamped, colored log messages in a scrolling label that fades in, stays and fades out.
 * ShowMessage formats a message and either adds it at once or queues it while the display is fully
 * visible. Update releases one queued message per QUEUE_TIME of real time. AddMessage caps the
 * lines, scrolls to the newest, and opens the window or extends its time, while MessageCoroutine
 * drives the alpha and closes the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
    public sealed class UIMessenger
        : UIWindow
    {
        private const float MESSAGE_DISPLAY_TIME = 7.2f;
        private const float FADE_TIME = 0.4f;
        private const float QUEUE_TIME = 0.3f;

        [SerializeField]
        private UIPanel m_pScrollPanel = null;
        [SerializeField]
        private UILabel m_pLabel = null;
        [SerializeField]
        private int m_pMaxMessages = 10;

        private float m_pDisplayTimeLeft = 0;
        /// <summary>
        /// This holds an NGUI hex color for each LogType; ShowMessage indexes it directly, and all
        /// five LogType values have an entry.
        /// </summary>
        private Dictionary<LogType, String> m_pMessageTypeColors = new Dictionary<LogType, String>() { { LogType.Assert, "777777" },
                                                                                                       { LogType.Error, "FF0000" },
                                                                                                       { LogType.Exception, "0033FF" },
                                                                                                       { LogType.Log, "FFFFFF" },
                                                                                                       { LogType.Warning, "FFFF00" } };
        private List<String> m_pQueue = new List<String>();
        private float m_pQueueTime = 0f;
        private List<String> m_pMessages = new List<String>();

        protected override void Awake()
        {
            base.Awake();

            if (m_pScrollPanel == null)
                Log.Error("UIPanel component not set for UIMessager: " + Tools.GetFullName(transform));
            if (m_pLabel == null)
                Log.Error("UILabel component not set for UIMessager: " + Tools.GetFullName(transform));
            // The window stays hidden until the first message, since only MessageCoroutine raises
            // the alpha.
            this.widget.alpha = 0;
            Tools.CreateLink(UIManager.instance, this);
        }

        protected override void Update()
        {
            if (m_pQueue.Count == 0)
                return;
            // The queue timer advances in real time only while messages wait, and it restarts
            // after each release, so three queued messages come out 0.3 s apart.
            m_pQueueTime += CoreManager.realDeltaTime;
            if (m_pQueueTime < QUEUE_TIME)
                return;
            this.AddMessage(m_pQueue[0]);
            m_pQueue.RemoveAt(0);
            m_pQueueTime = 0;
        }

        public override void UpdateLang()
        {
            // Deletes all log messages written in the previous language.
            this.Reset();
        }

        /// <summary>
        /// Resets all and deletes all log messages.
        /// </summary>
        public void Reset()
        {
            m_pMessages.Clear();
            m_pLabel.text = String.Empty;
            if (isOpened)
            {
                StopCoroutine("MessageCoroutine");
                this.Close();
            }
        }

        /// <summary>
        /// Shows message on screen and write it to log.
        /// </summary>
        /// <param name="message">Log message</param>
        /// <param name="msgType">Log message type (error, warning, log, exception or assert)</param>
        public void ShowMessage(String message, LogType msgType)
        {
            if (message.IsEmpty())
                return;
            
            GameDateTime worldTime = Tools.ConvertGameTime(WeatherManager.dayTime);
            // For example, a warning becomes [FFFF00]HH:MM) text[-], an NGUI color tag around the
            // game time and the text.
            String text = String.Format("[{0}]{1}) {2}[-]",
                                        m_pMessageTypeColors[msgType],
                                        String.Format("{0}:{1}", UITools.AddZeroes(worldTime.hour, 2), UITools.AddZeroes(worldTime.minute, 2)),
                                        message);
            // Messages are queued only while the window is open and not yet fading out; when it is
            // closed or fading, the text goes straight in.
            if (isOpened && m_pDisplayTimeLeft > FADE_TIME)
                m_pQueue.Add(text);
            else
                AddMessage(text);
        }

        private void AddMessage(String text)
        {
            if (m_pLabel == null || m_pScrollPanel == null)
                return;
			// At the cap, the oldest line is dropped, so the count never goes past m_pMaxMessages.
			if (m_pMessages.Count == m_pMaxMessages) 
			{
				m_pMessages.RemoveAt(0);
			}
			m_pMessages.Add(text);
			m_pLabel.text = String.Join("\n", m_pMessages.ToArray());
			// If the label is taller than the panel, it is raised by the difference. For example,
			// a 300 label in a 200 panel moves up 100, so the newest lines at the bottom stay in
			// view.
			int dY = m_pLabel.height - (int)m_pScrollPanel.height;
			if (dY <= 0) 
			{
				m_pLabel.transform.localPosition = Vector3.zero;
			} else 
			{
				m_pLabel.transform.localPosition = new Vector3(0f, (float)dY, 0f);
			}
            // An open window gets 7.2 s minus how far it has faded, up to 0.4. With 0.1 s left it
            // gets 7.1, so the coroutine resumes fading in from alpha 0.25 instead of jumping.
            if (isOpened)
                m_pDisplayTimeLeft = MESSAGE_DISPLAY_TIME - (m_pDisplayTimeLeft < FADE_TIME ? m_pDisplayTimeLeft : FADE_TIME);
            else
            {
                Open();
                m_pDisplayTimeLeft = MESSAGE_DISPLAY_TIME;
                // The coroutine is started by name so that Reset can stop it with StopCoroutine
                // using the same name.
                StartCoroutine("MessageCoroutine");
            }
        }

        private IEnumerator MessageCoroutine()
        {
            while (m_pDisplayTimeLeft > 0)
            {
                // Alpha rises over the first 0.4 s, holds at 1, and falls over the last 0.4 s; for
                // example, 0.2 s left gives 0.5.
                if (m_pDisplayTimeLeft < FADE_TIME)
                    this.widget.alpha = m_pDisplayTimeLeft / FADE_TIME;
                else if (MESSAGE_DISPLAY_TIME - m_pDisplayTimeLeft < FADE_TIME)
                    this.widget.alpha = (MESSAGE_DISPLAY_TIME - m_pDisplayTimeLeft) / FADE_TIME;
                else if (this.widget.alpha < 1)
                    this.widget.alpha = 1;
                m_pDisplayTimeLeft -= CoreManager.realDeltaTime;
                yield return null;
            }

            // Close runs one frame after alpha reaches 0.
            this.widget.alpha = 0;
            yield return null;
            Close();
        }

        #region Non-inherited Properties
        public bool awakened { get { return m_pAwakened; } }
        #endregion
    }
}
