/*
 * Holds serialized references to one UI button's sprite, label and UIButton and exposes them as
 * properties. Awake logs an error naming the object's full hierarchy path when the UIButton is
 * unset.
 */
using UnityEngine;

namespace fs
{
	public class Button : MonoBehaviour
	{
        [SerializeField]
        UISprite m_pSprite;

        [SerializeField]
        UILabel m_pLabel;

        [SerializeField]
        UIButton m_pButton;

        void Awake()
        {
            if (m_pButton == null)
			{
				Debug.LogError("UIButton component for button gameObject \"" + Tools.GetFullName(transform) + "\" not set in hierarchy!");
			}
        }

        #region Properties

        public UILabel label
		{
			get
			{
				return m_pLabel;
			}
		}
		
		public UISprite sprite
		{
			get
			{
				return m_pSprite;
			}
		}
		
		public UIButton button
		{
			get
			{
				return m_pButton;
			}
		}

        #endregion
    }
}
