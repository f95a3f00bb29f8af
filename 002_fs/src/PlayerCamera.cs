/*
 * Drives one persistent follow camera that orbits a target entity at an input-driven yaw, a fixed
 * pitch and a smoothed distance, and pulls in when geometry blocks the view. Awake keeps the first
 * instance and destroys any later duplicate. Update adopts Player.instance when no target is set
 * and eases the vignette, frost and hearing screen effects toward weather visibility, player
 * temperature and hearing state. LateUpdate, skipped while paused, eases distance, pan offset and
 * yaw, then places the transform through UpdateTransform. Video settings configure the image
 * effects, control settings toggle the gamepad cursor, and player hit signals feed the blood
 * vignette.
 */
using UnityEngine;

using System.Collections.Generic;

using UnityStandardAssets.ImageEffects;

namespace fs
{
	[AddComponentMenu("Contoso Games/Player/Camera")]
	public sealed class PlayerCamera : Controller
	{
		/// <summary>
		/// Enabled only while the eased hearing factor in Update is above 0.001.
		/// </summary>
		public Camera			m_hearingCamera;

		/// <summary>
		/// Maps the smoothed frost value, one minus player temperature, to the frost amount applied
		/// in SetFrost.
		/// </summary>
		public AnimationCurve	m_frostEffectCurve;

		public Transform			m_gamepadCursor;

		private Camera					m_pCamera;

		private Transform				m_pTerrainFOW;
		private Camera					m_pTerrainFOWCamera;

		private Antialiasing					m_pAA;
		private HeightDepthOfField				m_pHDOF;
		private ScreenSpaceAmbientObscurance	m_pAmbientObscurance;
		private VignetteAndChromaticAberration	m_pVignetting;
		private GlobalFog						m_pGlobalFog;
		private HearingEffect					m_pHearingEffect;
		private FrostEffect						m_pFrostEffect;
		private BloodVignetteEffect				m_pBloodVignetteEffect;

		/// <summary>
		/// Latched rotate mode, flipped by the camera toggle input and cleared when the camera
		/// button is released; while set and in game, rotation input turns the camera without
		/// holding a button.
		/// </summary>
		private bool					m_pMouseFixed			= false;

		private float					m_pVignettingSpeed		= 4.0f;
		private float					m_pFrostSpeed			= 4.0f;
		private float					m_pFrostValue			= 0.0f;
		/// <summary>
		/// Upper bound for vignette intensity; SetVignetting clamps to zero through this value, and
		/// zero weather visibility targets it.
		/// </summary>
		private float					m_pVignettingMax		= 8.0f;

		private float					m_pRotationSpeed		= 8.0f;

		private float					m_pHearingSpeed			= 8.0f;

		private float					m_pOffsetSpeed			= 6.0f;

		/// <summary>
		/// World-space pan length reached when the mouse sits at the full screen-space cap from the
		/// drag origin.
		/// </summary>
		private float					m_pMaxOffset			= 5.0f;

		private bool					m_pMovementStarted		= false;

		private Entity					m_pTarget				= null;
		private Player					m_pPlayer				= null;

		/// <summary>
		/// Zoom range for m_distance, which camera up or down steps by one unit; it applies only on
		/// foot.
		/// </summary>
		private float					m_distanceMin			= 9.0f;
		private float					m_distanceMax			= 16.0f;

		private float					m_distance				= 9.0f;
		private float					m_distanceInBuilding	= 9.0f;
		private float					m_distanceInVehicle		= 16.0f;
		private float					m_distanceSpeed			= 3.0f;

		/// <summary>
		/// Added to the target distance while hearing is active, pulling the camera half a unit
		/// closer.
		/// </summary>
		private float					m_hearingDistanceAdd	= -0.5f;

		private float					m_xSpeed				= 250.0f;

		/// <summary>
		/// Current yaw in degrees, eased toward m_pXTarget with LerpAngle so a wrap past 360 takes
		/// the short way round.
		/// </summary>
		private float					m_pX					= 0.0f;
		private float					m_pXTarget				= 0.0f;

		/// <summary>
		/// Pitch in degrees; the building pitch replaces it while the player is inside a building.
		/// </summary>
		private float					m_angle					= 60.0f;
		private float					m_buildingAngle			= 65.0f;
		
		private float					m_pTargetDistance		= 0.0f;
		private float					m_pCurrentDistance		= 0.0f;
	
		private Vector3					m_pMovementStartPos		= Vector3.zero;

		private Vector3					m_pOffset				= Vector3.zero;
		private Vector3					m_pTargetOffset			= Vector3.zero;

		private Vector3					m_pTargetPosition		= Vector3.zero;
		private Quaternion				m_pTargetRotation		= Quaternion.identity;

		/// <summary>
		/// Captured in Awake and restored by SetVisible(true); SetVisible(false) sets the mask to
		/// zero so the camera draws no layers.
		/// </summary>
		private int						m_pCachedCullingMask	= 0;
		private bool					m_pVisible				= true;

		private static PlayerCamera		s_instance				= null;

		protected override void Awake()
		{
			// A second camera destroys its own GameObject before registering, so s_instance keeps
			// the first one.
			if(s_instance != null)
			{
				Object.Destroy(gameObject);
				
				return;
			}
			
			Object.DontDestroyOnLoad(this);
			
			base.Awake();

			s_instance = this;

			m_pAA						= GetComponent<Antialiasing>();
			m_pHDOF						= GetComponent<HeightDepthOfField>();
			m_pAmbientObscurance		= GetComponent<ScreenSpaceAmbientObscurance>();
			m_pVignetting				= GetComponent<VignetteAndChromaticAberration>();

			m_pHearingEffect			= GetComponent<HearingEffect>();
			m_pFrostEffect				= GetComponent<FrostEffect>();
			m_pBloodVignetteEffect		= GetComponent<BloodVignetteEffect>();

			// These calls use the effect components fetched just above, so they must stay after
			// the GetComponent lines.
			SetVignetting(0.0f);
			SetFrost(0.0f);

			m_pFrostValue = 0.0f;

			m_pCamera = GetComponent<Transform>().GetComponent<Camera>();

			// Starts distance and yaw at their targets so the first LateUpdate has nothing to
			// ease.
			m_pCurrentDistance			= m_pTargetDistance		= m_distance;

			Vector3 a					= m_pTransform.eulerAngles;
			m_pX						= m_pXTarget			= a.y;

			m_pTargetPosition			= position;
			m_pTargetRotation			= rotation;

			m_pCachedCullingMask		= m_pCamera.cullingMask;

			Tools.CreateLink(this, VideoManager.instance);
			Tools.CreateLink(this, InputManager.instance);
		}

		protected override void Start()
		{
			base.Start();

			if(m_gamepadCursor != null)
			{
				if(m_gamepadCursor.gameObject.activeSelf != Control.isJoystick)
				{
					m_gamepadCursor.gameObject.SetActive(Control.isJoystick);
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		private void Update()
		{
			UpdateTarget();

			if(WeatherManager.instance != null)
			{
				// Each frame moves intensity a deltaTime-scaled part of the way toward (1 -
				// visibility) * max; visibility 0.75 targets 0.25 * 8 = 2.
				SetVignetting(Mathf.Lerp(m_pVignetting.intensity, (1.0f - WeatherManager.visibility) * m_pVignettingMax, m_pVignettingSpeed * CoreManager.deltaTime));
			}
			else
			{
				SetVignetting(0.0f);
			}

			if(m_pPlayer != null)
			{
				// Temperature 0.25 aims the frost value at 0.75 before the curve maps it.
				m_pFrostValue	= Mathf.Lerp(m_pFrostValue, 1.0f - m_pPlayer.playerData.temperature, m_pFrostSpeed * CoreManager.deltaTime);
				SetFrost(m_pFrostValue);
			}

			if(HearingManager.instance != null)
			{
				float val		= Mathf.Lerp(m_pHearingEffect.factor, HearingManager.instance.isHearing ? 1.0f : 0.0f, m_pHearingSpeed * CoreManager.deltaTime);
				SetHearing(val);

				// Uses a 0.001 threshold like SetHearing, so the extra camera runs only while the
				// effect is visibly on.
				if(val <= 0.001f && m_hearingCamera.enabled)
				{
					m_hearingCamera.enabled = false;
				}
				else if(val > 0.001f && !m_hearingCamera.enabled)
				{
					m_hearingCamera.enabled = true;
				}
			}
			else
			{
				SetHearing(0.0f);

				if(m_hearingCamera.enabled)
				{
					m_hearingCamera.enabled = false;
				}
			}
		}

		private void LateUpdate()
		{
			// While paused, the camera holds its pose and ignores input.
			if(CoreManager.isPaused) return;

			UpdateMove();
		}

		private void UpdateMove()
		{
			// The target distance is rebuilt every frame. Building and vehicle distances override
			// the zoom, and only on foot can camera up or down change it, unless the pointer is
			// over a window or a full-screen menu is open.
			m_pTargetDistance			= m_distance;

			if(m_pPlayer != null)
			{
				if(m_pPlayer.isInBuilding)
				{
					m_pTargetDistance		= m_distanceInBuilding;
				}
				else if(m_pPlayer.isInVehicle)
				{
					m_pTargetDistance		= m_distanceInVehicle;
				}
				else
				{
					if(!SceneUIManager.isMouseOverWindow && SceneUIManager.state != UIState.FullScreenMenu)
					{
						if(Control.cameraUp)
						{
							// At 15, camera up gives 16, and a further up stays clamped at 16.
							m_distance	= Mathf.Clamp(m_distance + 1.0f, m_distanceMin, m_distanceMax);
						}

						if(Control.cameraDown)
						{
							m_distance	= Mathf.Clamp(m_distance - 1.0f, m_distanceMin, m_distanceMax);
						}
					}

					m_pTargetDistance	= m_distance;
				}
			}

			if(HearingManager.instance != null && HearingManager.instance.isHearing)
			{
				m_pTargetDistance		+= m_hearingDistanceAdd;
			}

			// Each frame covers deltaTime * 3 of the remaining gap.
			m_pCurrentDistance			= Mathf.Lerp(m_pCurrentDistance, m_pTargetDistance, CoreManager.deltaTime * m_distanceSpeed);

			// The pan offset falls back to zero unless the drag branch below sets it.
			m_pTargetOffset				= Vector3.zero;
			
			if(Control.cameraToggle && SceneUIManager.state != UIState.FullScreenMenu && !SceneUIManager.isMouseOverWindow)
			{
				m_pMouseFixed			= !m_pMouseFixed;
			}
		
			if(m_pMouseFixed && Control.GetButtonUp("camera"))
			{
				m_pMouseFixed			= false;
			}
		
			if((m_pMouseFixed && SceneUIManager.state == UIState.InGame) || Control.camera)
			{
				m_pXTarget				+= Control.cameraRotation * m_xSpeed * CoreManager.deltaTime;
			}
			
			if(SceneUIManager.state != UIState.FullScreenMenu && !SceneUIManager.isMouseOverWindow && Control.cameraMovement && m_pTarget != null)
			{
				// On the first drag frame, the target's screen position becomes the origin, so
				// panning follows mouse movement relative to where the target was drawn.
				if(!m_pMovementStarted)
				{
					m_pMovementStartPos	= m_pCamera.WorldToScreenPoint(m_pTarget.center);
				}

				m_pMovementStarted		= true;

				if(m_pTarget != null)
				{
					// Rebuild mouse offset into clamped screen space offset

					float maxScreenSpaceOffset		= UIManager.UnitsToPixels(0.4f);

					// The mouse offset is capped at 0.4 UI units in pixels and scaled so that the
					// full cap gives m_pMaxOffset. With a 100 px cap, a 50 px drag gives 50 * 5 /
					// 100 = 2.5.
					Vector2	mousePos				= Input.mousePosition - m_pMovementStartPos;
					if(mousePos.magnitude > maxScreenSpaceOffset)
					{
						mousePos.Normalize();
						mousePos					= mousePos * maxScreenSpaceOffset;
					}

					float maxOffset					= (mousePos.magnitude * m_pMaxOffset / maxScreenSpaceOffset);

					mousePos.Normalize();

					// Screen x and y become world x and z rotated by the camera yaw, so dragging
					// up pans along the camera's horizontal forward.
					m_pTargetOffset					= (Quaternion.Euler(0.0f, m_pTransform.eulerAngles.y, 0.0f) * 
						new Vector3(Mathf.Clamp(mousePos.x * maxOffset, -maxScreenSpaceOffset, maxScreenSpaceOffset), 0.0f, Mathf.Clamp(mousePos.y * maxOffset, -maxScreenSpaceOffset, maxScreenSpaceOffset)));
				}
			}
		    else
			{
				// Ending the drag lets the next drag capture a fresh origin.
				m_pMovementStarted		= false;
			}

			m_pOffset					= Vector3.Lerp(m_pOffset, m_pTargetOffset, CoreManager.deltaTime * m_pOffsetSpeed);
		
			m_pX						= Mathf.LerpAngle(m_pX, m_pXTarget, CoreManager.deltaTime * m_pRotationSpeed);
			
			UpdateTransform();
		}
		
		public void SetVignetting(float v)
		{
			m_pVignetting.intensity = Mathf.Clamp(v, 0.0f, m_pVignettingMax);
		}

		public void SetFrost(float v)
		{
			// The frost amount is the curve's value at v, not v itself.
			m_pFrostEffect.FrostAmount = m_frostEffectCurve.Evaluate(v);
		}

		/// <summary>
		/// Below 0.001 the effect component is switched off, and at or above it is switched back
		/// on, so a faded-out effect does not keep running near zero.
		/// </summary>
		public void SetHearing(float v)
		{
			m_pHearingEffect.factor = v;

			if(m_pHearingEffect.factor < 0.001f && m_pHearingEffect.enabled)
			{
				m_pHearingEffect.enabled = false;
			}
			else if(m_pHearingEffect.factor >= 0.001f && !m_pHearingEffect.enabled)
			{
				m_pHearingEffect.enabled = true;
			}
		}

		public void SetVisible(bool v)
		{
			m_pVisible				= v;

			m_pCamera.cullingMask = m_pVisible ? m_pCachedCullingMask : 0;
		}

		/// <summary>
		/// Drops the link to the previous target, links the new one, and when it is a Player
		/// subscribes OnPlayerHit to ON_HIT. Passing null clears both target and player.
		/// </summary>
		public void SetTarget(Entity entity)
		{
			if(m_pTarget != null)
			{
				Tools.DestroyLink(m_pTarget, this);
			}

			if(entity != null)
			{
				Tools.CreateLink(this, entity);
			}

			m_pTarget = entity;

			m_pPlayer			= m_pTarget as Player;

			if(m_pPlayer != null)
			{
				Tools.ConnectSignal(m_pPlayer, Entity.ON_HIT, this, new SignalDelegate(OnPlayerHit));
			}
		}

		/// <summary>
		/// Setting yaw and its target together avoids any easing, and the camera is placed at once
		/// using the current distance and offset.
		/// </summary>
		public void SetRotationImmediately(Quaternion rot)
		{
			m_pXTarget = m_pX = rot.eulerAngles.y;
			UpdateTransform();
		}

		public override void OnCreateLink(ILinkable another)
		{
			base.OnCreateLink(another);
		}
		
		public override void OnDestroyLinks(List<ILinkable> links)
		{
			base.OnDestroyLinks(links);
		}

		/// <summary>
		/// Video settings enable effects by quality and reset fixed effect parameters, including
		/// vignette intensity to zero until Update eases it back. Control settings only sync the
		/// gamepad cursor. Every path returns true.
		/// </summary>
		public override bool OnApplySettings(SettingsType settingsType, Value settings)
		{
			if(settingsType == SettingsType.Video)
			{
				m_pHDOF.enabled				= Video.hdof != QualityType.Disabled;

				// Two quality levels map to each resolution step: VeryHigh and Maximum give high,
				// Medium and High give medium, and anything else gives low.
				switch (Video.hdof)
				{
					case QualityType.VeryHigh:
					case QualityType.Maximum:
					m_pHDOF.resolution		= Dofm_resolution.High;
					break;

					case QualityType.Medium:
					case QualityType.High:
					m_pHDOF.resolution		= Dofm_resolution.Medium;
					break;

					case QualityType.VeryLow:
					case QualityType.Low:
					default:
					m_pHDOF.resolution		= Dofm_resolution.Low;
					break;
				}

				m_pAA.enabled				= Video.fxaa;

				m_pAmbientObscurance.enabled = (Video.ssao != QualityType.Disabled);
				m_pAmbientObscurance.intensity = 0.5f;
				m_pAmbientObscurance.radius	= 0.55f;
				m_pAmbientObscurance.blurIterations = 2;
				m_pAmbientObscurance.blurFilterDistance = 2.07f;
				m_pAmbientObscurance.downsample = 0;

				m_pVignetting.mode				= VignetteAndChromaticAberration.AberrationMode.Simple;
				m_pVignetting.intensity			= 0.0f;
				m_pVignetting.blur				= 0.2f;
				m_pVignetting.blurSpread		= 1.0f;
				m_pVignetting.chromaticAberration = 0.2f;

				m_pFrostEffect.EdgeSharpness	= 1.46f;
				m_pFrostEffect.minFrost			= 0.12f;
				m_pFrostEffect.maxFrost			= 0.28f;
				m_pFrostEffect.seethroughness	= 1.12f;
				m_pFrostEffect.distortion		= -1.1f;

				m_pBloodVignetteEffect.EdgeSharpness = 1.8f;
				m_pBloodVignetteEffect.minBlood		= 0.0f;
				m_pBloodVignetteEffect.maxBlood		= 0.32f;
				m_pBloodVignetteEffect.seethroughness = 0.8f;
				m_pBloodVignetteEffect.distortion	= 0.1f;
				m_pBloodVignetteEffect.maxDamage	= 60.0f;
				m_pBloodVignetteEffect.maxFadeTime	= 5.2f;
			}
			else if(settingsType == SettingsType.Control)
			{
				if(m_gamepadCursor != null)
				{
					if(m_gamepadCursor.gameObject.activeSelf != Control.isJoystick)
					{
						m_gamepadCursor.gameObject.SetActive(Control.isJoystick);
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// Runs each Update and does nothing once a target exists, so Player.instance is adopted
		/// only while no target is set.
		/// </summary>
		public void UpdateTarget()
		{
			if(m_pTarget != null) return;

			Player player			= Player.instance;
			if(player != null)
			{
				SetTarget(player);
			}
		}

		private void UpdateTransform()
		{
			Vector3			targetPos									= (m_pTarget != null) ? m_pTarget.center : Vector3.zero;

			float			a											= (m_pPlayer != null && m_pPlayer.isInBuilding) ? m_buildingAngle : m_angle;

			m_pTargetRotation											= Quaternion.Euler(a, m_pX, 0.0f);
			// The camera sits m_pCurrentDistance behind the target along the pitched, yawed view,
			// plus the pan offset. Pitch 60 with distance 9 puts it about 7.8 above the target and
			// 4.5 back horizontally.
			Vector3			n											= (((m_pTargetRotation) * new Vector3(0, 0, -m_pCurrentDistance)) + targetPos);

			n															+= m_pOffset;

			float			height										= n.y;
			
			Vector3			direction									= (n - targetPos).normalized;
			float			distance									= Vector3.Distance(targetPos, n);

			RaycastHit		hit											= new RaycastHit();
			// A thin sphere cast from the target toward the camera moves it to the first obstacle
			// hit but keeps the original height, so walls shorten the horizontal distance without
			// dropping the camera.
			if(Physics.SphereCast(targetPos, 0.02f, direction, out hit, distance, Consts.LM_CAMERA_OBSTACLE))
			{
				n														= hit.point;
				n.y														= height;
			}

			// Inside a building, the camera is held 0.1 below the building's min limit height.
			if(m_pPlayer != null && m_pPlayer.isInBuilding)
			{
				if(n.y > m_pPlayer.building.minLimitPosition.y)
				{
					n.y		= m_pPlayer.building.minLimitPosition.y - 0.1f;
				}
			}

			m_pTargetPosition			= n;

			rotation					= m_pTargetRotation;
			position					= m_pTargetPosition;

			// The gamepad cursor follows the player's world cursor only while a joystick is in
			// use.
			if(Control.isJoystick && m_gamepadCursor != null && m_pPlayer != null)
			{
				m_gamepadCursor.position = m_pPlayer.cursorWorldPos;
			}
		}

		private Value OnPlayerHit(CoreObject sender, int type, params Value[] data)
		{
			// Signals from other senders, empty data or a missing blood effect return false.
			// Otherwise, positive damage from the HitData in data[0] drives the blood vignette,
			// and the method returns true.
			if(sender != m_pPlayer || data.Length < 1 || m_pBloodVignetteEffect == null) return (Value)false;

			HitData		hitData		= data[0].ToObject() as HitData;
			
			if(hitData != null && hitData.damageData.damage > 0.0f)
			{
				m_pBloodVignetteEffect.OnPlayerHit(hitData.damageData.damage);
			}

			return true;
		}

		public override int type				{ get { return Types.CONTROLLER_CAMERA; } }

		public Entity target					{ get { return m_pTarget; } }
		public Camera camera					{ get { return m_pCamera; } }
		public Camera hearingCamera				{ get { return m_hearingCamera; } }

		public bool isVisible					{ get { return m_pVisible; } }

		public bool mouseFixed					{ get { return m_pMouseFixed; } }

		public static PlayerCamera instance		{ get { return s_instance; } }
	}
}
