using UnityEngine;
using System;
using System.Collections.Generic;

namespace fs
{
	[AddComponentMenu("Northwind Games/UI/Local Manager")]
	public sealed class UILocalManager: MonoBehaviour, IApplySettings, ILinkable
	{
		private static List<UILocalManager> s_localManagerList = new List<UILocalManager>();
		private int m_pPosInList = -1; //index of this particular script in the list
		private List<ILinkable> m_pLinks = new List<ILinkable>();
		
		private void Awake()
		{
			Tools.CreateLink(this, UIManager.instance);
			
			// The index equals the list position and is shifted down in OnDestroy so it stays in
			// step.
			m_pPosInList = s_localManagerList.Count; //Store position
			s_localManagerList.Add(this); //Add this Local Manager script to the list
		}
		
		private void OnEnable()
		{
			//disables other local managers
			foreach (UILocalManager manager in s_localManagerList)
			{
				// Enabling one manager disables every other one, so at most one is enabled at a
				// time.
				if (manager.posInList != m_pPosInList)
				{
					manager.enabled = false; //Will recursively call OnDisable() of script in question
				}
			}
		}
		
		private void OnDestroy()
		{
			//break all its links
			DestroyLinks();
			
			//Remove this particular Local Manager from the list
			s_localManagerList.Remove(this);
			//Subtract 1 from the position of all Local Manager scripts that are greater than the position of the removed script
			foreach (UILocalManager manager in s_localManagerList)
			{
				// Only managers after the removed one decrease their index.
				manager.UpdateListPos(m_pPosInList);
			}
		}
		
		public void UpdateListPos(int deleted)
		{
			if (m_pPosInList > deleted)
			{
				m_pPosInList--;
			}
		}
		
		public bool OnApplySettings(SettingsType settingsType, Value settings)
		{
			return true;
		}
		
		public void DestroyLinks()
		{
			//destroy all links
			foreach (ILinkable link in m_pLinks)
			{
				//disconnect from both sides
				link.DestroyLink(this);
			}
			// Called once for the whole list before clearing it.
			OnDestroyLinks(m_pLinks);
			
			m_pLinks.Clear();
		}	
		 
		public void CreateLink(ILinkable another)
		{
			//link can be added once
			if (!m_pLinks.Contains(another))
			{
				//make a link
				m_pLinks.Add(another);
				
				//execute default callback
				OnCreateLink(another);
			}
		}
		
		public void DestroyLink(ILinkable another)
		{
			//remove link from both sides
			if (m_pLinks.Remove(another))
			{
				//execute default callback
				List<ILinkable> links = new List<ILinkable>();
				links.Add(another);
				OnDestroyLinks(links);
			}
		}
		
		//default on create / destroy callbacks
		//make sure links aren't changed outside these methods!
		public void OnCreateLink(ILinkable another)
		{
			//it acts like subscription, so called by subscriber
		}
		
		public void OnDestroyLinks(List<ILinkable> links)
		{
		}
		
		public bool CanDestroyLinkWith(ILinkable another)
		{
			return true;
		}
		
		public void OnDespawn(List<ILinkable> links)
		{
		}
		
		public int posInList
		{
			get	{ return m_pPosInList; }
		}
	}
}
