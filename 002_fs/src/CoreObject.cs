using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace fs
{
	/// <summary>
	/// Base of the game's scene objects. Links tie two objects together: each side keeps the
	/// other in its list (Tools.CreateLink makes both sides) and is told when the first link is
	/// made or the last broken; each reference to an object (a target, an attack target) holds
	/// and releases its own link. Signals are sent by EmitSignal to the methods connected to this object; a
	/// connection lasts while its object stays linked (breaking the link disconnects it) and is
	/// skipped once that object is destroyed.
	/// </summary>
	public abstract class CoreObject : MonoBehaviour, ILinkable, ISignalable, IApplySettings
	{
		#region Nested

		private sealed class Connection
		{
			public int signal;
			public CoreObject obj;
			public SignalDelegate method;
		}

		#endregion

		#region Fields

		public Vector3 m_centerOffset = Vector3.zero;

		protected Transform m_pTransform;

		private List<ILinkable> m_pLinks = new List<ILinkable>();
		private List<Connection> m_pConnections = new List<Connection>();

		#endregion

		#region Unity

		protected virtual void Awake()
		{
			m_pTransform = transform;
		}

		protected virtual void Start()
		{
		}

		/// <summary>
		/// A destroyed object breaks all of its links.
		/// </summary>
		protected virtual void OnDestroy()
		{
			DestroyLinks();
			m_pConnections.Clear();
		}

		#endregion

		#region Links

		public virtual void CreateLink(ILinkable another)
		{
			if (another == null)
				return;
			bool first = !m_pLinks.Contains(another);
			m_pLinks.Add(another);
			if (first)
				OnCreateLink(another);
		}

		/// <summary>
		/// Breaks this side of one link; with the last one the signals connected by that object drop.
		/// </summary>
		public virtual void DestroyLink(ILinkable another)
		{
			if (!m_pLinks.Remove(another) || m_pLinks.Contains(another))
				return;
			DisconnectSignals(another as CoreObject);
			OnDestroyLinks(new List<ILinkable> { another });
		}

		/// <summary>
		/// Breaks every link from both sides, then tells this object once with the whole list.
		/// </summary>
		public virtual void DestroyLinks()
		{
			if (m_pLinks.Count == 0)
				return;
			List<ILinkable> links = new List<ILinkable>(m_pLinks);
			m_pLinks.Clear();
			for (int i = 0; i < links.Count; i++)
			{
				if (!ReferenceEquals(links[i], null))
					links[i].DestroyLink(this);
				DisconnectSignals(links[i] as CoreObject);
			}
			OnDestroyLinks(links);
		}

		/// <summary>
		/// Breaks the link with another object from both sides.
		/// </summary>
		public void ReleaseLink(ILinkable another)
		{
			Tools.DestroyLink(this, another);
		}

		public bool IsLinked(ILinkable another)
		{
			return !ReferenceEquals(another, null) && m_pLinks.Contains(another);
		}

		public virtual void OnCreateLink(ILinkable another)
		{
		}

		public virtual void OnDestroyLinks(List<ILinkable> links)
		{
		}

		public virtual void OnDespawn(List<ILinkable> links)
		{
		}

		public virtual bool CanDestroyLinkWith(ILinkable another)
		{
			return true;
		}

		/// <summary>
		/// A copy of the linked objects, each once.
		/// </summary>
		public ILinkable[] links
		{
			get { return m_pLinks.Distinct().ToArray(); }
		}

		#endregion

		#region Signals

		/// <summary>
		/// Calls the connected methods in the order they were connected and returns the last
		/// result (invalid when nothing is connected).
		/// </summary>
		public virtual Value EmitSignal(int signal, params Value[] data)
		{
			Value result = Value.invalid;
			Connection[] connections = m_pConnections.ToArray();
			for (int i = 0; i < connections.Length; i++)
			{
				Connection c = connections[i];
				if (c.signal != signal || c.obj == null || !m_pConnections.Contains(c))
					continue;
				result = c.method(this, signal, data);
			}
			return result;
		}

		/// <summary>
		/// False when the object already has a method connected to this signal.
		/// </summary>
		public virtual bool ConnectSignal(int signal, CoreObject obj, SignalDelegate objMethod)
		{
			if (obj == null || objMethod == null)
				return false;
			if (m_pConnections.Exists(c => c.signal == signal && c.obj == obj))
				return false;
			m_pConnections.Add(new Connection { signal = signal, obj = obj, method = objMethod });
			return true;
		}

		public virtual void DisconnectSignal(int signal, CoreObject obj)
		{
			m_pConnections.RemoveAll(c => c.signal == signal && ReferenceEquals(c.obj, obj));
		}

		public virtual void DisconnectSignals(CoreObject obj)
		{
			if (!ReferenceEquals(obj, null))
				m_pConnections.RemoveAll(c => ReferenceEquals(c.obj, obj));
		}

		public virtual void DisconnectSignals()
		{
			m_pConnections.Clear();
		}

		#endregion

		#region Settings

		public virtual bool OnApplySettings(SettingsType settingsType, Value settings)
		{
			return true;
		}

		#endregion

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		#region Properties

		/// <summary>
		/// The object code, one of Types.OBJECT_*.
		/// </summary>
		public virtual int objectType
		{
			get { return Types.OBJECT_BASE; }
		}

		public new virtual string name
		{
			get { return base.name; }
			set { base.name = value; }
		}

		public virtual Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public virtual Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public Vector3 localScale
		{
			get { return transform.localScale; }
			set { transform.localScale = value; }
		}

		public Transform parent
		{
			get { return transform.parent; }
			set { transform.parent = value; }
		}

		/// <summary>
		/// The point aimed at and measured to: the position moved by m_centerOffset.
		/// </summary>
		public virtual Vector3 center
		{
			get { return position + m_centerOffset; }
		}

		#endregion
	}
}
