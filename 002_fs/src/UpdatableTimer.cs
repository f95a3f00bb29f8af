namespace fs
{
	/// <summary>
	/// Counts game time up to a span; duration is the time counted since the last reset.
	/// </summary>
	public class UpdatableTimer
	{
		private float m_pTime;
		private float m_pDuration;

		public UpdatableTimer(float time)
		{
			m_pTime = time;
		}

		/// <summary>
		/// Adds this frame's time and returns true once the span is reached; with reset the
		/// timer then starts again over newTime.
		/// </summary>
		public bool Update(bool reset = false, float newTime = 0f)
		{
			m_pDuration += CoreManager.deltaTime;
			if (m_pDuration < m_pTime)
				return false;

			if (reset)
			{
				m_pTime = newTime;
				Reset();
			}
			return true;
		}

		public void Reset()
		{
			m_pDuration = 0f;
		}

		public float duration
		{
			get { return m_pDuration; }
		}
	}
}
