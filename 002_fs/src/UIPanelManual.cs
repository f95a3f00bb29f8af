/*
 * Builds a two-pane manual. Awake loads a dictionary of topics, creates one row per key under the
 * table and preselects the "intro" row. Any row selection fires the static UIManualTopic.OnSelect,
 * which redraws the right pane. The selected topic's text is cut at image positions into label and
 * texture children stacked downward by a shared y cursor, and the container is resized to the
 * total height. On a language change the data is reloaded into the rows already built, and the
 * open topic is redrawn.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	public class UIPanelManual : UILUCHPanel
	{
		#region Interface
		public override PanelSide side { get { return PanelSide.Left; } }
		public override bool oneSidePanel { get { return false; } }
		public override string panelName { get { return "Manual"; } }

		public string topic { get { return m_pLblTopic == null ? string.Empty : m_pLblTopic.text; } set { if (m_pLblTopic != null) m_pLblTopic.text = value; } }
		public string text { get { return m_pPrefabText == null ? string.Empty : m_pPrefabText.text; } set { if (m_pPrefabText != null) m_pPrefabText.text = value; } }
		#endregion

		#region Variables
		[SerializeField]
		private UIScrollView	m_pTopicsList;
		[SerializeField]
		private UITable			m_pTable;
		[SerializeField]
		private UIManualTopic	m_pCategoryPrefab;
		private List<UIManualTopic> m_pTopics = new List<UIManualTopic>();

		[SerializeField]
		private UILabel m_pLblManual;
		[SerializeField]
		private UILabel m_pLblVersion;

		[SerializeField]
		private UILabel			m_pLblTopic;

		[SerializeField]
		private UIScrollView	m_pScrollViewText;
		private UIPanel			m_pTextPanel;
		[SerializeField]
		private UIWidget		m_pTextContainer;
		[SerializeField]
		private UILabel			m_pPrefabText;
		[SerializeField]
		private UITexture		m_pPrefabImage;
		[SerializeField]
		private int				m_pPadding = 20;
		
		private int m_pYCursor;
		#endregion

		#region Core
		protected override void Awake()
		{
			base.Awake();

			if (m_pTopicsList == null) Debug.LogError("\"Topics List\" ScrollView is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pTable == null) Debug.LogError("UITable is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pCategoryPrefab == null) Debug.LogError("Category Prefab is not set in inspector!\n" + Tools.GetFullName(transform));
			// The subscription is to a static event, so a selection on any UIManualTopic row runs
			// OnTopicSelection on this panel.
			UIManualTopic.OnSelect += OnTopicSelection;

			if (m_pLblManual == null) Debug.LogError("\"Manual\" label is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pLblVersion == null) Debug.LogError("\"Version\" label is not set in inspector!\n" + Tools.GetFullName(transform));
            else m_pLblVersion.text = "ver. " + Version.GetTextVersion();
            if (m_pLblTopic == null) Debug.LogError("\"Topic\" label is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pScrollViewText == null) Debug.LogError("\"Text\" ScrollView is not set in inspector!\n" + Tools.GetFullName(transform));
			else m_pTextPanel = m_pScrollViewText.GetComponent<UIPanel>();
			if (m_pTextContainer == null) Debug.LogError("Text container is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pPrefabText == null) Debug.LogError("\"Text\" prefab is not set in inspector!\n" + Tools.GetFullName(transform));
			if (m_pPrefabImage == null) Debug.LogError("\"Image\" prefab is not set in inspector!\n" + Tools.GetFullName(transform));

			Tools.CreateLink(UIManager.instance, this);
			Init();
		}

		private void Init()
		{
			// The data is loaded either as a resource or from a file, depending on isResource;
			// only the file path gets the ".txt" extension. The result is cast to a dictionary
			// keyed by topic id.
			ValueDictionary data = (ValueDictionary)(Tr.lang.info.isResource ? JSON.LoadResource(Tr.lang.info.folder + "manual") : JSON.Load(Tr.lang.info.folder + "manual.txt"));
			InitInternal(data);
		}

		private void InitInternal(ValueDictionary data)
		{
			// Null or empty data leaves the current rows as they are.
			if (data == null || data.Count == 0) return;

			ManualTopic mt;

			// Only the first load creates rows; later loads, such as the one from UpdateLang, feed
			// new data to the existing rows, looked up by each row's id.
			if (m_pTopics.Count == 0)
			{
				Tools.DestroyAllChilds(m_pTable);

				foreach (string key in data.Keys)
				{
					mt = new ManualTopic(key, (ValueDictionary)data[key]);
					AddTopicCategory(mt);
				}

				if (m_pTable != null) m_pTable.Reposition();
				if (m_pTopicsList != null) m_pTopicsList.ResetPosition();
			}
			else
			{
				UIManualTopic uiTM;

				for (int i = 0; i < m_pTopics.Count; i++)
				{
					uiTM = m_pTopics[i];
					mt = new ManualTopic(uiTM.id, (ValueDictionary)data[uiTM.id]);
					uiTM.Init(mt);
				}
			}
		}

		private void AddTopicCategory(ManualTopic mt)
		{
			if (m_pCategoryPrefab == null || m_pTable == null || mt == null) return;

			GameObject go = NGUITools.AddChild(m_pTable.gameObject, m_pCategoryPrefab.gameObject);
			// Each row is named by the table's child count at the time it is added, so new rows
			// get rising numbers.
			go.name = UITools.AddZeroes(m_pTable.transform.childCount, 2);	// Set table item number

			UIManualTopic uiTopic = go.GetComponent<UIManualTopic>();
			uiTopic.Init(mt);
			// Only the row whose id is "intro" starts selected.
			if (mt.id == "intro") uiTopic.SetSelected();
			m_pTopics.Add(uiTopic);
		}

		#endregion

		#region Topic text
		private void OnTopicSelection()
		{
			if (m_pTextContainer == null || m_pPrefabText == null || m_pPrefabImage == null || m_pScrollViewText == null) return;

			UIManualTopic topic = UIManualTopic.selected;

			// The topic label is cleared when nothing is selected.
			if (m_pLblTopic != null) m_pLblTopic.text = topic == null ? string.Empty : topic.topicName;

			// Clear
			Tools.DestroyAllChilds(m_pTextContainer);
			// Every redraw starts with an empty container and the cursor back at the top.
			m_pYCursor = 0;
			if (topic == null || string.IsNullOrEmpty(topic.text)) return;

			// Raw text
			string tText = topic.text;
			// List of <"nimage.png", position in text>
			List<Pair<string, int>> images;
			// The out list pairs each image path with a character index into the returned text,
			// and the loop below cuts the text at those indices.
			tText = StringTools.ReplaceTags(tText, out images);

			int tPosInText = 0;
			// Go
			for (int i = 0; i < images.Count; i++)
			{
				Pair<string, int> item = images[i];
				// A paragraph is added only when text lies between the last cut and the image. For
				// a 100-character text with two images at 40, this gives characters 0–39, both
				// images with no label between them, then 40–99 added after the loop.
				if (item.second > tPosInText) AddParagraph(tText.Substring(tPosInText, item.second - tPosInText));
				AddImage(item.first);

				tPosInText = item.second;
			}
			if (tPosInText < tText.Length) AddParagraph(tText.Substring(tPosInText));

			// Update text panel
			m_pTextContainer.height = m_pYCursor;

			// Enable scrolling only when the text is taller than the panel
			m_pTextContainer.GetComponent<Collider>().enabled = m_pTextContainer.height > m_pTextPanel.height;
			m_pScrollViewText.ResetPosition();
		}

		private void AddParagraph(string text)
		{
			if (string.IsNullOrEmpty(text)) return;

			UILabel lbl = UITools.AddChild<UILabel>(m_pTextContainer.gameObject, m_pPrefabText);
			if (lbl == null) return;

			// Padding goes only between items, never above the first. With padding 20 and a first
			// label 30 high, the second item is placed at y -50.
			if (m_pYCursor != 0) m_pYCursor += m_pPadding;
			lbl.name = m_pYCursor + "_label";
			lbl.text = text;
			// The y value is negative because the stack grows downward from the container's
			// origin.
			lbl.transform.localPosition = new Vector3(0, -m_pYCursor, 0);

			// The label's height after its text is set decides where the next item goes.
			m_pYCursor += lbl.height;
		}

		private void AddImage(string tPath)
		{
			if (string.IsNullOrEmpty(tPath)) return;
			Texture tTex = Resources.Load(tPath) as Texture;
			// A path that doesn't load as a Texture is skipped and leaves no gap.
			if (tTex == null) return;

			UITexture part = UITools.AddChild<UITexture>(m_pTextContainer.gameObject, m_pPrefabImage);
			if (part == null) return;

			if (m_pYCursor != 0) m_pYCursor += m_pPadding;
			part.name = m_pYCursor + "_texture";
			// The image widget takes the texture's own pixel size.
			part.width = tTex.width;
			part.height = tTex.height;
			part.mainTexture = tTex;
			part.transform.localPosition = new Vector3(0, -m_pYCursor, 0);

			m_pYCursor += part.height;
		}
		#endregion

		#region UpdateLang
		public override void UpdateLang()
		{
			if (m_pLblManual != null) m_pLblManual.text = Tr.T("ui.hint.luch_manual");
			// The data is reloaded into the rows in the current language, and then the open topic
			// is drawn again from them.
			Init();
			OnTopicSelection();
		}
		#endregion
	}
}
