/*
 * Shows the full details of one item, taken either from a live inventory item or from the item a
 * crafting recipe produces. Set clears the other source and assigns the item info, and that
 * assignment rebuilds the panel: the old stat rows are destroyed, then the name, stats,
 * description, quantity and icon are refilled. Stat rows are prefab labels placed into two grids
 * by AddStat, at most seven per grid, spilling into the other grid when the preferred one is full.
 * UpdateLang re-translates the captions and rebuilds the stats so they follow a language change.
 */
using UnityEngine;
using fs;

namespace fs
{
    public class UIItemFullInfo : Translatable
    {
        /// <summary>
        /// Live inventory item being shown; when set, its own weight, resource, rot state and data
        /// take precedence over the static info values. Null when a recipe or nothing is shown.
        /// </summary>
        private InventoryItem		m_pItem		= null;
        /// <summary>
        /// Recipe whose output item is shown; only its quantity is read here. The two Set overloads
        /// keep at most one of m_pItem and m_pRecipe non-null.
        /// </summary>
        private CraftingRecipe		m_pRecipe	= null;
        /// <summary>
        /// Static description of the shown item, taken from the item or the recipe; null hides the
        /// name, description and quantity labels.
        /// </summary>
        private ItemInfo			m_pInfo		= null;

        /// <summary>
        /// These serialized references may each be left unset; every use below checks for null and
        /// skips that part of the display.
        /// </summary>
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

        /// <summary>
        /// Text placed before the number in the quantity label; the label shows this prefix
        /// followed by the quantity.
        /// </summary>
        [SerializeField]
        private string				m_pQuantityPrefix		= string.Empty;
        [SerializeField]
        private UILabel				m_pLabelQuantity		= null;

        /// <summary>
        /// The private setter is the single path that triggers a rebuild: assigning it runs
        /// UpdateInfo even when the value is unchanged.
        /// </summary>
        public ItemInfo itemInfo
        {
            get { return m_pInfo; }
            private set {
                m_pInfo = value;
                UpdateInfo();
            }
        }

        /// <summary>
        /// Fills the panel once on start; UpdateLang at the end also clears and refills the stat
        /// rows, so the captions get their translated text.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            Tools.CreateLink (UIManager.instance, this);

            // A Set call made before Start has already built the panel from an item; otherwise
            // UpdateInfo runs here.
            if (m_pItem == null) {
                UpdateInfo();
            }

            UpdateLang();
        }

        /// <summary>
        /// Passing the item already shown returns at once, so changes to that item's state are not
        /// redrawn by calling Set again; call UpdateInfo for that.
        /// </summary>
        public void Set(InventoryItem item) {
            if (m_pItem == item) {
                return;
            }
            // Dropping the recipe first makes the quantity property and the stat code read from
            // the item alone.
            m_pRecipe = null;
            m_pItem = item;
            // Null hides the text labels, since UpdateTextInfo takes its empty branch.
            itemInfo = m_pItem == null ? null : m_pItem.info;
        }

        /// <summary>
        /// Same early return as the item overload; the recipe's item info supplies the display,
        /// with no live item data, so base values are shown.
        /// </summary>
        public void Set(CraftingRecipe recipe) {
            if (m_pRecipe == recipe) {
                return;
            }
            m_pItem = null;
            m_pRecipe = recipe;
            itemInfo = m_pRecipe == null ? null : m_pRecipe.item;
        }

        /// <summary>
        /// ClearStats must run before UpdateTextInfo, or new stat rows are added next to the old
        /// ones and the seven-row limit per grid is reached early.
        /// </summary>
        public void UpdateInfo() {
            ClearStats ();

            UpdateTextInfo ();

            UITools.SetItemTexture(m_pItemIcon, itemInfo);
        }

        /// <summary>
        /// Called on language change; the stat rows hold translated prefixes, so they are destroyed
        /// and rebuilt, not just relabelled.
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
        /// Without ClearStats before it, this adds stat rows on top of the existing ones;
        /// UpdateLang clears the grids itself before calling it.
        /// </summary>
        private void UpdateTextInfo() {
            if (itemInfo != null) {
                if (m_pItemName != null) {
                    if (!m_pItemName.gameObject.activeSelf) {
                        NGUITools.SetActive (m_pItemName.gameObject, true);
                    }
                    m_pItemName.text = itemInfo.name;
                }
                if (m_PrefabLabelStats != null) {
                    // Weight is divided by 1000 for the kilogram label, e.g. a weight of 2500
                    // shows as 2.5; a live item's own weight is preferred over the info value.
                    AddStat (true, Tr.T ("string.weight") + "(" + Tr.T ("string.kg") + "): " + (m_pItem == null ? m_pInfo.weight : m_pItem.weight) / 1000.0f);

                    // Resource is shown only for separately stored items, except the
                    // ITEM_NOTE subtype; a live item shows current/max, e.g. "30/100".
                    if (itemInfo.storedSeparately && itemInfo.subType != Types.ITEM_NOTE) {
                        // For a recipe or bare info only the info's resource value is shown,
                        // without a maximum.
                        AddStat (false, Tr.T ("string.resource") + ": " + (m_pItem != null ? m_pItem.resource + "/" + m_pItem.maxResource : m_pInfo.resource.ToString()));
                    }

                    // Rows from here on prefer the right grid. The condition row is red only when
                    // rotten; otherwise it reads the spoil percentage once rotting has started, or
                    // 100% before that, e.g. "75%".
                    if (m_pItem != null && m_pItem.canGetRotten) {
                        AddStat (false, Tr.T ("string.condition") + ": " + (m_pItem.isRotten ? Tr.T ("string.spoiled") : ((m_pItem.rotStarted ? m_pItem.spoilPercentage.ToString() : "100") + "%")), m_pItem.isRotten);
                    }

                    // The subtype picks the extra rows; for weapons and armour the cast info must
                    // be of the matching class, since its fields are read without a null check.
                    switch (itemInfo.subType) {
                    case Types.ITEM_WEAPON:
                        WeaponItemInfo weaponInfo = itemInfo as WeaponItemInfo;
                        // Live weapon data, when present, replaces each base value; multi-bullet
                        // count, ammo type and bullet speed always come from the info.
                        WeaponItemData weaponData = m_pItem == null ? null : m_pItem.data as WeaponItemData;
                        AddStat (true, Tr.T ("string.atk_rate") + ": " + (weaponData == null ? weaponInfo.attackRate : weaponData.attackRate));
                        // Accuracy is shown as a range unless its two ends are almost equal, e.g.
                        // 0.6 and 0.9 give "0.6-0.9" while 0.8 and 0.8 give "0.8".
                        AddStat (true, Tr.T ("string.accuracy") + ": " + (weaponData == null
                            ? weaponInfo.accuracy + (Mathf.Approximately(weaponInfo.accuracy, weaponInfo.accuracyMax) ? string.Empty : "-" + weaponInfo.accuracyMax)
                            : weaponData.accuracy + (Mathf.Approximately(weaponData.accuracy, weaponData.accuracyMax) ? string.Empty : "-" + weaponData.accuracyMax)));
                        // Multi-bullet weapons append the pellet count, e.g. damage 10 with 8
                        // bullets shows "10 x8".
                        AddStat (true, Tr.T ("string.damage") + ": " + (weaponData == null ? weaponInfo.damage : weaponData.damage) + (weaponInfo.multiBullets ? " x" + weaponInfo.multiBulletsCount : string.Empty));
                        AddStat (true, Tr.T ("string.range") + ": " + (weaponData == null ? weaponInfo.range : weaponData.range));
                        AddStat (true, Tr.T ("string.noise_distance") + ": " + (weaponData == null ? weaponInfo.noiseDistance : weaponData.noiseDistance));
                        // Firearm rows go to the right grid; ammoInfo is dereferenced, so a
                        // firearm's info needs an ammo type.
                        if (weaponInfo.weaponClass == Types.WEAPON_CLASS_FIREARM) {
                            AddStat (false, Tr.T ("string.ammo_type") + ": " + weaponInfo.ammoInfo.name);
                            AddStat (false, Tr.T ("string.ammo_capacity") + ": " + (weaponData == null ? weaponInfo.ammoCapacity : weaponData.ammoCapacity));
                            AddStat (false, Tr.T ("string.reload_time") + ": " + (weaponData == null ? weaponInfo.reloadTime : weaponData.reloadTime));
                            AddStat (false, Tr.T ("string.bullet_speed") + ": " + weaponInfo.bulletSpeed);
                        }
                        break;
                    case Types.ITEM_ARMOR:
                        ArmorItemInfo armorInfo = itemInfo as ArmorItemInfo;
                        ArmorItemData armorData = m_pItem == null ? null : m_pItem.data as ArmorItemData;
                        AddStat (true, Tr.T ("string.defence") + ": " + (armorData == null ? armorInfo.defence : armorData.defence));
                        AddStat (false, Tr.T ("string.temp_bonus") + ": " + (armorData == null ? armorInfo.temperatureBonus : armorData.temperatureBonus));
                        break;
                    case Types.ITEM_BAG:
                        // Bag capacity uses the same divide-by-1000 conversion as weight.
                        AddStat (true, Tr.T ("string.capacity") + ": " + itemInfo.carriedWeight / 1000.0f);
                        break;
                    case Types.ITEM_MISC:
                        if (itemInfo.isCookable) {
                            AddStat (true, Tr.T ("string.require_pot") + ": " + Tr.T (itemInfo.requirePot ? "string.yes" : "string.no"));
                            // requiredContainers is read for its Length, so cookable items need a
                            // non-null array; an empty one gives the "not required" text.
                            ItemInfo[] requiredContainers = itemInfo.requiredContainers;
                            string buffer = string.Empty;
                            if (requiredContainers.Length > 0) {
                                for (int i = 0; i < requiredContainers.Length; i++) {
                                    // Names are joined with commas, e.g. containers A and B give
                                    // "A, B".
                                    buffer += (i > 0 ? ", " : string.Empty) + requiredContainers[i].name;
                                }
                            }
                            if (buffer.Length == 0) {
                                buffer = Tr.T ("string.not_required");
                            }
                            AddStat (true, Tr.T ("string.suitable_containers") + ": " + buffer);
                        }
                        break;
                    case Types.ITEM_USABLE:
                        // Only medicine, food and drink get effect rows; other usable kinds add
                        // nothing beyond the common rows.
                        switch (itemInfo.usableType) {
                        case Types.USABLE_MED:
                        case Types.USABLE_FOOD:
                        case Types.USABLE_DRINK:
                            UsableItemInfo usableInfo = itemInfo as UsableItemInfo;
                            // The info may not be a UsableItemInfo, in which case no effect rows
                            // are added.
                            if (usableInfo == null) {
                                break;
                            }
                            // Each effect is listed only when positive. Health is shown as its raw
                            // value; the rest are shown as a negative percentage, e.g. hunger 0.25
                            // gives "-25%".
                            if (usableInfo.health > 0.0f) {
                                AddStat (true, Tr.T ("string.health") + ": " + usableInfo.health);
                            }
                            if (usableInfo.hunger > 0.0f) {
                                AddStat (true, Tr.T ("string.hunger") + ": " + Mathf.RoundToInt (-100.0f * usableInfo.hunger) + "%");
                            }
                            if (usableInfo.dehydration > 0.0f) {
                                AddStat (true, Tr.T ("string.dehydration") + ": " + Mathf.RoundToInt (-100.0f * usableInfo.dehydration) + "%");
                            }
                            if (usableInfo.bleeding > 0.0f) {
                                AddStat (true, Tr.T ("string.bleeding") + ": " + Mathf.RoundToInt (-100.0f * usableInfo.bleeding) + "%");
                            }
                            if (usableInfo.burns > 0.0f) {
                                AddStat (true, Tr.T ("string.burns") + ": " + Mathf.RoundToInt (-100.0f * usableInfo.burns) + "%");
                            }
                            if (usableInfo.fatigue > 0.0f) {
                                AddStat (true, Tr.T ("string.fatigue") + ": " + Mathf.RoundToInt (-100.0f * usableInfo.fatigue) + "%");
                            }
                            if (usableInfo.fractures > 0.0f) {
                                AddStat (true, Tr.T ("string.fractures") + ": " + Mathf.RoundToInt (-100.0f * usableInfo.fractures) + "%");
                            }
                            if (usableInfo.poisoning > 0.0f) {
                                AddStat (true, Tr.T ("string.poisoning") + ": " + Mathf.RoundToInt (-100.0f * usableInfo.poisoning) + "%");
                            }
                            if (usableInfo.temperature > 0.0f) {
                                AddStat (true, Tr.T ("string.temperature") + ": " + Mathf.RoundToInt (-100.0f * usableInfo.temperature) + "%");
                            }
                            break;
                        default:
                            // do nothing.    
                            break;
                        }
                        break;
                    default:
                        // do nothing.
                        break;
                    }
                    // The grids lay out their children only when told, so Reposition runs after
                    // every row is added.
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
                // Items stored separately hide the quantity label; stacked items show prefix plus
                // quantity, which comes from the item, else the recipe, else 0.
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
                // With no item info, the stat grids are already empty from ClearStats, so only the
                // three text labels are hidden.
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
        /// Adds one stat row to the requested grid, falls back to the other grid when the first
        /// holds seven children, and drops the row when both are full, so at most fourteen rows
        /// appear.
        /// </summary>
        private void AddStat(bool left, string val, bool red = false) {
            // All three references are needed, so a missing grid or prefab disables every stat
            // row.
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
            GameObject go = NGUITools.AddChild (aux.gameObject, m_PrefabLabelStats.gameObject);
            // The new child is already counted, so rows are named "1", "2" and so on in order of
            // addition.
            go.name = aux.childCount.ToString ();
            UILabel label = go.GetComponent<UILabel> ();
            if (label != null) {
                label.text = val;
                // Red marks a bad state, used here only for a rotten item's condition row.
                if (red) {
                    label.color = UISlotInventory.colorAlmostBroken;
                }
            }
        }

        /// <summary>
        /// Destroys every child of both grids; each rebuild path calls this before adding rows.
        /// </summary>
        private void ClearStats() {
            if (m_pStatsLeft != null) {
                Tools.DestroyAllChilds (m_pStatsLeft);
            }
            if (m_pStatsRight != null) {
                Tools.DestroyAllChilds (m_pStatsRight);
            }
        }

        public override int objectType { get { return Types.UI_COMPONENT; } }
        /// <summary>
        /// Reads the item first, then the recipe, and gives 0 when neither is set.
        /// </summary>
        public int quantity {
            get {
                return m_pItem != null ? m_pItem.quantity : (m_pRecipe != null ? m_pRecipe.quantity : 0);
            }
        }
    }
}
