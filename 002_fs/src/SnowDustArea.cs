/*
 * Runs a snow dust particle system that switches its own object off when the player camera is far
 * away and back on when it comes near. UpdateState is called from outside at intervals. It
 * measures the horizontal distance from the camera to a box built in Awake, activates or
 * deactivates the object, and starts or stops playback around an emission threshold of 0.1. It
 * then sets the emission from the weather phase curve, scaled by effects quality.
 */
using UnityEngine;

namespace fs
{
	[RequireComponent( typeof( ParticleSystem ) )]
	[AddComponentMenu( "Example Labs/Weather/Snow Dust Area" )]
	public sealed class SnowDustArea : Trigger
	{
		public ParticleSystem m_particleSystem;
		public AnimationCurve m_emissionRate = new AnimationCurve();

		Bounds m_pBound;

		protected override void Awake()
		{
			base.Awake();

			// The box is built only once, from the horizontal position and the local scale, so it
			// does not follow later moves of the object.
			m_pBound = new Bounds( Tools.HorizontalPosition( position ), transform.localScale );

			if( m_particleSystem == null )
			{
				m_particleSystem = GetComponent<ParticleSystem>();
			}
		}

		public void Reset()
		{
			m_particleSystem.Clear();
			m_particleSystem.emissionRate = 0;
		}

		public void UpdateState()
		{
			bool desactivation = true;

			if( PlayerCamera.instance != null )
				desactivation = Mathf.Sqrt( m_pBound.SqrDistance( Tools.HorizontalPosition( PlayerCamera.instance.position ) ) ) >= Consts.C_MAX_SNOW_DUST_DISTANCE + ( int ) Video.effectsQuality;

			if( gameObject.activeSelf && desactivation )
			{
				Reset();
				gameObject.SetActive( false );
			}
			else if( !gameObject.activeSelf && !desactivation )
			{
				gameObject.SetActive( true );
			}
			else if( !desactivation )
			{
				if( m_particleSystem.emissionRate < 0.1f && m_particleSystem.isPlaying )
				{
					m_particleSystem.Stop();
				}
				else if( m_particleSystem.emissionRate >= 0.1f && m_particleSystem.isStopped )
				{
					m_particleSystem.Play();
				}
			}

			// Emission is the curve value at the weather phase times the quality divided by 6; a
			// curve value of 3 gives 3 at quality 6 and 1.5 at quality 3.
			m_particleSystem.emissionRate = m_emissionRate.Evaluate( WeatherManager.phase ) * ( float ) Video.effectsQuality / 6F;
		}

		#region properties
		public override int type { get { return Types.TRIGGER_SNOW_DUST_AREA; } }
		#endregion
	}
}
