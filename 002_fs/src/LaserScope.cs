/*
 * Draws a laser line each frame from the player's center along the player's facing direction. The
 * line ends at the first collider hit on the bullet layer mask within C_DISTANCE, or at full range
 * otherwise. An optional pointer object is placed at the hit point and hidden on a miss. Start
 * caches the LineRenderer and launches a coroutine that keeps nudging m_pAniDir and m_minWidth by
 * random amounts.
 */
using UnityEngine;
using System.Collections;

namespace fs
{
	public class LaserScope : CoreObject
	{
		/// <summary>
		/// Ray length, and the distance of the line's end point when nothing is hit, in world
		/// units.
		/// </summary>
		const int C_DISTANCE = 50;

		public bool m_fade;
		public float m_fadeSpeed = 1.0f;
		public Color m_color;

		public float m_minWidth = 0.5f;
		public float m_maxWidth = 1.0f;

		public float m_pulseSpeed   = 1.0f;
		public float m_scrollSpeed  = 1.0f;
		public GameObject m_pointer;

		LineRenderer m_pLineRenderer;

		float m_pAniDir = 1.0f;

		public override int objectType
		{
			get
			{
				return Types.OBJECT_BASE;
			}
		}

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();
			m_pLineRenderer = gameObject.GetComponent<LineRenderer>();

			StartCoroutine(ChoseNewAnimationTargetCoroutine());
		}


		void Update()
		{
			GetComponent<Renderer>().material.SetColor("_Color", m_color);
			if(m_pointer)
			{
				m_pointer.GetComponent<Renderer>().material.SetColor("_Color", m_color);
			}

			Vector2 v = GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
			v.x += Time.deltaTime * m_pAniDir * m_scrollSpeed;
			
		    float wd = Mathf.PingPong(Time.time * m_pulseSpeed, 1.0f);
		    wd 		 = Mathf.Max(m_minWidth, wd);
		    wd 		 = m_maxWidth;
			m_pLineRenderer.SetWidth(wd, wd);	

			// The line starts at the player's center, so a player instance must exist while this
			// component updates.
			m_pLineRenderer.SetPosition(0, Player.instance.center);   // Set start position

			// blink
			{
				Color c  = GetComponent<Renderer>().material.GetColor("_GlowColor");
				// Glow alpha rises from 0 to 1 over one second and falls back over the next,
				// giving a two-second blink cycle.
				float fr = Mathf.PingPong(Time.time * 1.0f, 1.0f);
				c.a      = fr;

				GetComponent<Renderer>().material.SetColor("_GlowColor", c);
			}

			RaycastHit hit;
			Physics.Raycast(Player.instance.center, Player.instance.faceDirectionForward, out hit, C_DISTANCE, Consts.LM_BULLETS);
			if(hit.collider)
			{
				m_pLineRenderer.SetPosition(1, hit.point);				// Set end position

				Vector2 v2 		   = GetComponent<Renderer>().material.GetTextureScale("_MainTex");
				v2.x 			   = 0.1f * hit.distance;

				if(m_pointer)
				{
					m_pointer.GetComponent<Renderer>().enabled = true;
					// Moving 1% of the way from the hit point toward the player keeps the pointer
					// just in front of the struck surface.
					m_pointer.transform.position = hit.point + (Player.instance.position - hit.point) * 0.01f;
					m_pointer.transform.rotation = Quaternion.LookRotation(hit.normal, Player.instance.transform.up);
				}
			}
			else
			{
				if(m_pointer)
				{
					m_pointer.GetComponent<Renderer>().enabled = false;
				}
				m_pLineRenderer.SetPosition(1, Player.instance.center + (C_DISTANCE * Player.instance.faceDirectionForward));	// Set end position

				Vector2 v2       = GetComponent<Renderer>().material.GetTextureScale("_MainTex");
				v2.x 		     = 5.0f;
			}
		}

		IEnumerator ChoseNewAnimationTargetCoroutine()
		{
			while (true)
			{
				// Each pass keeps 90% of the old value and blends in 10% of a random 0.5 to 1.5.
				// For example, 1.0 and 1.5 give 1.05, so the value drifts slowly around 1.
				m_pAniDir 	= m_pAniDir 	* 0.9f + Random.Range(0.5f, 1.5f) * 0.1f;
				yield return null;

				m_minWidth  = m_minWidth 	* 0.8f + Random.Range(0.1f, 1.0f) * 0.2f;

				// 1 + value * 2 - 1 reduces to a random wait of 0 to 2 seconds.
				yield return new WaitForSeconds(1.0f + Random.value * 2.0f - 1.0f);
			}
		}
	}	
}
