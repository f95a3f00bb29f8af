/*
 * Keeps the sets of registered noise sources and listeners behind a singleton that the static
 * methods forward to. NoiseEvent passes a noise to each listener that is within both the global
 * maximum distance and the noise's own distance. A coroutine started in Start asks every listener
 * to refresh its noise search about once a second. Registered objects that are ILinkable are
 * linked to this manager, and OnDestroyLinks removes them from both sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Bluefin Works/Managers/Noise Manager")]
	public sealed partial class NoiseManager : Manager
	{
		private static NoiseManager s_instance = null;
		
		/// <summary>
		/// Hash sets make a second registration of the same object a no-op that returns false from
		/// ManageNoise or ManageListener.
		/// </summary>
		private HashSet<INoiseSource> m_pNoiseSources = new HashSet<INoiseSource>();
		private HashSet<INoiseListener> m_pNoiseListeners = new HashSet<INoiseListener>();
		
		private Coroutine m_pUpdateNoiseSearch;
		
		public static NoiseManager instance
		{
			get
			{
				return s_instance;
			}
		}
		
		public override int type
		{
			get
			{
				return Types.MANAGER_NOISE;
			}
		}
		
		protected override void Awake()
		{
			if (s_instance != null)
			{
				Destroy(gameObject); return;
			}
			
			base.Awake();
			s_instance = this;
		}
		
		protected override void Start()
		{
			base.Start();
			m_pUpdateNoiseSearch = Coroutine.StartCoroutineWithResult(this, UpdateNoiseSearch());
		}
		
		public override void Reset()
		{
			
		}
		
		#region MainMethods
		public override void OnDestroyLinks(List<ILinkable> links)
		{
			INoiseSource source;
			INoiseListener listener;
			
			for (int i = 0; i < links.Count; i++)
			{
			    // One object may be both a source and a listener, so both casts are checked for
			    // each link.
			    source = links[i] as INoiseSource;
			    if (source != null)
				{
					m_pNoiseSources.Remove(source);
				}
				
				listener = links[i] as INoiseListener;
				if (listener != null)
				{
					m_pNoiseListeners.Remove(listener);
				}
			}
		}
		
		public static bool NoiseEvent(NoiseData noise)
		{
			return s_instance.NoiseEventInternal(noise);
		}
		
		public static bool TryGetNearNoiseSource(Vector3 actor, List<INoiseSource> ignoreList, out NoiseData source)
		{
			return s_instance.TryGetNearNoiseSourceInternal(actor, ignoreList, out source);
		}
		
		/// <summary>
		/// A listener is notified only if its distance is within both limits. For example, a noise
		/// with distance 10 reaches a listener 8 units away but not one 12 units away, whatever the
		/// global cap. The method returns true in every case.
		/// </summary>
		private bool NoiseEventInternal(NoiseData noise)
		{
			float distance;
			
			foreach (var listener in m_pNoiseListeners)
			{
				distance = Vector3.Distance(listener.position, noise.position);
				
				if (distance <= Consts.C_MAX_NOISE_DISTANCE && distance <= noise.distance)
				{
					listener.OnNoise(noise);
				}
			}
			return true;
		}
		
		/// <summary>
		/// Returns false for a null listener, a missing manager or a repeat registration. The link
		/// is created only on the first successful add.
		/// </summary>
		public static bool ManageListener(INoiseListener listener)
		{
			if (s_instance == null || listener == null)
				return false;
			
			if (!s_instance.m_pNoiseListeners.Add(listener))
			{
				return false;
			}
			
			var link = listener as ILinkable;
			if (link != null)
			{
				Tools.CreateLink(s_instance, link);
			}
			return true;
		}
		
		public static void UnmanageListener(INoiseListener listener)
		{
			if (s_instance == null || listener == null)
				return;
			
			// The link is released only when the listener was actually registered.
			if (s_instance.m_pNoiseListeners.Remove(listener))
			{
				var link = listener as ILinkable;
				if (link != null)
				{
					s_instance.ReleaseLink(link);
				}
			}
		}
		
		public static bool ManageNoise(INoiseSource source)
		{
			if (s_instance == null || source == null)
				return false;
			
			if (!s_instance.m_pNoiseSources.Add(source))
			{
				return false;
			}
			
			var link = source as ILinkable;
			if (link != null)
			{
				Tools.CreateLink(s_instance, link);
			}
			return true;
		}
		
		public static void UnmanageNoise(INoiseSource source)
		{
			if (s_instance == null || source == null)
				return;
			
			if (s_instance.m_pNoiseSources.Remove(source))
			{
				var link = source as ILinkable;
				if (link != null)
				{
					s_instance.ReleaseLink(link);
				}
			}
		}
		#endregion
		
		#region Utilities
		private IEnumerator UpdateNoiseSearch()
		{
			// The first yield delays the loop by one frame. WaitForSeconds then uses scaled time,
			// so the interval stretches when the time scale is lowered.
			yield return null;
			while (true)
			{
				yield return new WaitForSeconds(1.0f);
				
				foreach (var listener in m_pNoiseListeners)
				{
					listener.UpdateNoiseSearch();
				}
				
				yield return null;
			}
		}
		#endregion
	}
}
