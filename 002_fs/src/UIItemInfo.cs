/*
 * Shows a static item description with an externally supplied quantity, without live item data or
 * rot state. Assigning itemInfo, directly or through Set, rebuilds the panel: stat rows are
 * cleared, the name, stats, description and quantity label are refilled, and the icon is set. Stat
 * rows are prefab labels spread over two grids, at most seven each, with weapon and armour rows
 * chosen by the info's runtime type. UpdateLang translates the captions and rebuilds the stats.
 */
using UnityEngine;
using fs;

namespace fs
{
    public class UIItemInfo : Translatable
    {
        public enum InfoType {
            Info = 0,
            Data = 1
        }
        [SerializeField]
        private InfoType 			m_pInfoType	= InfoType.Info;

        /// <summary>
        /// Item being shown; null hides the name, description and quantity labels.
        /// </summary>
        private ItemInfo			m_pInfo		= null;
        /// <summary>
        /// Count shown in the quantity label for stacked items; changing it does not redraw the
        /// label until the next rebuild.
        /// </summary>
        private int					m_pQuantity	= 0;

        [SerializeField]
        private UILabel				m_pItemName				= null;
        [SerializeField]
        private UITexture			m_pItemIcon				= null;

        [SerializeField]
        private UILabel				m_pStatsCaption			= null;

        [SerializeField]
        private UIGrid				m_pStatsLeft			= null;
        [SerializeField]
        private UIGrid				m_pStatsRight			= null;

        [SerializeField]
        private UILabel				m_PrefabLabelStats		= null;

        [SerializeField]
        private UILabel				m_pDescriptionCaption	= null;
        [SerializeField]
        private UILabel				m_pDescriptionValue		= null;

        [SerializeField]
        private string				m_pQuantityPrefix		= string.Empty;
        [SerializeField]
        private UILabel				m_pLabelQuantity		= null;

        public override int objectType { get { return Types.UI_COMPONENT; } }

        /// <summary>
        /// Public setter: assigning any value, including the same one or null, runs a full
        /// UpdateInfo.
        /// </summary>
        public ItemInfo itemInfo
        {
            get { return m_pInfo; }
            set {
                m_pInfo = value;
                UpdateInfo();
            }
        }
        public int quantity
        {
            get { return m_pQuantity; }
            set { m_pQuantity = value; }
        }

        /// <summary>
        /// Builds the panel from whatever info was assigned before Start; the captions get their
        /// text only from UpdateLang.
        /// </summary>
        protected override void Start()
        {
            Debug.Log ("NOT FULL");
            base.Start();
            Tools.CreateLink (UIManager.instance, this);
            UpdateInfo();
        }

        public void UpdateInfo()
        {
            ClearStats ();

            UpdateTextInfo ();

            UITools.SetItemTexture(m_pItemIcon, itemInfo);
        }

        /// <summary>
        /// An ItemResource with no item is ignored and leaves the current display as it is.
        /// </summary>
        public void Set(ItemResource itemResource)
        {
            if (itemResource.item == null)
            {
                return;
            }

            // Quantity is set before itemInfo, because the itemInfo setter redraws the quantity
            // label straight away.
            quantity = itemResource.quantity;
            itemInfo = itemResource.item;
        }

        /// <summary>
        /// Stat rows include translated prefixes, so a language change destroys and rebuilds them.
        /// </summary>
        public override void UpdateLang()
        {
            if (m_pStatsCaption != null) {
                m_pStatsCaption.text = Tr.T ("string.stats");
            }
            if (m_pDescriptionCaption != null) {
                m_pDescriptionCaption.text = Tr.T ("string.description");
            }

            ClearStats ();
            UpdateTextInfo ();
        }

        /// <summary>
        /// The caller must clear the grids first, as UpdateInfo and UpdateLang do, or rows pile up.
        /// </summary>
        private void UpdateTextInfo()
        {
            if (itemInfo != null) {
                if (m_pItemName != null) {
                    if (!m_pItemName.gameObject.activeSelf) {
                        NGUITools.SetActive (m_pItemName.gameObject, true);
                    }
                    m_pItemName.text = itemInfo.name;
                }
                if (m_PrefabLabelStats != null) {
                    // Weight is divided by 1000 for the kilogram label, e.g. 1500 shows as 1.5.
                    AddStat (true, Tr.T ("string.weight")+ "(" + Tr.T ("string.kg") + "): " + itemInfo.weight / 1000.0f);
                    // Separately stored items show their base resource in the right grid.
                    if (itemInfo.storedSeparately) {
                        AddStat (false, Tr.T ("string.resource") + ": " + itemInfo.resource);
                    }

                    // Type tests pick the extra rows; each weapon and armour value comes from the
                    // static info alone, and accuracy shows only its base value.
                    if (itemInfo is WeaponItemInfo) {
                        WeaponItemInfo weaponInfo = itemInfo as WeaponItemInfo;
                        AddStat (true, Tr.T ("string.atk_rate") + ": " + weaponInfo.attackRate);
                        // Firearm rows below go to the right grid and dereference ammoInfo, so a
                        // firearm needs an ammo type set.
                        AddStat (true, Tr.T ("string.accuracy") + ": " + weaponInfo.accuracy);
                        AddStat (true, Tr.T ("string.damage") + ": " + weaponInfo.damage + (weaponInfo.multiBullets ? " x" + weaponInfo.multiBulletsCount : string.Empty));
                        AddStat (true, Tr.T ("string.range") + ": " + weaponInfo.range);
                        AddStat (true, Tr.T ("string.noise_distance") + ": " + weaponInfo.noiseDistance);
                        if (weaponInfo.weaponClass == Types.WEAPON_CLASS_FIREARM) {
                            AddStat (false, Tr.T ("string.ammo_type") + ": " + weaponInfo.ammoInfo.name);
                            AddStat (false, Tr.T ("string.ammo_capacity") + ": " + weaponInfo.ammoCapacity);
                            AddStat (false, Tr.T ("string.reload_time") + ": " + weaponInfo.reloadTime);
                            AddStat (false, Tr.T ("string.bullet_speed") + ": " + weaponInfo.bulletSpeed);
                        }
                    } else if (itemInfo is ArmorItemInfo) {
                        ArmorItemInfo armorInfo = itemInfo as ArmorItemInfo;
                        AddStat (true, Tr.T ("string.defence") + ": " + armorInfo.defence);
                        AddStat (false, Tr.T ("string.temp_bonus") + ": " + armorInfo.temperatureBonus);
                    }
                    // Grids lay out new children only on Reposition, so it runs after all rows are
                    // added.
                    if (m_pStatsLeft != null) {
                        m_pStatsLeft.Reposition ();
                    }
                    if (m_pStatsRight != null) {
                        m_pStatsRight.Reposition ();
                    }
                }
                if (m_pDescriptionValue != null) {
                    if (!m_pDescriptionValue.gameObject.activeSelf) {
                        NGUITools.SetActive (m_pDescriptionValue.gameObject, true);
                    }
                    m_pDescriptionValue.text = itemInfo.description;
                }
                // Separately stored items hide the quantity label; others show prefix plus the
                // quantity field.
                if (m_pLabelQuantity != null) {
                    if (itemInfo.storedSeparately) {
                        if (m_pLabelQuantity.gameObject.activeSelf) {
                            NGUITools.SetActive (m_pLabelQuantity.gameObject, false);
                        }
                    } else {
                        if (!m_pLabelQuantity.gameObject.activeSelf) {
                            NGUITools.SetActive (m_pLabelQuantity.gameObject, true);
                        }
                        m_pLabelQuantity.text = m_pQuantityPrefix + quantity;
                    }
                }
            } else {
                if (m_pItemName != null && m_pItemName.gameObject.activeSelf) {
                    NGUITools.SetActive (m_pItemName.gameObject, false);
                }
                if (m_pDescriptionValue != null && m_pDescriptionValue.gameObject.activeSelf) {
                    NGUITools.SetActive (m_pDescriptionValue.gameObject, false);
                }
                if (m_pLabelQuantity != null && m_pLabelQuantity.gameObject.activeSelf) {
                    NGUITools.SetActive (m_pLabelQuantity.gameObject, false);
                }
            }
        }

        /// <summary>
        /// Same placement rule as the full panel: preferred grid, the other grid once it has seven
        /// rows, nothing once both do.
        /// </summary>
        private void AddStat(bool left, string val) {
            if (m_pStatsLeft == null || m_pStatsRight == null || m_PrefabLabelStats == null) {
                return;
            }
            Transform aux = left ? m_pStatsLeft.transform : m_pStatsRight.transform;
            if (aux.childCount >= 7) {
                aux = left ? m_pStatsRight.transform : m_pStatsLeft.transform;
            }
            if (aux.childCount >= 7) {
                return;
            }
            // The prefab must carry a UILabel, since the component is used without a null check.
            UILabel obj = NGUITools.AddChild (aux.gameObject, m_PrefabLabelStats.gameObject).GetComponent<UILabel> ();
            obj.text = val;
            // Naming after adding gives rows "1", "2" and so on in the order they were added.
            obj.name = aux.childCount.ToString();
        }

        /// <summary>
        /// Empties both grids before each rebuild so row counts start at zero.
        /// </summary>
        private void ClearStats() {
            if (m_pStatsLeft != null) {
                Tools.DestroyAllChilds (m_pStatsLeft);
            }
            if (m_pStatsRight != null) {
                Tools.DestroyAllChilds (m_pStatsRight);
            }
        }
    }
}
