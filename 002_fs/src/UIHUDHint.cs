/*
 * Builds a multi-line hint on the HUD from a list of strings, any of which may carry inline image
 * tags. ShowHint clears the container, then creates one row per string from the row prefab. It
 * splits each string into text runs and textures and lays them out left to right through AddString
 * and AddImage, each of which returns the next free x. Each finished row is then shifted so its
 * content is centred on the row's origin. A static blocker list shared by every instance suspends
 * both ShowHint and Clear while it holds any name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	public class UIHUDHint : UIObject
	{
	    [SerializeField] private UIWidget m_pContainer;
		[SerializeField] private UIWidget m_pPrefabStringContainer;
	    [SerializeField] private UILabel m_pPrefabLabel;
        [SerializeField] private UITexture m_pPrefabTexture;
	    /// <summary>
	    /// Gap in pixels placed between neighbouring elements of a row, never before the first one.
	    /// </summary>
	    [SerializeField] private int m_pPadding = 6;

        /// <summary>
        /// Names of active blockers, shared by all instances; each name is stored once.
        /// </summary>
        static List<string> s_blockers = new List<string>();

	    protected override void Awake() 
        {
	        base.Awake();

	        if (m_pContainer == null)
	        {
	            Debug.LogError("Container widget is not set in inspector!\n" + Tools.GetFullName(transform));
	        }

		    if (m_pPrefabStringContainer == null)
		    {
				Debug.LogError("String Container Prefab is not set in inspector!\n" + Tools.GetFullName(transform));
		    }

	        if (m_pPrefabLabel == null)
	        {
	            Debug.LogError("Label Prefab is not set in inspector!\n" + Tools.GetFullName(transform));
	        }

            if (m_pPrefabTexture == null)
            {
                Debug.LogError("Texture Prefab is not set in inspector!\n" + Tools.GetFullName(transform));
            }
	    }

        /// <summary>
        /// Returns false only for a null or empty name. Adding a name already present still returns
        /// true but keeps a single entry, so one RemoveBlocker call lifts it.
        /// </summary>
        public static bool AddBlocker(string b)
        {
            if (string.IsNullOrEmpty(b))
            {
                return false;
            }

            if (!s_blockers.Contains(b))
            {
                s_blockers.Add(b);
            }
            
            return true;
        }

        /// <summary>
        /// Returns whether the name was in the list.
        /// </summary>
        public static bool RemoveBlocker(string b)
        {
            if (string.IsNullOrEmpty(b))
            {
                return false;
            }

            return s_blockers.Remove(b);
        }

        public static void ClearBlockers()
        {
            s_blockers.Clear();
        }

        public void Clear()
	    {
            // While any blocker is registered, the current hint stays on screen.
            if (s_blockers.Count == 0)
            {
                Tools.DestroyAllChilds(m_pContainer.transform);
            }
	    }

		public void ShowHint(List<string> sArr)
	    {
            // Any reference reported missing in Awake makes the call a no-op, as does any
            // registered blocker, so a blocked hint keeps its previous content.
            if (m_pContainer       == null ||
                m_pPrefabStringContainer == null ||
                m_pPrefabLabel     == null ||
                m_pPrefabTexture   == null ||
                s_blockers.Count > 0)
            {
                return;
            }

            Clear();

            // A null or empty list hides the container instead of drawing an empty frame.
            if (sArr == null || sArr.Count == 0)
		    {
                NGUITools.SetActive(m_pContainer.gameObject, false);
			    return;
		    }

		    NGUITools.SetActive(m_pContainer.gameObject, true);

		    // Rows are stacked upward from half a row height; with a row height of 40 they sit at
		    // y 20, 60, 100 and so on.
		    int yPos = m_pPrefabStringContainer.height / 2;
		    bool pFirst = false;

		    // Iterates from the last string so that it lands in the lowest row and the first
		    // string ends up on top.
		    for (int i = sArr.Count - 1; i >= 0; --i)
		    {
			    string s = sArr[i];
			    
			    // Empty strings at the end of the list are skipped until the first non-empty one;
			    // after that an empty string still takes a row and leaves a blank line. For ["A",
			    // "", "B", ""] the last entry is dropped, B sits at y 20, the blank row at 60 and
			    // A at 100.
			    if (!pFirst)
			    {
				    if (string.IsNullOrEmpty(s))
				    {
					    continue;
				    }

				    pFirst = true;
			    }

                GameObject newStringContainer = NGUITools.AddChild(m_pContainer.gameObject, m_pPrefabStringContainer.gameObject);

			    newStringContainer.transform.localPosition = new Vector3(0.0f, yPos, 0.0f);
			    yPos += m_pPrefabStringContainer.height;

			    if (string.IsNullOrEmpty(s))
			    {
				    continue;
			    }

                List<Pair<string, int>> pArr = new List<Pair<string, int>>();
                // ReplaceTags returns the string with its tags removed, plus one pair per tag
                // holding the texture path and the index in the cleaned string where the image
                // goes.
                s = StringTools.ReplaceTags(s, out pArr);

                // prPos is the start of the text not yet placed; xPos is the running row width
                // that AddString and AddImage advance.
                int prPos = 0;
                int xPos = 0;

                foreach (var pair in pArr)
			    {
                    // Text before the tag index is emitted first, so two adjacent tags produce no
                    // empty label between them.
                    if (pair.second > prPos)
                    {
                        xPos = AddString(newStringContainer, xPos, s.Substring(prPos, pair.second - prPos));
                    }

				    xPos = AddImage(newStringContainer, xPos, pair.first);

				    prPos = pair.second;
			    }

			    // Emits whatever text follows the last tag, or the whole string when it had no
			    // tags.
			    if (prPos < s.Length)
			    {
                    xPos = AddString(newStringContainer, xPos, s.Substring(prPos));
			    }

				// Centres the row. With a 100 px label, 6 px padding and a 32 px image, xPos ends
				// at 138, so children at 0 and 106 move to -69 and 37. Every child's y is also
				// forced to 0.
				if (xPos > 0)
				{
					int shift = xPos/2;
					for (int ci = 0; ci < newStringContainer.transform.childCount; ++ci)
					{
						Transform childTrans = newStringContainer.transform.GetChild(ci).transform;

						childTrans.localPosition = new Vector3(childTrans.localPosition.x - shift, 0, 0);
					}
				}
		    }
	    }

        /// <summary>
        /// Adds one label child at xPos and returns the x just past it; empty text adds nothing and
        /// returns xPos unchanged.
        /// </summary>
        private int AddString(GameObject go, int xPos, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return xPos;
            }

            go = NGUITools.AddChild(go, m_pPrefabLabel.gameObject);
            UILabel ul = go.GetComponent<UILabel>();
            // Padding goes only between elements, so the first element starts exactly at 0.
            if (xPos != 0)
            {
                xPos += m_pPadding;
            }

            // Child names carry their x position.
            ul.name = xPos + "_label";
            ul.text = text;

            ul.transform.localPosition = new Vector3(xPos, 0.0f, 0.0f);
            xPos += ul.width;

            return xPos;
        }

        /// <summary>
        /// Adds one texture child the same way as AddString. An empty path, or a resource that does
        /// not load as a Texture, adds nothing and leaves xPos as it was.
        /// </summary>
        private int AddImage(GameObject go, int xPos, string tPath)
        {
            if (string.IsNullOrEmpty(tPath))
            {
                return xPos;
            }

            Texture newTexture = (Resources.Load(tPath) as Texture);
            if (newTexture == null)
            {
                return xPos;
            }

            go = NGUITools.AddChild(go.gameObject, m_pPrefabTexture.gameObject);
            UITexture ut = go.GetComponent<UITexture>();

            if (xPos != 0)
            {
                xPos += m_pPadding;
            }

            ut.name = xPos + "_texture";
            ut.mainTexture = newTexture;

			ut.transform.localPosition = new Vector3(xPos, 0.0f, 0.0f);
			xPos += ut.width;

            return xPos;
        }
    }
}
