/*
 * One entry in the workbench upgrade list: it holds an ItemUpgradeData, shows its translated type
 * name and reports selection to its UIPanelWorkbench. Assigning upgradeData renames the game
 * object to the upgrade type and refreshes the label. The toggle's onChange calls Select, which
 * notifies the panel only when this toggle is the active one in group 22, the group the panel
 * gives to the prefab for these entries.
 */
using UnityEngine;

namespace fs
{
	public class UIItemUpgradeData : Translatable
	{
		//===============================

		public override int objectType { get { return Types.UI_COMPONENT; } }

		//--------------------------------

		public UIToggle toggle { get { return m_pToggle; } }
		public UIButton button { get { return m_pButton; } }
		public UILabel label { get { return m_pLabel; } }

		//--------------------------------

		public ItemUpgradeData upgradeData {
			get { return m_pData; }
			set {
				m_pData = value;
				name = m_pData != null ? m_pData.upgradeType : "no_data";
				UpdateLang();
			}
		}

		//===============================

		#region Editor

		// Root ------

		[SerializeField] private UIPanelWorkbench	m_pPanel = null;
		[SerializeField] private UIToggle 			m_pToggle = null;
		[SerializeField] private UIButton			m_pButton = null;

		// Text ------

		[SerializeField] private UILabel 			m_pLabel = null;

		#endregion Editor

		//================================

		private ItemUpgradeData	m_pData = null;

		//================================

		protected override void Awake()
		{
			base.Awake();

			Tools.CreateLink(UIManager.instance, this);

			m_pToggle.onChange.Add(new EventDelegate(Select));
		}

		//--------------------------------

		public void Select()
		{
			// NGUI raises onChange when a toggle turns off as well, so this check keeps an entry
			// being deselected from reporting.
			if (UIToggle.GetActiveToggle(22) == m_pToggle)
				m_pPanel.OnUpgradeSelect(m_pData);
		}

		//--------------------------------

		public override void UpdateLang()
		{
			label.text = Tr.T(m_pData != null ? Consts.D_UPGRADE_TYPES[m_pData.upgradeType] : "string.no_data");
		}
	}
}
