namespace fs
{
	using UnityEngine;
	using System.Collections;

	public class UIFlashlight : MonoBehaviour
	{
		private const float DEFAULT_BLINK_START = 0.2f;

		[SerializeField] private UISprite m_pFlashlightSprite;
		[SerializeField] private UISprite m_pFlashlightEnergySprite;
		[SerializeField] public float m_pBlinkStart = DEFAULT_BLINK_START;
		[SerializeField] private float m_pBlinkSpeed = 1.5f;

		private bool m_pIsOn = false;
		private bool m_pFlashlightRemindOn = false;
		private bool m_pBlinkingNow = false;
		private Player m_pPlayer = null;
		private InventoryItem m_pFlashlight = null;


		private void Start()
		{
			if (m_pBlinkStart > 0.5f)
			{
				m_pBlinkStart = DEFAULT_BLINK_START;
			}

			if (m_pFlashlightSprite == null)
			{
				Debug.LogError("Flashlight Sprite is not assigned/found!\n" + Tools.GetFullName(transform));
			}

			if (m_pFlashlightEnergySprite == null)
			{
				Debug.LogError("Flashlight Energy Sprite is not assigned/found!\n" + Tools.GetFullName(transform));
			}
		}

		private void OnDisable()
		{
			m_pBlinkingNow = false;
		}

		private void Update()
		{
			if (m_pFlashlightSprite == null || m_pFlashlightEnergySprite == null)
			{
				return;
			}

			if (player == null || m_pPlayer.isDead || m_pPlayer.flashlight == null || m_pPlayer.flashlight.inventoryItem == null)
			{
				if (m_pFlashlightSprite.gameObject.activeSelf)
				{
					NGUITools.SetActive(m_pFlashlightSprite.gameObject, false);
				}

				return;
			}

			if (m_pFlashlight == null || m_pFlashlight != m_pPlayer.flashlight.inventoryItem)
			{
				m_pFlashlight = m_pPlayer.flashlight.inventoryItem;
			}

			if (!m_pFlashlightSprite.gameObject.activeSelf)
			{
				NGUITools.SetActive(m_pFlashlightSprite.gameObject, true);
			}

			if (m_pPlayer.flashlight.item.isActivated)
			{
				if (!m_pIsOn)
				{
					m_pIsOn = true;
					m_pFlashlightSprite.spriteName = "FlashlightOn";
				}
			}
			else if (m_pIsOn)
			{
				m_pIsOn = false;
				m_pFlashlightSprite.spriteName = "FlashlightOff";
			}

			m_pFlashlightEnergySprite.fillAmount = m_pFlashlight.energyResourceNormalized;
			m_pFlashlightEnergySprite.color = Color.Lerp(Color.red, Color.white, m_pFlashlightEnergySprite.fillAmount);

			if (m_pPlayer.flashlight.isCharged)
			{
				if (m_pFlashlightRemindOn)
				{
					m_pFlashlightRemindOn = false;
				}
			}
			else if(!m_pFlashlightRemindOn)
			{
				SceneUIManager.ShowMessage(string.Format(Tr.T("ui.hint.hold_btn_action"), Control.isJoystick ? "(DPU)" : string.Format("\"{0}\"", Control.GetText("flashlight")), Tr.T("ui.action.recharge_flashlight")));
				m_pFlashlightRemindOn = true;
			}

			if (!m_pBlinkingNow && m_pFlashlight.energyResourceNormalized <= m_pBlinkStart)
			{
				StartCoroutine("Blinking");
			}
		}

		private IEnumerator Blinking()
		{
			if (m_pBlinkingNow || m_pFlashlightSprite == null || m_pFlashlightEnergySprite == null || m_pFlashlight == null)
			{
				yield break;
			}

			m_pBlinkingNow = true;
			float timePassed = CoreManager.realDeltaTime;

			while (m_pBlinkingNow && m_pFlashlight != null && m_pFlashlight.energyResourceNormalized < m_pBlinkStart)
			{
				float timePoint = (timePassed % m_pBlinkSpeed) / m_pBlinkSpeed;
				m_pFlashlightEnergySprite.alpha = (timePoint > 0.5f) ? ((timePoint - 0.5f) / 0.5f) : (1f - timePoint / 0.5f);
				yield return null;
				timePassed += CoreManager.realDeltaTime;
			}

			m_pFlashlightEnergySprite.alpha = 1f;
			m_pBlinkingNow = false;
		}


		private Player player
		{
			get
			{
				if (m_pPlayer == null && Player.instance != null)
				{
					m_pPlayer = Player.instance;
				}

				return m_pPlayer;
			}
		}
	}
}
