/*
 * Drives the loading screen: a single instance starts hidden, is shown or hidden by
 * ActivateLoading, and while enabled two coroutines cycle the dots and make the labels blink.
 * ShowText fills a container with centred rows, laying out the rows from the last string to the
 * first and, inside each row, text and images side by side from left to right.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace fs
{
	public class UILoadingScreen: Translatable
	{
		//Signal Types
		public const int ON_ACTIVATE = 1;	
		
		//the only static object could be invisible
		private static UILoadingScreen s_instance;	
		/// <summary>
		/// The six references are checked in Awake; ShowText does nothing if any container or
		/// prefab is missing.
		/// </summary>
		[SerializeField] private UILabel m_pLblLoading;
		[SerializeField] private UILabel m_pLblDots;
		[SerializeField] private UIWidget m_pContainer;
		[SerializeField] private UIWidget m_pPrefabStringContainer;
		[SerializeField] private UILabel m_pPrefabLabel;
		[SerializeField] private UITexture m_pPrefabTexture;
		[SerializeField] private float m_pDotsUpdateTime = 1f;
		[SerializeField] private float m_pBlinkTime = 4f;
		[SerializeField] private float m_pBlinkTargetAlpha = 0.3f;
		[SerializeField] private int m_pPadding = 6;
		
		/// <summary>
		/// A second instance only deactivates itself and skips base.Awake, so only the first
		/// becomes s_instance.
		/// </summary>
		protected override void Awake()
		{
			//deactivate second instance
			if (s_instance != null)
			{
				NGUITools.SetActive(gameObject, false);				
				return;
			}
			s_instance = this;

			//execute default callback
			base.Awake();

			if (m_pLblLoading == null) Debug.LogError("\"Loading\" Label is not assigned in inspector!"+"\n"+Tools.GetFullName(gameObject.transform));
			if (m_pLblDots == null) Debug.LogError("\"Dots\" Label is not assigned in inspector!"+"\n"+Tools.GetFullName(gameObject.transform));
			if (m_pContainer == null) Debug.LogError("Container widget is not set in inspector!"+"\n"+Tools.GetFullName(gameObject.transform));
			if (m_pPrefabStringContainer == null) Debug.LogError("String Container Prefab is not set in inspector!"+"\n"+Tools.GetFullName(gameObject.transform));
			if (m_pPrefabLabel == null) Debug.LogError("Label Prefab is not set in inspector!"+"\n"+Tools.GetFullName(gameObject.transform));
			if (m_pPrefabTexture == null) Debug.LogError("Texture Prefab is not set in inspector!"+"\n"+Tools.GetFullName(gameObject.transform));
			
			//inactive by default
			NGUITools.SetActive(gameObject, false);			
		}

		protected override void Start()
		{
			//execute default callback
			base.Start();

			//update language NOW!!!
			UpdateLang();
			
			//make UI Manager to be the owner of this object
			Tools.CreateLink(UIManager.instance, this);
		}
		
		/// <summary>
		/// Started by name so OnDisable can stop them by the same names.
		/// </summary>
		private void OnEnable()
		{
			StartCoroutine("UpdateDots");
			StartCoroutine("UpdateAlpha");
		}
		
		private void OnDisable()
		{
			StopCoroutine("UpdateDots");
			StopCoroutine("UpdateAlpha");
		}
		
		//find UILoadingScreen instance (returns null if not exist)
		public static UILoadingScreen instance
		{
			get { return s_instance; }
		}
		
		/// <summary>
		/// Toggles the object only on change, yet ON_ACTIVATE is emitted every call and the result
		/// is always true.
		/// </summary>
		public bool ActivateLoading(bool v)
		{
			//init scene container
			if (gameObject.activeSelf != v)
			{
				NGUITools.SetActive(gameObject, v);
			}
			
			EmitSignal(ON_ACTIVATE, v);
			
			return true;
		}
		
		public override void UpdateLang()
		{
			if (m_pLblLoading != null) m_pLblLoading.text = Tr.T("string.loading");
		}
		
		public void ClearText()
		{
			Tools.DestroyAllChilds(m_pContainer);
		}
		
		/// <summary>
		/// Rebuilds the container from the list; a null or empty list hides the container.
		/// </summary>
		public void ShowText(List<string> sArr)
		{
			//check data
			if (m_pContainer == null || m_pPrefabStringContainer == null || m_pPrefabLabel == null || m_pPrefabTexture == null)
				return;
				
			ClearText();
			
			//hide container item if array is empty
			if (sArr == null || sArr.Count == 0)
			{
				NGUITools.SetActive(m_pContainer.gameObject, false);
				return;
			}
			
			NGUITools.SetActive(m_pContainer.gameObject, true);
			// Rows start half a row up and each next row is one prefab height higher.
			int yPos = m_pPrefabStringContainer.height / 2;
			
			bool atLeastOne = false;
			for (int i = sArr.Count - 1; i >= 0; i--)
			{
				string str = sArr[i];

				// Empty strings at the end of the list are skipped until a non-empty one appears;
				// later empty strings still take a row. For ["A", "", "B", ""] with height h,
				// index 3 is skipped, B sits at h/2, an empty row at 3h/2, A at 5h/2.
				if (!atLeastOne)
				{
					if (string.IsNullOrEmpty(str))
						continue;
					else
						atLeastOne = true;
				}
				
				//add container
				GameObject container = NGUITools.AddChild(m_pContainer.gameObject, m_pPrefabStringContainer.gameObject);
				container.transform.localPosition = new Vector3(0f, yPos, 0f);
				container.name = "row"+UITools.AddZeroes(i, 2);
				yPos += m_pPrefabStringContainer.height;
				
				//skip empty strings
				if (string.IsNullOrEmpty(str))
					continue;
				
				//obtain images
				List<Pair<string, int>> imageList;
				// Returns the text with tags removed plus image paths paired with the text index
				// where each image goes.
				str = StringTools.ReplaceTags(str, out imageList);
				
				//get substrings and images between them
				
				int subStart = 0;
				int xPos = 0;
				for (int j = 0; j < imageList.Count; j++)
				{
					Pair<string, int> image = imageList[j];
					// Text before an image is added only when non-empty, so adjacent images sit
					// next to each other.
					if (image.second > subStart)
						xPos = AddString(container, xPos, str.Substring(subStart, image.second - subStart));
					xPos = AddImage(container, xPos, image.first);
					subStart = image.second;
				}
				
				//there is some string after last image
				if (subStart < str.Length)
					xPos = AddString(container, xPos, str.Substring(subStart));
				
				//align all childrens (subNodes) to the center of big row
				if (xPos > 0)
				{
					// Shifts every child left by half the row width to centre it: a 120 wide row
					// moves each child 60 to the left.
					int startPos = xPos / 2;
					for (int j = 0; j < container.transform.childCount; j++)
					{
						Transform subNode = container.transform.GetChild(j).transform;
						subNode.localPosition = new Vector3(subNode.localPosition.x - startPos, 0f, 0f);
					}
				}
			}
		}
		
		/// <summary>
		/// Places a label at xPos and returns its right edge; padding is added only when something
		/// precedes it. From 0, a 50 wide label returns 50, and a 32 wide image after it starts at
		/// 56 and returns 88.
		/// </summary>
		private int AddString(GameObject go, int xPos, string text)
		{
			//ignore empty string
			if (string.IsNullOrEmpty(text))
				return xPos;
			
			//instantiate label
			go = NGUITools.AddChild(go, m_pPrefabLabel.gameObject);
			UILabel lbl = go.GetComponent<UILabel>();
			
			//change local pos
			if (xPos != 0)
				xPos += m_pPadding;
			lbl.name = xPos+"_label";
			lbl.text = text;
			lbl.transform.localPosition = new Vector3(xPos, 0f, 0f);
			
			//calculate new xPos
			xPos += lbl.width;
			
			return xPos;
		}
		
		/// <summary>
		/// Loads the texture through Resources; an empty path or missing texture adds nothing and
		/// keeps xPos.
		/// </summary>
		private int AddImage(GameObject go, int xPos, string tPath)
		{
			//ignore empty path
			if (string.IsNullOrEmpty(tPath))
				return xPos;

			//load texture
			Texture tex = Resources.Load(tPath) as Texture;
			if (tex == null)
				return xPos;
			
			//instantiate texture
			go = NGUITools.AddChild(go.gameObject, m_pPrefabTexture.gameObject);
			UITexture texScript = go.GetComponent<UITexture>();
			
			//change local pos
			if (xPos != 0)
				xPos += m_pPadding;
			texScript.name = xPos+"_texture";
			texScript.mainTexture = tex;
			texScript.transform.localPosition = new Vector3(xPos, 0f, 0f);
			
			//calculate new xPos
			xPos += texScript.width;
			
			return xPos;
		}

		/// <summary>
		/// Shows 1, 2, 3 dots and back to 1, waiting m_pDotsUpdateTime through
		/// Tools.WaitForRealSeconds between steps.
		/// </summary>
		private IEnumerator UpdateDots()
		{
			if (m_pLblDots == null)
				yield break;
			
			int dotsNum = 1;
			while(enabled)
			{
				string s = string.Empty;
				for (int i = 0; i < dotsNum; i++)
					s += ".";

				m_pLblDots.text = s;
				
				yield return StartCoroutine(Tools.WaitForRealSeconds(m_pDotsUpdateTime));
				
				if (dotsNum == 3)
					dotsNum = 1;
				else
					dotsNum++;
			}
		}
		
		/// <summary>
		/// Blinks both labels: alpha goes from 1 to the target in the first half of m_pBlinkTime
		/// and back in the second. With 4 seconds and 0.3, at 1s t is 0.25 and alpha 0.65; at 3s t
		/// is 0.75 and alpha 0.65 again.
		/// </summary>
		private IEnumerator UpdateAlpha()
		{
			if (m_pLblLoading == null || m_pLblDots == null)
				yield break;
			
			float timePassed = 0f;
			while(enabled)
			{
				float t = timePassed / m_pBlinkTime;
				float alpha;
				if (t <= 0.5f)
				{
					alpha = Mathf.Lerp(1f, m_pBlinkTargetAlpha, t / 0.5f);
				}
				else
				{
					alpha = Mathf.Lerp(m_pBlinkTargetAlpha, 1f, (t - 0.5f) / 0.5f);
				}
				
				m_pLblLoading.alpha = alpha;
				m_pLblDots.alpha = alpha;
				
				yield return null;
				
				// Time wraps with modulo, so a long frame keeps the phase instead of starting at
				// zero.
				timePassed += CoreManager.realDeltaTime;
				if (timePassed > m_pBlinkTime)
					timePassed = timePassed % m_pBlinkTime;
			}
		}
		
		//this scene object type
		public override int objectType
		{
			get { return Types.UI_COMPONENT; }
		}
	}
}
