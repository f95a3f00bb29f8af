/*
 * Drives the player character, a Chr subclass that reads input and steers movement, aim,
 * equipment, actions and animation, and keeps its persistent state in the PlayerData behind
 * entityData. Each Update refreshes data, the aim target, the cursor, fog of war, the wall-vision
 * highlight and transparent triggers, then runs either on-foot control (UpdateControl, which ends
 * in UpdateAction) or vehicle/entity control. FixedUpdate samples the rigidbody for speed and
 * falls, and LateUpdate turns the body, points the flashlight and writes animator parameters. The
 * current action lives in actionTypeInternal, whose setter emits ON_CHANGE_ACTION_TYPE;
 * FinishAction, FinishUseObject and FinishThrowItem return it to Idle. Animator state callbacks
 * and the private handlers OnAttack, OnChangeLayer, OnChangeLayerEnd and SwitchGravity clear the
 * sequence flags that block input while jumps, falls, weapon swaps and throws play.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace fs
{
    /// <summary>
    /// Awake reads the CapsuleCollider and FogOfWar through GetComponent and the physics code
    /// drives the Rigidbody, so these attributes make Unity add all three whenever Player is added
    /// to an object.
    /// </summary>
    [RequireComponent(typeof(Rigidbody), typeof(CapsuleCollider))]
    [RequireComponent(typeof(FogOfWar))]
    public class Player : Chr, IAnimSMBListener, INoiseSource
    {
        /// <summary>
        /// Signal type ids passed to EmitSignal; listeners connect to the player by these numbers.
        /// ON_CHANGE_AIM_TARGET carries the new target or null, ON_CHANGE_ACTION_TYPE the new and
        /// then the previous ActionType, and ON_SET_UP_OBJECT the UseObjectType as an int plus the
        /// phantom actor, or Value.invalid when the phantom is removed.
        /// </summary>
        public const int ON_CHANGE_CONDITION = 200;
        public const int ON_CHANGE_ACTIVE_WEAPON = 201;
        public const int ON_CHANGE_GADGET = 202;
        public const int ON_CHANGE_ARMOR = 203;
        public const int ON_CHANGE_BAG = 204;
        public const int ON_CHANGE_USE_ITEM = 205;
        public const int ON_CHANGE_PARENT_ENTITY = 206;
        public const int ON_CHANGE_AIM_TARGET = 207;
        public const int ON_CHANGE_USE_TARGET = 208;
        public const int ON_UPDATE = 209;
        public const int ON_WEAPON_START_RELOAD = 210;
        public const int ON_WEAPON_RELOADED = 211;
        public const int ON_START_ACTION = 212;
        public const int ON_ACTION_COMPLETED = 213;
        public const int ON_ACTION_CANCELED = 214;
        public const int ON_CHANGE_ACTION_TYPE = 215;
        public const int ON_SET_UP_OBJECT = 216;
        public const int ON_USE_ITEM = 217;
        /// <summary>
        /// Action ids sent as the first argument of ON_START_ACTION, ON_ACTION_COMPLETED and
        /// ON_ACTION_CANCELED, telling listeners which press-and-hold action the signal is about:
        /// holding use on the aim target or holding the flashlight key.
        /// </summary>
        public const int C_ACTION_USE_TARGET = 0;
        public const int C_ACTION_FLASHLIGHT = 1;

        /// <summary>
        /// Compared against squared distances in UpdateAim, so a usable trigger must lie within 1
        /// unit (1² = 1) of either the body center or the feet position to be considered.
        /// </summary>
        private const float C_AIM_USE_RADIUS = 1f;
        /// <summary>
        /// Angle arguments for the aim scoring: the narrower 10 is used for the closest points to
        /// center and feet and for gamepad auto-targeting, the wider 20 for the grid of sampled
        /// points around each candidate.
        /// </summary>
        private const float C_MIN_AIM_TARGET_ANGLE = 10f;
        private const float C_MIN_AIM_USE_ANGLE = 20f;
        /// <summary>
        /// Fraction of the thirteen wall-vision rays checked in UpdateEffects. CanDiggingHere
        /// reuses the same value as a height: its floor ray starts 0.25 above the player's
        /// position.
        /// </summary>
        private const float C_WALL_VISION_THRESHOLD = 0.25f;
        /// <summary>
        /// Vertical velocity below which the player counts as airborne. UpdatePhysicalMove enters a
        /// fall when velocity.y drops under -3.4 with no ground found by GroundTest, clears
        /// m_pGrounded at the same speed, and detects landing only once velocity.y is back above
        /// it.
        /// </summary>
        private const float C_FALL_SPEED_THRESHOLD = -3.4f;
        /// <summary>
        /// InfinityFallCheck treats a falling player below y = -100 as lost; the same value plus
        /// 200 gives the 100-unit downward ray that confirms no platform is below.
        /// </summary>
        private const float C_INFINITY_FALL_THRESHOLD = -100f;
        /// <summary>
        /// Rates for the Slerp in UpdateBody, multiplied by Time.deltaTime: at 60 frames per second
        /// 3.14 × 0.0167 ≈ 0.05 of the remaining turn per frame, and about a third of that while
        /// running.
        /// </summary>
        private const float C_ROTATION_SPEED = 3.1415927f;
        private const float C_RUNNING_ROTATION_SPEED = 1.2217305f;
        /// <summary>
        /// Damping time handed to Animator.SetFloat for Forward and Strafe; InfinityFallCheck also
        /// uses it as the 0.1-unit lift above the ground point it teleports to.
        /// </summary>
        private const float C_ANIMATION_DAMPING = 0.1f;
        /// <summary>
        /// Largest throw angle passed to ChrTools.CanThrow outside buildings; inside a building
        /// Consts.C_THROW_BUILDING_ANGLE is used instead.
        /// </summary>
        private const float C_MAX_UPPER_BODY_ANGLE = 50f;
        private const float C_MAX_UPPER_BODY_SIN = 0.6428f;

        /// <summary>
        /// Values of the animator's Action integer, written through animActionType. Only C_ACT_NONE
        /// lets canAnimAttack pass, so any other value blocks new attacks until a jump-state entry,
        /// JumpExit, OnAttack or CancelAnimAction sets it back. ThrowObject writes C_ACT_THROW
        /// straight to the animator.
        /// </summary>
        private const int C_ACT_NONE = 0;
        private const int C_ACT_MELEE_ATTACK = 1;
        private const int C_ACT_JUMP = 2;
        private const int C_ACT_THROW = 3;
        private const int C_ACT_DEATH = 4;

        /// <summary>
        /// Animator layer indices. GetLayerByWeapon maps the active weapon to a stance layer 1 to 4
        /// (m_pCurrentLayer); layer 0 plays the equip animations, layer 5 the attack-layer states
        /// such as reload and throw, and layer 6 the death animations.
        /// </summary>
        private const int AL_WEAPON_CHANGE = 0;
        private const int AL_NO_WEAPON = 1;
        private const int AL_MELEE = 2;
        private const int AL_PISTOL = 3;
        private const int AL_RIFLE = 4;
        private const int AL_ATTACK = 5;
        private const int AL_DEATH = 6;

        /// <summary>
        /// Gamepad cursor tuning: the cursor direction lerps toward the stick at 8 × deltaTime per
        /// frame, and the base cursor point sits 0.75 units from the player before the per-action
        /// reach is added. C_NOISE_SPEED is the same kind of lerp rate for the noise value in
        /// UpdateControl.
        /// </summary>
        private const float C_JOYSTICK_CURSOR_SPEED = 8f;
        private const float C_AIM_GAMEPAD_RADIUS = 0.75f;
        private const float C_NOISE_SPEED = 6f;

        /// <summary>
        /// Logical actions used locally by DoEntityAction and UpdateHoverAction. Values count up
        /// from 0 after None = -1 (Unarmed 0 through ThrowConfirm 12); CancelUnderConstruction is
        /// pinned to 14, so 13 has no name and PrevWeapon, NextWeapon and SwitchItem become 15, 16
        /// and 17.
        /// </summary>
        public enum Action
        {
            None = -1,

            Unarmed,
            Weapon1,
            Weapon2,

            Fire,
            Reload,
            Use,
            Flashlight,

            Item1,
            Item2,

            UseObject,
            UseObjectConfirm,

            Throw,
            ThrowConfirm,

            CancelUnderConstruction = 14,

            PrevWeapon,
            NextWeapon,
            SwitchItem
        }

        /// <summary>
        /// Which kind of phantom object is being placed while the action is UseObject: Item comes
        /// from UseItem, Build from BuildObject. Its int value is the first argument of
        /// ON_SET_UP_OBJECT, and it selects the placement rules and spawn path in
        /// UpdateHoverAction.
        /// </summary>
        public enum UseObjectType
        {
            None = -1,
            Item,
            Build
        }

        /// <summary>
        /// Coarse action state held in m_pAction. Change it through actionTypeInternal so the
        /// change signal fires; isInUseObject, canAttack and the per-frame input code read it to
        /// decide which buttons apply.
        /// </summary>
        public enum ActionType
        {
            Idle = 0,
            Attack = 1,
            Reload = 2,
            ChangeWeapon = 3,
            UseObject = 4,
            Throw = 5
        }

        /// <summary>
        /// Inputs handled while driving; DoVehicleAction picks at most one per frame.
        /// </summary>
        private enum VehicleAction
        {
            None = -1,
            EngineToggle,
            GetOut,
            LightsToggle
        }

        // Public variables
        public Vector3[] m_weaponRotations = new Vector3[2];
        
        /// <summary>
        /// m_flashligthPivot is re-aimed every LateUpdate by UpdateGadgets and is where the
        /// flashlight model is attached; m_upperBody is reset to identity rotation on entering an
        /// entity. m_fallDetector is looked up among the children in MovementInit when not
        /// assigned, and its hasFloor drives fall start and ground tracking.
        /// </summary>
        public Transform m_flashligthPivot;
        public Transform m_upperBody;
        public FallDetector m_fallDetector;

        // Private variables
        private static Player s_instance;
        /// <summary>
        /// Local rotation used when attaching a pistol to the hand pivot m_handsPivots[1] in
        /// EquipWeapon; other weapons attach with identity.
        /// </summary>
        private Quaternion C_PISTOL_PIVOT_ANGLE = Quaternion.Euler(new Vector3(-5, -14.76f, -0.57f));

        /// <summary>
        /// Gadget slot currently holding a flashlight, set by EquipFlashlight and null when none is
        /// equipped. UpdateSlotsVisibility, UpdateGadgets and the flashlight input in
        /// UpdateLocalActions all check it before use.
        /// </summary>
        private InventorySlot m_pFlashlight;
        /// <summary>
        /// Distance range for the flashlight beam target: x is the nearest and y the farthest point
        /// from the player. With a mouse the cursor distance is clamped to 1–8; with a gamepad the
        /// full 8 is used.
        /// </summary>
        private Vector2 C_FLASHLIGHT_VIEW_RANGE = new Vector2(1, 8);
        private Vector3 m_pFlashlightTarget = Vector3.zero;
        /// <summary>
        /// Draws the throw arc while the action is Throw; enabled by BeginThrowItem, emptied and
        /// disabled by FinishThrowItem, and filled by UpdateThrowTrajectory.
        /// </summary>
        private LineRenderer m_pTrajectoryRenderer;

        /// <summary>
        /// Press-and-hold state for the flashlight key: set on key down with the start time, then
        /// resolved in UpdateLocalActions as a recharge when held long enough or a light toggle
        /// when released early. alternativeActionProgress turns the elapsed time into 0–1.
        /// </summary>
        private bool m_pFlashlightAlternativeUse;
        private float m_pFlashlightTime;

        /// <summary>
        /// Entity the player is inside (vehicle or hiding place), set by ToEntity and cleared by
        /// FromEntity; isInEntity is a null check on it. m_pBeforeEntityPosition is where the
        /// player stood on entry and is restored when leaving a non-vehicle entity. m_pVehicle is
        /// set only when the parent is of the vehicle type.
        /// </summary>
        private Entity m_pParentEntity;
        private Vector3 m_pBeforeEntityPosition = Vector3.zero;
        private Vehicle m_pVehicle;

        /// <summary>
        /// Object currently under the cursor or auto-targeted. UpdateAim holds a link to it while
        /// set and emits ON_CHANGE_AIM_TARGET when it changes; OnDestroyLinks clears it when its
        /// link is destroyed.
        /// </summary>
        private BaseObject m_pAimTarget;

        /// <summary>
        /// Placement state for UseObject: m_pActionActor is the phantom preview that follows the
        /// cursor, m_pActionItem the inventory item consumed on confirm (null when building),
        /// m_pConstructionData the construction being placed, and m_pActionObjectRotation the
        /// accumulated yaw applied to both the preview and the spawned object.
        /// </summary>
        private InventoryItem m_pActionItem;
        private Entity m_pActionActor;
        private ConstructionData m_pConstructionData;
        private Quaternion m_pActionObjectRotation = Quaternion.identity;

        /// <summary>
        /// Backing field of actionTypeInternal; assigning it directly skips the change signal and
        /// the action time stamp.
        /// </summary>
        private ActionType m_pAction;
        private UseObjectType m_pUseObjectType = UseObjectType.None;
        /// <summary>
        /// m_pUseTargetLong, m_pUseTargetAlternativeUse and m_pUseTargetTime track a press-and-hold
        /// on the aim target (see UpdateHoverAction). m_pActionTrajectory holds the arc points from
        /// ChrTools.CanThrow, and m_pThrowCoord the gamepad throw target computed in
        /// UpdatePositionsinfo.
        /// </summary>
        private BaseObject m_pUseTargetLong;
        private bool m_pUseTargetAlternativeUse;
        private float m_pUseTargetTime;
        private Vector3[] m_pActionTrajectory = null;
        private Vector3 m_pThrowCoord = Vector3.zero;

        /// <summary>
        /// Cached in Awake; UpdateFogOfWar writes view distance, angle and near radius each frame,
        /// and UpdateAim reads viewAngle to spread its aim samples.
        /// </summary>
        protected FogOfWar m_pFogOfWar;

        /// <summary>
        /// Current noise radius, smoothed toward the movement-based value in UpdateControl, zeroed
        /// on entering an entity, and exposed as noiseDistance for INoiseSource.
        /// </summary>
        private float m_pNoise;

        /// <summary>
        /// Action sounds looked up by name in Spawn; each play site checks for null, so a name with
        /// no entry plays nothing.
        /// </summary>
        private AudioItemInfo m_pDropItemSound;
        private AudioItemInfo m_pPlaceSound;
        private AudioItemInfo m_pPickupSound;
        private AudioItemInfo m_pThrowSound;
        private AudioItemInfo m_pSwitchWeapon;
        private AudioItemInfo m_pSwitchWeaponMelee;
        private AudioItemInfo m_pSwitchWeaponTech;
        private AudioItemInfo m_pSwitchWeaponFirearm;

        /// <summary>
        /// Hidden resource source spawned in Awake as a child of the player. UpdateAim offers it as
        /// the aim target while the player stands still on diggable terrain, so a dig tool has
        /// something to gather from without a visible resource object.
        /// </summary>
        private ResourceSource m_pUnlimitedSnow;

        /// <summary>
        /// Last hit received, kept so OnDie can choose a death animation from the hit type, damage
        /// and direction.
        /// </summary>
        private HitData m_pLastHit;

        // Debug
        private Vector3 m_pRecoilOffset = Vector3.zero;
        /// <summary>
        /// Scratch ray and hit reused by several raycasts (aim, wall vision, digging, fall
        /// recovery); their contents are only meaningful right after the call that filled them.
        /// </summary>
        private RaycastHit m_pGenericHit;
        private Ray m_pGenericRay;

        /// <summary>
        /// TransparentTriggers the player keeps active because they sit between the player and the
        /// camera; each holds a link to the player while in the list.
        /// </summary>
        private List<TransparentTrigger> m_pTransparentTriggers = new List<TransparentTrigger>();

        /// <summary>
        /// m_pLastActionTime is stamped by the actionTypeInternal setter on every change to a
        /// non-idle action. m_pNextWeapon is the slot ChangeWeapon is switching to, consumed by
        /// OnChangeLayer. m_pAttackType records how the current attack resolves and is read by
        /// OnAttack and the reload input.
        /// </summary>
        private float m_pLastActionTime = 0f;
        private ActionType m_pNextAction = ActionType.Idle;
        private InventorySlot m_pNextWeapon;
        private AttackType m_pAttackType = AttackType.No;

        /// <summary>
        /// Recoil shape for the hand IK, recomputed by CalculateWeaponIK when a pistol or rifle is
        /// activated: m_pRecoilBackTime is how long the kick lasts in seconds and m_pRecoilAmount
        /// how far the hands are pushed back.
        /// </summary>
        private float m_pRecoilAmount;
        private float m_pRecoilBackTime;

        // Hash'd animation parameters (Used as optimization each frame, faster than passing in a string)
        private int _apStrafe = Animator.StringToHash("Strafe");
        private int _apForward = Animator.StringToHash("Forward");
        private int _apVerticalSpeed = Animator.StringToHash("VerticalSpeed");
        private int _apInputVector = Animator.StringToHash("InputVector");
        private int _apRun = Animator.StringToHash("Run");
        private int _apCrouch = Animator.StringToHash("Crouch");
        private int _apAction = Animator.StringToHash("Action");
        private int _apActionVariation = Animator.StringToHash("ActionVariation");
        private int _apDoubleWeaponChange = Animator.StringToHash("DoubleWeaponChange");
        private int _apLayerCurve = Animator.StringToHash("LayerCurve");
        private int _apColliderHeight = Animator.StringToHash("ColliderHeight");
        private int _apJumpHeight = Animator.StringToHash("JumpHeight");
        private int _apStartFalling = Animator.StringToHash("StartFalling");
        private int _apCancelAction = Animator.StringToHash("CancelAction");

        private int _asSprint = Animator.StringToHash("Sprint");
        /// <summary>
        /// Animator states that belong to a jump. During a jump sequence, entering one of these on
        /// the stance layer resets the action integer, and entering any other state there ends the
        /// jump through JumpExit.
        /// </summary>
        private int[] m_pASJumpList = new int[]
        {
            Animator.StringToHash("DodgeBack"),
            Animator.StringToHash("DodgeForward"),
            Animator.StringToHash("DodgeLeft"),
            Animator.StringToHash("DodgeRight"),
            Animator.StringToHash("RunJump")
        };
        /// <summary>
        /// Landing states; leaving one of them in OnStateExit ends the fall sequence.
        /// </summary>
        private int[] m_pASLandingList = new int[]
        {
            Animator.StringToHash("LandingSoft"),
            Animator.StringToHash("LandingHard"),
            Animator.StringToHash("LandingStraight"),
            Animator.StringToHash("LandingRoll")
        };
        /// <summary>
        /// Death states played on AL_DEATH. OnDie indexes this array with values 0–6, and Update
        /// switches to ragdoll once the current death state passes 0.8 of its normalized time.
        /// </summary>
        private int[] m_pASDeathList = new int[]
        {
            Animator.StringToHash("Death_Crouch_Rifle_Headshot_Front"),
            Animator.StringToHash("Death_Melee_Stomach"),
            Animator.StringToHash("Death_Melee_Torso_Hit_Front"),
            Animator.StringToHash("Death_Rifle_Headshot_Front"),
            Animator.StringToHash("Death_Shotgun_From_Right"),
            Animator.StringToHash("Death_Shotgun_Headshot_Back"),
            Animator.StringToHash("Death_Shotgun_Headshot_Front")
        };

        /// <summary>
        /// _asReloading is the reload state on AL_ATTACK, which OnWeaponReloaded cancels only while
        /// it is the last attack-layer state. _asEmpty is the idle attack-layer state;
        /// ActivateWeapon skips CancelAnimAction when the attack layer is there.
        /// </summary>
        private int _asReloading = Animator.StringToHash("Reloading");
        private int _asThrow = Animator.StringToHash("AttackThrow");
        private int _asEmpty = Animator.StringToHash("Empty");
        private int _asEquipTop = Animator.StringToHash("EquipTop");
        private int _asEquipBottom = Animator.StringToHash("EquipBottom");
        /// <summary>
        /// Both equip states; while one of them plays on AL_WEAPON_CHANGE, its LayerCurve parameter
        /// drives the stance layer weight and the left-hand IK weight.
        /// </summary>
        private int[] _asEquipList = new int[]
        {
            Animator.StringToHash("EquipBottom"),
            Animator.StringToHash("EquipTop")
        };

        /// <summary>
        /// Melee attack states on the stance layers. Entering one records it as the running melee
        /// attack (isInMeleeAttack) and stands the player up; OnStateExit clears the record when
        /// that state ends.
        /// </summary>
        private int[] m_pASFightingList = new int[] {
            Animator.StringToHash("KickLeft_Torso_MMA"),
            Animator.StringToHash("DoublePunch_1"),
            Animator.StringToHash("DoublePunch_2"),
            Animator.StringToHash("PunchLeft_Head"),
            Animator.StringToHash("HookRight_Body"),
            Animator.StringToHash("KickRight_Stomach"),
            Animator.StringToHash("RoundKickLeft_Head_MMA"),
            Animator.StringToHash("PunchRightElbow"),
            Animator.StringToHash("PunchRight_Body"),
            Animator.StringToHash("PunchRight_Stomach"),
            Animator.StringToHash("KickLeft_Torso"),
            Animator.StringToHash("PunchLeft_Torso"),
            Animator.StringToHash("KickRight_Torso"),
            Animator.StringToHash("PunchRight_Straight"),
            Animator.StringToHash("RoundKickRight_Head_MMA"),
            Animator.StringToHash("Melee_Right_Downward"),
            Animator.StringToHash("Melee_Right_Backhand"),
            Animator.StringToHash("Melee_Left_360_High"),
            Animator.StringToHash("Melee_Left_360_Low"),
            Animator.StringToHash("Melee_Right_Horizontal"),
            Animator.StringToHash("Melee_Combo1_1"),
            Animator.StringToHash("Melee_Combo1_2"),
            Animator.StringToHash("Melee_Combo3_1"),
            Animator.StringToHash("Melee_Combo3_2"),
            Animator.StringToHash("Melee_Combo2_1"),
            Animator.StringToHash("Melee_Combo2_2"),
            Animator.StringToHash("Melee_Combo2_3")
        };

        // Movement calculation
        private Quaternion m_pScreenMovementSpace;
        /// <summary>
        /// Camera-relative movement basis rebuilt each frame in UpdatePositionsinfo from the
        /// camera's yaw only, so input maps to screen directions on the ground. m_pMovementPlane is
        /// the horizontal plane at the player's height used to project the mouse into the world.
        /// </summary>
        private Vector3 m_pScreenMovementForward = Vector3.zero;
        private Vector3 m_pScreenMovementRight = Vector3.zero;
        private Plane m_pMovementPlane;
        /// <summary>
        /// Body-relative forward and right, updated by UpdateBody and ResetControl; UpdateAnimation
        /// projects the move direction onto them for the Forward and Strafe parameters.
        /// </summary>
        private Vector3 m_pCurrentForward = Vector3.zero;
        private Vector3 m_pCurrentRight = Vector3.zero;

        /// <summary>
        /// m_pMoveDirectionNormalized is the unit move direction, zero with no input;
        /// m_pTargetLookDirection is what UpdateBody turns the face toward, either the move
        /// direction while running or the direction to the cursor.
        /// </summary>
        protected Vector3 m_pMoveDirectionNormalized = Vector3.zero;
        private Vector3 m_pTargetLookDirection = Vector3.zero;

        // Kinematics
        private Ray m_pGroundTestRay;
        /// <summary>
        /// Last position with floor under the player, used by InfinityFallCheck to put the player
        /// back. The -500 height marks that no ground is recorded: it is below the -100 threshold,
        /// so the check goes to spawn points instead. It is reset on each completed scene load.
        /// </summary>
        private Vector3 m_pLastGroundPos = new Vector3(0, -500, 0);

        // Actions
        private float m_pInputHorizontal;
        /// <summary>
        /// Input axes for this frame; vertical is the negated Control.moveForward.
        /// </summary>
        private float m_pInputVertical;
        private bool m_pHasDirectionInput;
        /// <summary>
        /// m_pControlRunning is whether running is requested and allowed this frame; m_pRunEnabled
        /// is the persistent keyboard run mode, which holding run inverts.
        /// </summary>
        private bool m_pControlRunning;
        private bool m_pRunEnabled;

        // The node controlling we know where to go for right joystick,
        // cursor won't always point to this, but we will take a idea of screen world position.
        private Vector3 m_pCursorScreenPos;
        /// <summary>
        /// m_pCursorWorldPos is the ground aim point used for look direction, flashlight, throwing
        /// and placement. For the gamepad, m_pCursorDirectionTarget keeps the last stick direction
        /// past the dead zone and m_pCursorDirection follows it smoothly.
        /// </summary>
        private Vector3 m_pCursorWorldPos;
        private Vector3 m_pCursorDirection = Vector3.zero;
        private Vector3 m_pCursorDirectionTarget = Vector3.zero;

        /// <summary>
        /// m_pIsRunning is true only while the animator is in the Sprint state (set in
        /// OnStateEnter, cleared in OnStateExit), unlike m_pControlRunning, which is the request.
        /// m_pGrounded comes from vertical speed in UpdatePhysicalMove. Together with the
        /// In…Sequence flags it forms isInActionSequence, which blocks most input.
        /// </summary>
        private bool m_pIsRunning;
        private bool m_pIsCrouching;
        private bool m_pGrounded = true;
        private bool m_pInFallSequence;
        private bool m_pInJumpSequence;
        private bool m_pInThrowSequence;
        /// <summary>
        /// Listening mode: it forces a crouch, is dropped when the player stands up, and makes
        /// UpdateControl refuse running.
        /// </summary>
        private bool m_pHearing;

        // Player melee sound binds
        private int[] m_pMartialLeft = new int[]
        {
            1, 2, 3,        // Punch
            6,              // Torso
            10, 11          // Kick
        };
        /// <summary>
        /// Martial-art variations are split into a left and a right set; Attack picks from the set
        /// opposite the current variation, so unarmed strikes alternate sides. m_pMeleeLeft,
        /// m_pMeleeRight and m_pMeleeCombo play the same role for melee weapons.
        /// </summary>
        private int[] m_pMartialRight = new int[]
        {
            4, 5,           // Kick
            7,              // Torso
            8, 9,           // Elbow
            12, 13, 14      // Punch
        };
        private int[] m_pMeleeLeft = new int[]
        {
            3, 4            // Horizantal
        };
        private int[] m_pMeleeRight = new int[]
        {
            1, 2,           // Downwards
            5               // Sub
        };
        private int[] m_pMeleeCombo = new int[]
        {
            6, 7, 8         // Full combo
        };

        /// <summary>
        /// Backing fields for animActionType and actionVariation, whose setters also write the
        /// animator.
        /// </summary>
        private int m_pAnimActionType = 0;
        private int m_pActionVariation;
        private bool m_pInChangeWeaponSequence;
        /// <summary>
        /// Last curve value read from the animator, shared between UpdateAnimation, which writes
        /// it, and UpdateIK, which squares it for the left-hand weight.
        /// </summary>
        private float m_pAPValue;
        /// <summary>
        /// Stance layer of the active weapon; -1 until InitAnimator runs, which OnEnable uses to
        /// tell the first enable from a later one.
        /// </summary>
        private int m_pCurrentLayer = -1;
        /// <summary>
        /// Hash and layer of the melee state now playing; hash 0 means no melee attack
        /// (isInMeleeAttack).
        /// </summary>
        private int m_pLastMeleeAttackAnimation = 0;
        private int m_pLastMeleeAttackLayer = 1;
        /// <summary>
        /// Set while a weapon change passes through the unarmed stance first (to or from the rifle
        /// layer); see OnChangeLayer.
        /// </summary>
        private bool m_pDoubleWeaponChange;
        /// <summary>
        /// Shot timing in Time.time seconds: isShootingNow is true until m_pNextShootTime, and
        /// UpdateIK applies recoil for m_pRecoilBackTime after m_pLastShootTime. -1 means no shot
        /// yet.
        /// </summary>
        private float m_pNextShootTime = -1;
        private float m_pLastShootTime = -1;
        // Helps verify if player took shoot action
        private int m_pLastAttackLayerAnimHash;

        // Collider & Charactor controller
        private float m_pStartColliderHeight = 2f;
        /// <summary>
        /// Collider size captured in MovementInit; the jump curves scale from these values and
        /// JumpExit restores them.
        /// </summary>
        private Vector3 m_pStartColliderCenter = Vector3.up;


        /// <summary>
        /// True while a phantom object is being placed; canAttack and UpdateHoverAction use it to
        /// give the fire and use buttons to placement.
        /// </summary>
        private bool isInUseObject { get { return actionTypeInternal == ActionType.UseObject; } }

        /// <summary>
        /// Unity calls OnEnable after Awake but before Start, and m_pCurrentLayer stays -1 until
        /// InitAnimator has run from Start, so the first enable skips this block. Later enables,
        /// such as SetEnabled(true), re-activate the weapon and turn the animator back on for a
        /// living player, then re-register the state machine listener through InitAnimator.
        /// </summary>
        protected void OnEnable()
        {
            if (m_pCurrentLayer > 0 && m_animator != null)
            {
                if (m_pBaseEntityData != null && !isDead)
                {
                    if (activeWeapon != null && !activeWeapon.isActivated)
                    {
                        ActivateWeapon(activeWeapon, true);
                    }

                    if (!m_animator.enabled)
                    {
                        m_animator.enabled = true;
                    }
                }

                InitAnimator();
            }
        }

        /// <summary>
        /// Registers the static instance, uses the capsule as the base collider, caches the throw
        /// line renderer and fog of war, starts the cursor at the player's position, keeps the
        /// object across scene loads, creates the hidden snow source and listens for load
        /// completion. Because the object survives loads, OnLoadSceneCompleted must forget the last
        /// ground point from the previous scene.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            s_instance = this;

            m_pCollider = m_pCapsuleCollider;

            m_pMovementPlane = new Plane(Vector3.up, m_pTransform.position);
            m_pMovementPlane.distance = m_pTransform.position.y;

            m_pTrajectoryRenderer = GetComponent<LineRenderer>();
            m_pFogOfWar = GetComponent<FogOfWar>();

            m_pCursorScreenPos = Vector2.zero;
            m_pCursorWorldPos = position;

            DontDestroyOnLoad(this);

            // Spawns a resource source by numeric id, parents it at the player's origin and hides
            // it; if the spawn fails the field stays null and UpdateAim offers no digging target.
            m_pUnlimitedSnow = ObjectTools.SpawnBaseEntity(807003, Vector3.zero, Quaternion.identity, null, false, Vector3.one) as ResourceSource;
            if (m_pUnlimitedSnow != null)
            {
                m_pUnlimitedSnow.transform.parent = transform;
                m_pUnlimitedSnow.transform.localPosition = Vector3.zero;
                m_pUnlimitedSnow.transform.localRotation = Quaternion.identity;
                m_pUnlimitedSnow.visible = false;
            }

            Tools.ConnectSignal(LoadManager.instance, LoadManager.ON_LOAD_COMPLETED, this, OnLoadSceneCompleted);
        }

        /// <summary>
        /// Restores a saved inside-entity state: a non-empty parentEntityUid in PlayerData puts the
        /// player back into that entity if it still exists in the scene. MovementInit then captures
        /// collider sizes and sets up the animator.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            if (!playerData.parentEntityUid.IsEmpty())
            {
                Entity parentEntity = SceneManager.FindEntity(playerData.parentEntityUid);
                if (parentEntity != null)
                {
                    ToEntity(parentEntity);
                }
            }

            MovementInit();
        }

        /// <summary>
        /// UpdateAim runs before UpdatePositionsinfo, so aiming works with the cursor from the
        /// previous frame. A dead player only watches the death animation for the ragdoll switch. A
        /// living player then updates the wall-vision highlight and transparent triggers and runs
        /// entity or on-foot control, except on the world map.
        /// </summary>
        protected void Update()
        {
            if (CoreManager.isPaused)
            {
                return;
            }
            
            UpdateData();
            UpdateAim();
            
            if (!isDead)
            {
                UpdatePositionsinfo();
                UpdateFogOfWar();

                // Rotting items are checked only on frames allowed by
                // CoreManager.FrameIsUpdatable(8) and not while the interaction panel is open.
                if (CoreManager.FrameIsUpdatable(8) && !UIInteractionPanel.isOpened)
                {
                    inventory.CheckForRotten();
                }
            }
            else
            {
                if (m_animator.enabled)
                {
                    AnimatorStateInfo deathState = m_animator.GetCurrentAnimatorStateInfo(AL_DEATH);
                    if (m_pASDeathList.Contains(deathState.shortNameHash) && deathState.normalizedTime >= 0.8f)
                    {
                        EnableRagdoll();
                    }
                }
                return;
            }
            
            UpdateEffects();
            UpdateTransparentTriggers();
            
            if (SceneManager.instance.action != SceneAction.WorldMap)
            {
                if (isInEntity) UpdateEntityControl();
                else UpdateControl();
            }
            UpdateSlotsVisibility();
        }

        /// <summary>
        /// Audio is updated even while paused or dead; body rotation, flashlight aim and animator
        /// parameters are not. UpdateBody is skipped during jumps, falls, weapon changes and throws
        /// (isAnimControlable).
        /// </summary>
        protected void LateUpdate()
        {
            UpdateAudio();
            
            if (CoreManager.isPaused || isDead)
            {
                return;
            }

            if (isAnimControlable)
            {
                UpdateBody();
            }

            UpdateGadgets();
            UpdateAnimation();
        }

        public override void OnCreateLink(ILinkable another)
        {
            base.OnCreateLink(another);
        }

        /// <summary>
        /// Clears every reference to an object whose link is being destroyed, so the player does
        /// not keep a removed hold-use target, aim target or transparent trigger. The trigger list
        /// is walked backwards so RemoveAt does not skip the next element. Only the aim-target
        /// removal is announced.
        /// </summary>
        public override void OnDestroyLinks(List<ILinkable> links)
        {
            base.OnDestroyLinks(links);

            foreach (ILinkable link in links)
            {
                if (link == m_pUseTargetLong)
                {
                    m_pUseTargetLong = null;
                }
                if (link == m_pAimTarget)
                {
                    m_pAimTarget = null;
                    // Notify of aim target remove
                    EmitSignal(ON_CHANGE_AIM_TARGET, new Value(null));
                }
                for (int i = m_pTransparentTriggers.Count - 1; i >= 0; --i)
                {
                    if (link == m_pTransparentTriggers[i])
                    {
                        m_pTransparentTriggers.RemoveAt(i);
                    }
                }
            }
        }
        
        /// <summary>
        /// Links the player to the core, weather, UI and scene managers, joins the noise system,
        /// seeds the last position and fog of war, and looks up the action sounds by name; Despawn
        /// undoes the noise registration.
        /// </summary>
        public override void Spawn(BaseEntityData data)
        {
            base.Spawn(data);

            Tools.CreateLink(this, CoreManager.instance);
            Tools.CreateLink(this, WeatherManager.instance);
            Tools.CreateLink(this, SceneUIManager.instance);
            Tools.CreateLink(this, SceneManager.instance);

            NoiseManager.ManageNoise(this);

            m_pLastPosition = position;
            UpdateFogOfWar();

            // Load audios
            m_pDropItemSound = InfoManager.GetActionAudioInfo("drop_item");
            m_pPickupSound = InfoManager.GetActionAudioInfo("pickup_item");
            m_pPlaceSound = InfoManager.GetActionAudioInfo("place");
            m_pThrowSound = InfoManager.GetActionAudioInfo("throw");
            m_pSwingMeleeSound = InfoManager.GetActionAudioInfo("swing_melee");
            m_pSwingUnarnedSound = InfoManager.GetActionAudioInfo("swing_unarmed");
            m_pSwitchWeapon = InfoManager.GetActionAudioInfo("switch_weapon");
            m_pSwitchWeaponMelee = InfoManager.GetActionAudioInfo("switch_weapon_melee");
            m_pSwitchWeaponTech = InfoManager.GetActionAudioInfo("switch_weapon_tech");
            m_pSwitchWeaponFirearm = InfoManager.GetActionAudioInfo("switch_weapon_firearm");
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, so the noise unregistration after
        /// it still runs on a live object.
        /// </summary>
        public override void Despawn()
        {
            base.Despawn();

            UnmanageTransparentTriggers();

            Destroy(gameObject);

            NoiseManager.UnmanageNoise(this);
        }

        /// <summary>
        /// Spawns the entity from player data; an object without a Player component is despawned
        /// again and null returned.
        /// </summary>
        public static Player Spawn(PlayerData data, Vector3 pos, Quaternion rot)
        {
            BaseEntity e = ObjectTools.SpawnBaseEntity(data, pos, rot, null);
            if (e == null) return null;
            Player p = e.GetComponent<Player>();
            if (p != null) return p;
            ObjectTools.Despawn(e);
            return null;
        }

        /// <summary>
        /// Returns false only for a null player.
        /// </summary>
        public static bool Despawn(Player player)
        {
            if (player == null) return false;
            player.Despawn();
            return true;
        }

        /// <summary>
        /// Rebuilds equipment from data["player"]["slots"]: each *_uid is looked up in the already
        /// loaded inventory and equipped without signals, and a uid not found leaves its slot
        /// empty. active_weapon 0 means unarmed, 1 or 2 a weapon slot; active_item 1 or 2 activates
        /// that use-item slot; gadget_N_activated, false by default, switches a gadget on
        /// immediately.
        /// </summary>
        public override bool Deserialize(Value data)
        {
            base.Deserialize(data);

            // An invalid value returns false before any slot is touched.
            if (!data.isValid) return false;

            // Load player entity inventory
            ValueDictionary s = (ValueDictionary)data["player"]["slots"];

            InventoryItem item;
            int activeWeaponId = (int)s["active_weapon"];
            item = inventory.Find(s["weapon_1_uid"].ToString());
            if (item != null) EquipSlot(weapon1Slot, item, false);
            item = inventory.Find(s["weapon_2_uid"].ToString());
            if (item != null) EquipSlot(weapon2Slot, item, false);
            if (activeWeaponId == 0)
            {
                // Unarmed: nothing to activate, only bring the current stance layer to full weight
                // once the animator is set up (layer above 0).
                if (m_pCurrentLayer > 0) m_animator.SetLayerWeight(m_pCurrentLayer, 1.0f);
            }
            else
            {
                ActivateWeapon(activeWeaponId == 1 ? weapon1Slot : weapon2Slot, true);
            }

            int activeItemId = (int)s["active_item"];
            item = inventory.Find(s["item_1_uid"].ToString());
            if (item != null)
            {
                EquipSlot(item1Slot, item, false);
                if (activeItemId == 1) ActivateItemImmediately(item1Slot);
            }
            item = inventory.Find(s["item_2_uid"].ToString());
            if (item != null)
            {
                EquipSlot(item2Slot, item, false);
                if (activeItemId == 2) ActivateItemImmediately(item2Slot);
            }

            item = inventory.Find(s["armor_body_uid"].ToString());
            if (item != null) EquipSlot(armorBodySlot, item, false);
            item = inventory.Find(s["armor_head_uid"].ToString());
            if (item != null) EquipSlot(armorHeadSlot, item, false);

            // One ActivationData with immediately set, shared by the three gadget activations
            // below.
            ActivationData activationData = new ActivationData(ActivationType.Activation, this);
            activationData.immediately = true;
            item = inventory.Find(s["gadget_1_uid"].ToString());
            if (item != null)
            {
                EquipSlot(gadget1Slot, item, false);
                bool activated = s.GetValue("gadget_1_activated", false);
                if (activated) gadget1Slot.item.Activate(activationData);
            }
            item = inventory.Find(s["gadget_2_uid"].ToString());
            if (item != null)
            {
                EquipSlot(gadget2Slot, item, false);
                bool activated = s.GetValue("gadget_2_activated", false);
                if (activated) gadget2Slot.item.Activate(activationData);
            }
            item = inventory.Find(s["gadget_3_uid"].ToString());
            if (item != null)
            {
                EquipSlot(gadget3Slot, item, false);
                bool activated = s.GetValue("gadget_3_activated", false);
                if (activated) gadget3Slot.item.Activate(activationData);
            }

            item = inventory.Find(s["bag_1_uid"].ToString());
            if (item != null) EquipSlot(bag1Slot, item, false);
            item = inventory.Find(s["bag_2_uid"].ToString());
            if (item != null) EquipSlot(bag2Slot, item, false);
            item = inventory.Find(s["bag_3_uid"].ToString());
            if (item != null) EquipSlot(bag3Slot, item, false);

            return true;
        }

        /// <summary>
        /// Weapon and flashlight models follow the player's visibility.
        /// </summary>
        protected override void SetVisible(bool v)
        {
            base.SetVisible(v);
            UpdateSlotsVisibility();
        }

        /// <summary>
        /// Enables or disables the whole GameObject; OnEnable restores weapon and animator on
        /// re-enable.
        /// </summary>
        public void SetEnabled(bool v)
        {
            gameObject.SetActive(v);
        }

        // Updates the visibility of all renderers except { default } re-enable them
        public override void UpdateVisible()
        {
            // Only isInEntity decides here: every renderer is hidden inside an entity and shown
            // otherwise.
            bool visible = !isInEntity;
            for (int i = 0; i < m_pRenderers.Count; ++i)
            {
                m_pRenderers[i].enabled = visible;
            }
        }

        /// <summary>
        /// Only the active weapon's model is shown, and nothing while hidden or inside an entity.
        /// Example: weapon 2 active and the player visible gives weapon 1 hidden and weapon 2
        /// shown; no active weapon hides both.
        /// </summary>
        protected virtual void UpdateSlotsVisibility()
        {
            bool enable = !isInEntity && visible;
            bool weaponsEnable = enable && activeWeapon != null;
            if (weapon1Slot.isEquiped)
            {
                weapon1Slot.item.visible = weaponsEnable && activeWeapon == weapon1Slot;

            }
            if (weapon2Slot.isEquiped)
            {
                weapon2Slot.item.visible = weaponsEnable && activeWeapon == weapon2Slot;
            }
            if (m_pFlashlight != null)
            {
                m_pFlashlight.flashlight.visible = enable;
            }
        }

        /// <summary>
        /// Drops the aim target: releases the link held since UpdateAim chose it and announces
        /// null.
        /// </summary>
        public void FinishAim()
        {
            if (m_pAimTarget != null)
            {
                ReleaseLink(m_pAimTarget);
                m_pAimTarget = null;
                EmitSignal(ON_CHANGE_AIM_TARGET, new Value(null));
            }
        }

        /// <summary>
        /// Returns WEAPON_NO_WEAPON when unarmed, WEAPON_THROW for throwables, and otherwise the
        /// weapon data's weaponType.
        /// </summary>
        private int GetActiveWeaponType()
        {
            if (activeWeapon != null)
            {
                if (activeWeapon.isThrowable) return Types.WEAPON_THROW;
                WeaponItemData weaponData = activeWeapon.itemData as WeaponItemData;
                return weaponData.weaponType;
            }
            return Types.WEAPON_NO_WEAPON;
        }

        public List<CraftingRecipe> GetCraftingRecipes()
        {
            return playerData.GetCraftingRecipes();
        }

        public bool GetCraftingData(CraftingRecipe recipe, out CraftingData data)
        {
            return playerData.GetCraftingData(recipe, out data);
        }

        /// <summary>
        /// The drop sound plays only when the base drop succeeded.
        /// </summary>
        public override bool DropItem(InventoryItem item)
        {
            if (base.DropItem(item))
            {
                if (m_pDropItemSound != null)
                {
                    AudioManager.PlayEffect(m_pDropItemSound);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Items used on a target do not take effect at once: a phantom of their on-use entity is
        /// spawned, parented to the player, tinted blue, and the player enters UseObject/Item.
        /// UpdateHoverAction then moves it with the cursor and consumes one unit on confirm. Other
        /// items go to Chr.UseItem. Any placement already in progress is ended first.
        /// </summary>
        public override bool UseItem(InventoryItem item)
        {
            FinishUseObject();
            UsableItemData usableItem = item.usableItem;
            if (usableItem != null && usableItem.usageType == UsageType.OnTarget)
            {
                // Use item off target logic
                m_pActionActor = ObjectTools.SpawnBaseEntity(usableItem.CreateOnUseData(), Vector3.zero, Quaternion.identity, null) as Entity;
                if (m_pActionActor != null)
                {
                    m_pActionItem = item;
                    m_pActionActor.visible = true; // Debug
                    m_pActionActor.parent = transform;
                    m_pActionActor.SetPhantom(true);
                    m_pActionActor.phantomMaterial.color = Consts.PC_BLUE;
                    Tools.CreateLink(this, m_pActionActor);
                    actionTypeInternal = ActionType.UseObject;
                    m_pUseObjectType = UseObjectType.Item;
                    EmitSignal(ON_SET_UP_OBJECT, new Value((object)(int)m_pUseObjectType), new Value(m_pActionActor));
                    return true;
                }
            }
            return base.UseItem(item);
        }

        /// <summary>
        /// Throws the active throwable from the right-hand pivot toward m_pThrowCoord with a
        /// gamepad or the cursor point with a mouse. ChrTools.CanThrow checks the arc against the
        /// angle limit and fills throwData; when it fails, nothing is thrown.
        /// </summary>
        public bool ThrowItem()
        {
            if (activeWeapon != null && activeWeapon.isThrowable)
            {
                InventoryItem item = activeWeapon.inventoryItem;
                Vector3 throwFrom = m_handsPivots[1].position;
                ThrowData throwData;
                if (ChrTools.CanThrow(this, item.info, throwFrom, 
                    Control.isJoystick ? m_pThrowCoord : m_pCursorWorldPos, 
                    isInBuilding ? Consts.C_THROW_BUILDING_ANGLE : Player.C_MAX_UPPER_BODY_ANGLE, Consts.LM_THROW, out throwData))
                {
                    bool destroyed = false;
                    // Separately stored items leave the inventory whole; stacked items lose one
                    // unit through Inventory.Subtract, whose result supplies the data for the
                    // thrown entity.
                    if (item.storedSeparately)
                    {
                        destroyed = item.inventory.Remove(item);
                    }
                    else
                    {
                        item = Inventory.Subtract(item, 1);
                        destroyed = item != null;
                    }
                    if (destroyed)
                    {
                        // The player's own capsule is listed in ignoreColliders on the throw data.
                        throwData.ignoreColliders = new List<Collider>() { m_pCapsuleCollider };
                        Item entity = Item.Throw(item.data, throwData);
                        if (entity != null && m_pThrowSound != null)
                        {
                            AudioManager.PlayEffect(m_pThrowSound, center);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Two pickup paths: an Item entity adds its own inventory item; any other entity is turned
        /// into item data through CreateOnUseData. On success either path clears the aim target if
        /// it was this entity, despawns it, plays the pickup sound and shows a message; when the
        /// inventory refuses, a warning is shown and false returned.
        /// </summary>
        public override bool PickupEntity(Entity entity)
        {
            if (entity == null || !entity.canPickup) return false;

            Item item = entity as Item;
            if (item != null)
            {
                InventoryItem addedItem = inventory.Add(item.inventoryItem, true);
                if (addedItem != null)
                {
                    if (item == m_pAimTarget) FinishAim();
                    Item.Despawn(item);
                    if (m_pPickupSound != null)
                    {
                        AudioManager.PlayEffect(m_pPickupSound);
                    }
                    // Quantity suffix only for stacks: 5 units show "name x5"; a single unit or a
                    // separately stored item shows just the name.
                    SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.picked_up"), addedItem.name + ((addedItem.storedSeparately || addedItem.quantity == 1) ? "" : " x" + addedItem.quantity)) );
                    return true;
                }
            }
            else
            {
                ItemData itemData = entity.entityData.CreateOnUseData() as ItemData;
                if (itemData != null)
                {
                    InventoryItem addedItem = inventory.Add(itemData, true);
                    if (addedItem != null)
                    {
                        if(entity == m_pAimTarget) FinishAim();

                        ObjectTools.DespawnBaseEntity(entity);
                        if (m_pPickupSound != null)
                        {
                            AudioManager.PlayEffect(m_pPickupSound);
                        }
                        SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.picked_up"), addedItem.name + ((addedItem.storedSeparately || addedItem.quantity == 1) ? "" : " x" + addedItem.quantity)));
                        return true;
                    }
                }
            }
            SceneUIManager.ShowMessage(string.Format(Tr.T("ui.message.cant_pick_up"), entity.name), LogType.Warning);
            return false;
        }

        /// <summary>
        /// Refuses outright when the inventory is overloaded. On success all extracted resources
        /// are added at once; unlimited sources leave the remaining quantity out of the message.
        /// </summary>
        public bool ExtractResource(ExtractResourceData data)
        {
            if (isOverload)
            {
                SceneManager.instance.LogError(this, Tr.T("player.inventory_full"));
                return false;
            }
            ExtractResourceResult result = ObjectTools.ExtractResources(data);
            if (result.success)
            {
                List<ItemData> items = result.resources;
                // A successful result is expected to hold at least one resource; its first entry
                // names the message and gives the fish count.
                ItemData resource = items[0];
                inventory.AddImmediately(result.resources);
                if(SceneManager.instance != null)
                {
                    if(data.resourceSource.isUnlimited)
                    {
                        SceneManager.instance.LogInfo(this, string.Format(Tr.T("player.resource_gathered_unlim"), resource.name, resource.quantity));
                    }
                    else
                    {
                        SceneManager.instance.LogInfo(this, string.Format(Tr.T("player.resource_gathered"), resource.name, resource.quantity, data.resourceSource.resourceQuantity));
                    }
                }
                // Steamworks fishing stats - THIS IS ONLY WHERE THE RELATED FISHING ACTION HAPPENS
                if( data.tool != null && data.tool.toolClass == Types.TOOL_CLASS_FISH)
                {
                    if (SteamworksManager.statsValid)
                    {
                        SteamworksManager.stats.AddFishesCatched(resource.quantity);
                    }
                }
            }
            else if (SceneManager.instance != null)
            {
                SceneManager.instance.LogError(this, result.message);
            }
            return result.success;
        }

        /// <summary>
        /// Leaves the current entity. For a vehicle the exit point comes from the vehicle and, if
        /// it finds none, the player stays inside; other entities put the player back where it
        /// stood on entry and end listening mode. Collider and physics are turned back on, the link
        /// and saved uid cleared, and ON_CHANGE_PARENT_ENTITY fires with false and the entity left.
        /// </summary>
        private void FromEntity()
        {
            if (!isInEntity) return;

            // Any action in progress ends before the player is moved.
            FinishAction();

            Vector3 pos = position;
            switch (m_pParentEntity.type)
            {
                case Types.ENTITY_VEHICLE:
                    if (!m_pVehicle.FindOutPosition(out pos))
                    {
                        return;
                    }
                    m_pVehicle.Activate(false);
                    m_pVehicle = null;
                    break;
                default:
                    pos = m_pBeforeEntityPosition;
                    m_pHearing = false;
                    break;
            }

            parent = null;
            position = pos;
            m_pCapsuleCollider.enabled = true;
            m_pRigidbody.isKinematic = false;

            // Kept in a local so the signal can still name the entity after the field is cleared.
            Entity last = m_pParentEntity;
            Tools.DestroyLink(this, m_pParentEntity);
            m_pParentEntity = null;
            playerData.parentEntityUid = string.Empty;
            SetVisible(true);

            EmitSignal(ON_CHANGE_PARENT_ENTITY, false, new Value(last));
        }

        /// <summary>
        /// Enters an entity that allows hiding: control state and actions reset, the aim target is
        /// dropped, the uid is saved in PlayerData so Start can restore it after loading, and the
        /// entry position is remembered. The player is then parented at the entity's center with
        /// collider off, rigidbody kinematic, renderers hidden and noise at zero.
        /// </summary>
        public void ToEntity(Entity entity)
        {
            if (entity == null || !entity.canHide) return;

            ResetControl();
            FinishAction();
            if (m_pAimTarget != null)
            {
                m_pAimTarget = null;
                EmitSignal(ON_CHANGE_AIM_TARGET, new Value(null));
            }
            m_pParentEntity = entity;
            playerData.parentEntityUid = entity.uid;
            Tools.CreateLink(this, m_pParentEntity);
            m_pBeforeEntityPosition = position;

            switch (m_pParentEntity.type)
            {
                // Vehicles are activated here and deactivated in FromEntity; entering one is also
                // reported to the stats service when its stats are valid.
                case Types.ENTITY_VEHICLE:
                    if(SteamworksManager.statsValid)
                    {
                        SteamworksManager.stats.EnterACar();
                    }
                    m_pVehicle = m_pParentEntity as Vehicle;
                    m_pVehicle.Activate(true);
                    break;
                default:
                    break;
            }

            parent = m_pParentEntity.transform;
            position = m_pParentEntity.center;
            m_upperBody.localRotation = Quaternion.identity;
            m_pCapsuleCollider.enabled = false;
            m_pRigidbody.isKinematic = true;

            SetVisible(false);

            m_pNoise = 0f;

            EmitSignal(ON_CHANGE_PARENT_ENTITY, true, new Value(m_pParentEntity));
        }

        /// <summary>
        /// Clears movement input and stance (crouch, run, listening), aligns facing with the
        /// transform, and pushes the neutral state to the animator at once.
        /// </summary>
        protected void ResetControl()
        {
            m_pRealBodyDirection = m_pTransform.forward;
            m_pCurrentForward = m_pRealBodyDirection.normalized;
            m_pCurrentRight = (Consts.Q_RIGHT * m_pCurrentForward).normalized;
            m_pMoveDirection = Vector3.zero;
            m_pLastStepLeg = -1;
            m_pHasDirectionInput = false;
            m_pIsCrouching = false;
            m_pIsRunning = false;
            m_pHearing = false;

            UpdateAnimation();
        }

        /// <summary>
        /// Swaps the active weapon slot. The old weapon loses its reload signal handlers, state and
        /// owner; the new one gets owner and handlers and, unless immediately is set, a switch
        /// sound chosen by weapon class. The stance layer is recomputed; with immediately the
        /// weights change at once, otherwise the equip curve sets them in UpdateAnimation. An empty
        /// slot counts as null.
        /// </summary>
        protected void ActivateWeapon(InventorySlot weapon, bool immediately = false)
        {
            if (weapon != null && !weapon.isEquiped) weapon = null;

            if (activeWeapon != null && activeWeapon.weapon != null)
            {
                // An attack-layer animation still running (any state but Empty) is cancelled
                // before the weapon changes.
                if (m_pLastAttackLayerAnimHash != _asEmpty)
                {
                    CancelAnimAction(false);
                }
                activeWeapon.weapon.DisconnectSignal(WeaponItem.ON_WEAPON_RELOADED, this);
                activeWeapon.weapon.DisconnectSignal(WeaponItem.ON_WEAPON_START_RELOAD, this);
                activeWeapon.weapon.Reset();
                activeWeapon.weapon.owner = null;
            }

            activeWeapon = weapon;

            if (activeWeapon != null && activeWeapon.weapon != null)
            {
                activeWeapon.weapon.owner = this;
                activeWeapon.weapon.ConnectSignal(WeaponItem.ON_WEAPON_RELOADED, this, OnWeaponReloaded);
                activeWeapon.weapon.ConnectSignal(WeaponItem.ON_WEAPON_START_RELOAD, this, OnWeaponStartReload);
                if (!immediately)
                {
                    switch (activeWeapon.weapon.weaponClass)
                    {
                        case Types.WEAPON_CLASS_MELEE:
                            if (m_pSwitchWeaponMelee != null)
                            {
                                AudioManager.PlayEffect(m_pSwitchWeaponMelee);
                            }
                            break;
                        case Types.WEAPON_CLASS_TECH:
                            if (m_pSwitchWeaponTech != null)
                            {
                                AudioManager.PlayEffect(m_pSwitchWeaponTech);
                            }
                            break;
                        case Types.WEAPON_CLASS_FIREARM:
                            if (m_pSwitchWeaponFirearm != null)
                            {
                                AudioManager.PlayEffect(m_pSwitchWeaponFirearm);
                            }
                            break;
                        default:
                            if (m_pSwitchWeapon != null)
                            {
                                AudioManager.PlayEffect(m_pSwitchWeapon);
                            }
                            break;
                    }
                }
            }

            int lastLayer = m_pCurrentLayer;
            m_pCurrentLayer = GetLayerByWeapon(weapon);

            if (immediately)
            {
                // Only the previous stance layer is zeroed, and only when it is a real layer above
                // 0.
                if (lastLayer > 0 && lastLayer != m_pCurrentLayer)
                {
                    m_animator.SetLayerWeight(lastLayer, 0.0f);
                }
                m_animator.SetLayerWeight(m_pCurrentLayer, 1.0f);
            }

            // Recoil parameters are computed only for the pistol and rifle stances.
            if (m_pCurrentLayer == AL_RIFLE || m_pCurrentLayer == AL_PISTOL)
            {
                if (activeWeapon != null && activeWeapon.weapon != null)
                {
                    CalculateWeaponIK();
                }
            }
        }

        /// <summary>
        /// Sets the active use-item slot; an empty slot counts as none.
        /// </summary>
        public void ActivateItemImmediately(InventorySlot item)
        {
            if (item != null && !item.isEquiped) item = null;

            activeItem = item;
        }

        /// <summary>
        /// Detaches a weapon this player owns without touching the active slot or layers; empty
        /// slots and weapons owned by someone else are ignored.
        /// </summary>
        public void DeactivateWeaponImmediately(InventorySlot weaponSlot)
        {
            if (weaponSlot == null 
                || weaponSlot.weapon == null || weaponSlot.weapon.owner != this) return;

            weaponSlot.weapon.DisconnectSignal(WeaponItem.ON_WEAPON_RELOADED, this);
            weaponSlot.weapon.DisconnectSignal(WeaponItem.ON_WEAPON_START_RELOAD, this);
            weaponSlot.weapon.Reset();
            weaponSlot.weapon.owner = null;
        }

        public bool EquipWeapon(InventorySlot slot, InventoryItem weapon)
        {
            return EquipWeapon(slot, weapon, true, false);
        }

        /// <summary>
        /// isActive is read before any slot change, so re-equipping the active slot activates the
        /// new weapon at once. A weapon sitting in another slot is unequipped there first, keeping
        /// one item out of two slots. Equipped weapons attach to the right-hand pivot, pistols with
        /// C_PISTOL_PIVOT_ANGLE. Clearing the active slot falls back to unarmed.
        /// </summary>
        public bool EquipWeapon(InventorySlot slot, InventoryItem weapon, bool signal, bool activate)
        {
            if (weapon != null)
            {
                bool isActive = playerData.activeWeapon == slot;
                if (!slot.CanEquip(weapon))
                {
                    return false;
                }
                if (weapon.isEquiped && weapon.slot != slot)
                {
                    EquipItem(weapon.slot, null, signal);
                }
                if (EquipItem(slot, weapon, signal))
                {
                    ItemTools.AttachTo(m_handsPivots[1], slot.item, Vector3.zero,
                        weapon.type == Types.ITEM_WEAPON && weapon.subType == Types.WEAPON_PISTOLET ? C_PISTOL_PIVOT_ANGLE : Quaternion.identity);
                    if (activate || isActive)
                    {
                        ActivateWeapon(slot, true);
                    }
                }
            }
            else
            {
                EquipItem(slot, null, signal);
                if (activeWeapon == slot)
                {
                    ActivateWeapon(null, true);
                }
            }
            UpdateSlotsVisibility();
            return true;
        }

        /// <summary>
        /// Recharge current equiped flashlight by inventory battery count.
        /// </summary>
        /// <returns>Returns if recharge was successfull or not.</returns>
        public bool RechargeFlashlight()
        {
            return RechargeFlashlight(null, 1);
        }

        /// <summary>
        /// Recharge current equiped flashlight.
        /// </summary>
        /// <param name="energy">Battery to consume (null to find by inventory).</param>
        /// <param name="quantity">Battery quantity to consume - if given energy is null.</param>
        /// <returns>Returns if recharge was successfull or not.</returns>
        public bool RechargeFlashlight(InventoryItem energy, int quantity)
        {
            // Works only with an equipped flashlight. With energy null, ItemTools.RechargeItem
            // finds the energy in the inventory for the given quantity; otherwise the given item
            // is used. The result message is logged as info on success and as an error otherwise.
            if (m_pFlashlight != null && m_pFlashlight.isEquiped)
            {
                RechargeResult result;
                if (energy == null)
                {
                    result = ItemTools.RechargeItem(m_pFlashlight.inventoryItem, quantity);
                }
                else
                {
                    result = ItemTools.RechargeItem(m_pFlashlight.inventoryItem, energy, quantity);
                }
                if(SceneManager.instance != null)
                {
                    if (result.success)
                    {
                        SceneManager.instance.LogInfo(this, result.message);
                    }
                    else
                    {
                        SceneManager.instance.LogError(this, result.message);
                    }
                }
                return result.success;
            }
            return false;
        }

        /// <summary>
        /// Only one flashlight is tracked: the previous flashlight slot is emptied before the new
        /// one is equipped and attached to the flashlight pivot. A press-and-hold on the flashlight
        /// key is cancelled with ON_ACTION_CANCELED and its timer reset.
        /// </summary>
        private void EquipFlashlight(InventorySlot slot, InventoryItem flashlight, bool signal)
        {
            if (m_pFlashlight != null)
            {
                EquipItem(m_pFlashlight, null, signal);
            }
            if (flashlight != null)
            {
                if (EquipItem(slot, flashlight, signal))
                {
                    ItemTools.AttachTo(m_flashligthPivot, slot.item, Vector3.zero, Quaternion.identity);
                    m_pFlashlight = slot;
                }
            }
            else
            {
                m_pFlashlight = null;
            }

            if (m_pFlashlightAlternativeUse)
            {
                EmitSignal(ON_ACTION_CANCELED, C_ACTION_FLASHLIGHT);
            }
            m_pFlashlightAlternativeUse = false;
            m_pFlashlightTime = 0f;
        }

        public bool EquipGadget(InventorySlot slot, InventoryItem gadget)
        {
            return EquipGadget(slot, gadget, true);
        }

        /// <summary>
        /// Flashlight gadgets go through EquipFlashlight so m_pFlashlight follows them; other
        /// gadgets equip directly. Emptying the flashlight's slot also clears m_pFlashlight.
        /// ON_CHANGE_GADGET fires when signal is set.
        /// </summary>
        public bool EquipGadget(InventorySlot slot, InventoryItem gadget, bool signal)
        {
            if (gadget != null)
            {
                // Check if item can slots fits the equip
                if (!slot.CanEquip(gadget)) return false;

                GadgetItemInfo itemInfo = gadget.info as GadgetItemInfo;
                if (itemInfo.gadgetType == Types.GADGET_FLASHLIGHT)
                {
                    EquipFlashlight(slot, gadget, signal);
                }
                else
                {
                    EquipItem(slot, gadget, signal);
                }
            }
            else
            {
                EquipItem(slot, null, signal);
                if (slot == m_pFlashlight)
                {
                    EquipFlashlight(m_pFlashlight, null, signal);
                }
            }
            if (signal)
            {
                EmitSignal(ON_CHANGE_GADGET);
            }
            return true;
        }

        public bool EquipBag(InventorySlot slot, InventoryItem bag)
        {
            return EquipBag(slot, bag, true);
        }

        /// <summary>
        /// A bag already in another slot is unequipped there first; the new one attaches to the
        /// player's root transform.
        /// </summary>
        public bool EquipBag(InventorySlot slot, InventoryItem bag, bool signal)
        {
            if (bag != null)
            {
                // Check if item can slots fits the equip
                if (!slot.CanEquip(bag)) return false;

                if (bag.slot != null && bag.slot != slot)
                {
                    EquipItem(bag.slot, null, signal);
                }
                if (EquipItem(slot, bag, signal))
                {
                    ItemTools.AttachTo(m_pTransform, slot.item, Vector3.zero, Quaternion.identity);
                }
            }
            else
            {
                EquipItem(slot, null, signal);
            }
            return true;
        }

        public bool EquipUseItem(InventorySlot slot, InventoryItem item)
        {
            return EquipUseItem(slot, item, true);
        }

        /// <summary>
        /// Any placement in progress ends first. The item leaves any other slot, attaches to the
        /// root transform, and ON_CHANGE_USE_ITEM fires when signal is set.
        /// </summary>
        public bool EquipUseItem(InventorySlot slot, InventoryItem item, bool signal)
        {
            // Check if actually actorArea equiping a object with the hands
            if (actionTypeInternal == ActionType.UseObject)
            {
                FinishUseObject();
            }
            if (item != null)
            {
                // Check if item can slots fits the equip
                if (!slot.CanEquip(item)) return false;

                if (item.slot != null && item.slot != slot)
                {
                    EquipItem(item.slot, null, signal);
                }
                if (item == null && activeItem == slot)
                {
                    ActivateItemImmediately(null);
                }
                if (EquipItem(slot, item, signal))
                {
                    ItemTools.AttachTo(m_pTransform, slot.item, Vector3.zero, Quaternion.identity);
                }
            }
            else
            {
                EquipItem(slot, null, signal);
            }
            if (signal)
            {
                EmitSignal(ON_CHANGE_USE_ITEM);
            }
            return true;
        }

        public bool EquipArmor(InventorySlot slot, InventoryItem armor)
        {
            return EquipArmor(slot, armor, true);
        }

        /// <summary>
        /// Armor in another slot is unequipped there first; the new piece attaches to the root
        /// transform.
        /// </summary>
        public bool EquipArmor(InventorySlot slot, InventoryItem armor, bool signal)
        {
            if (armor != null)
            {
                // Check if item can slots fits the equip
                if (!slot.CanEquip(armor)) return false;

                if (armor.slot != null && armor.slot != slot)
                {
                    EquipItem(armor.slot, null, signal);
                }

                if (EquipItem(slot, armor, signal))
                {
                    ItemTools.AttachTo(m_pTransform, slot.item, Vector3.zero, Quaternion.identity);
                }
            }
            else
            {
                EquipItem(slot, null, signal);
            }
            return true;
        }

        /// <summary>
        /// Slot step shared by the Equip* methods: empties the slot, adds an item from another
        /// inventory into this one and uses the item AddImmediately returns, spawns its scene Item
        /// and binds both to the slot, then re-initialises the highlight. With signal, entity data
        /// is told the new content, null for unequip. Returns false for a null slot or when
        /// slot.Equip refuses.
        /// </summary>
        protected override bool EquipItem(InventorySlot slot, InventoryItem inventoryItem, bool signal)
        {
            if (slot == null) return false;

            if (slot.inventoryItem != null)
            {
                slot.Unequip();
            }

            if (inventoryItem != null)
            {
                if (inventory != inventoryItem.inventory)
                {
                    inventoryItem = inventory.AddImmediately(inventoryItem, true);
                }

                Item item;
                item = Item.Spawn(inventoryItem, null);

                if (!slot.Equip(inventoryItem, item))
                {
                    return false;
                }
            }
            m_highlightObject.Reinit();

            if (signal)
            {
                entityData.OnEquipInventorySlot(slot, inventoryItem);
            }
            return true;
        }

        /// <summary>
        /// Routes a slot to its Equip* method by identity after CanEquip; weapons are equipped
        /// without activation unless their slot is already active. Slots not listed go to
        /// Chr.EquipSlot.
        /// </summary>
        public override bool EquipSlot(InventorySlot slot, InventoryItem item, bool signal)
        {
            if (!slot.CanEquip(item)) return false;

            if (slot == weapon1Slot || slot == weapon2Slot)
            {
                return EquipWeapon(slot, item, signal, false);
            }
            if (slot == gadget1Slot || slot == gadget2Slot || slot == gadget3Slot)
            {
                return EquipGadget(slot, item, signal);
            }
            if (slot == armorHeadSlot || slot == armorBodySlot)
            {
                return EquipArmor(slot, item, signal);
            }
            if (slot == bag1Slot || slot == bag2Slot || slot == bag3Slot)
            {
                return EquipBag(slot, item, signal);
            }
            if (slot == item1Slot || slot == item2Slot)
            {
                return EquipUseItem(slot, item, signal);
            }
            return base.EquipSlot(slot, item, signal);
        }

        private void DoVehicleAction()
        {
            // Verify shortcut first, if there is none, use the default coded shortcuts.
            VehicleAction action = VehicleAction.None;
            // Nothing is handled while a full-screen menu is open; otherwise the first pressed
            // input in the chain wins, so getting out beats the engine and the engine beats the
            // lights.
            if (SceneUIManager.state != UIState.FullScreenMenu)
            {
                action = Control.actionDown ? VehicleAction.GetOut :
                     Control.vehicleEngine ? VehicleAction.EngineToggle :
                     Control.flashlightDown ? VehicleAction.LightsToggle :
                     VehicleAction.None;
            }

            switch (action)
            {
                case VehicleAction.GetOut:
                    FromEntity();
                    break;

                case VehicleAction.EngineToggle:
                    m_pVehicle.EngineToggle();
                    break;

                case VehicleAction.LightsToggle:
                    m_pVehicle.ToggleHeadlights();
                    break;
            }
        }

        /// <summary>
        /// In a non-vehicle entity the only input is action down, which leaves it.
        /// </summary>
        private void DoEntityAction()
        {
            Action action = Action.None;
            if (SceneUIManager.state != UIState.FullScreenMenu)
            {
                action = Control.actionDown ? Action.Use : Action.None;
            }

            if (action == Action.Use)
            {
                FromEntity();
            }
        }

        /// <summary>
        /// Enters the Throw action with the arc visible, ending any placement first.
        /// UpdateAttackAction fills the arc while fire is held and throws on release.
        /// </summary>
        private bool BeginThrowItem()
        {
            if (activeWeapon != null && activeWeapon.isThrowable)
            {
                FinishUseObject();
                actionTypeInternal = ActionType.Throw;
                m_pTrajectoryRenderer.enabled = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the arc and returns to Idle; ignored unless the action is Throw.
        /// </summary>
        public void FinishThrowItem()
        {
            if (actionTypeInternal != ActionType.Throw) return;

            m_pActionTrajectory = null;
            m_pTrajectoryRenderer.SetVertexCount(0);
            m_pTrajectoryRenderer.enabled = false;
            actionTypeInternal = ActionType.Idle;
        }

        /// <summary>
        /// Starts a build placement; refused with a message when there is no current scene or it is
        /// temporary. The construction's object is spawned as a blue phantom child of the player,
        /// the construction is remembered for the confirm step, and UseObject/Build is announced
        /// with ON_SET_UP_OBJECT.
        /// </summary>
        public bool BuildObject(ConstructionData data)
        {
            FinishUseObject();
            if (WorldData.instance.currentScene == null || WorldData.instance.currentScene.sceneType == WorldMapElementType.Temporary)
            {
                SceneUIManager.ShowMessage(Tr.T("player.cant_build"), LogType.Error);
                return false;
            }
            UnderConstructionObjectInfo info = data.construction.objectInfo;
            m_pActionActor = ObjectTools.SpawnBaseEntity(info, Vector3.zero, Quaternion.identity, null) as Entity;
            if (m_pActionActor == null) return false;

            m_pConstructionData = data;
            m_pActionItem = null;
            m_pActionActor.visible = true; // Debug
            m_pActionActor.parent = transform;
            m_pActionActor.SetPhantom(true);
            m_pActionActor.phantomMaterial.color = Consts.PC_BLUE;
            Tools.CreateLink(this, m_pActionActor);
            actionTypeInternal = ActionType.UseObject;
            m_pUseObjectType = UseObjectType.Build;
            EmitSignal(ON_SET_UP_OBJECT, new Value((object)(int)m_pUseObjectType), new Value(m_pActionActor));
            return true;
        }

        public void UpdateSignal()
        {
            EmitSignal(ON_UPDATE);
        }

        /// <summary>
        /// The player survives scene loads, so the remembered ground point belongs to the old
        /// scene; the -500 value makes InfinityFallCheck use spawn points instead.
        /// </summary>
        private Value OnLoadSceneCompleted(CoreObject sender, int signalType, params Value[] optional)
        {
            m_pLastGroundPos = new Vector3(0, -500, 0);
            return true;
        }

        /// <summary>
        /// Forwards the active weapon's reload start to player listeners.
        /// </summary>
        private Value OnWeaponStartReload(CoreObject sender, int type, params Value[] data)
        {
            EmitSignal(ON_WEAPON_START_RELOAD);
            return true;
        }
        
        private Value OnWeaponReloaded(CoreObject sender, int type, params Value[] data)
        {
            // Ends the reload animation only if it is still the last attack-layer state.
            if (m_pLastAttackLayerAnimHash == _asReloading)
            {
                CancelAnimAction(false);
            }
            EmitSignal(ON_WEAPON_RELOADED);
            return true;
        }
        
        /// <summary>
        /// Applies damage to PlayerData, splats decals for direct and bullet hits outside vehicles,
        /// registers hits carrying a temperature bonus as a temperature source, emits ON_HIT and
        /// keeps the hit for OnDie. Hits on a dead player are ignored.
        /// </summary>
        public override void OnHit(HitData hit)
        {
            if (hit == null || isDead) return;

            playerData.ReceiveDamage(hit.damageData);
            
            if (!isInVehicle)
            {
                if (hit.type == HitType.Direct || hit.type == HitType.Bullet)
                {
                    DecalManager.Splat(this, hit);
                }
            }

            if (hit.damageData.temperatureBonus > 0f)
            {
                playerData.SetTemperatureSource(hit);
            }

            EmitSignal(ON_HIT, new Value(hit));
            m_pLastHit = hit;
        }

        /// <summary>
        /// Runs before the base removal, so each removed item is first deactivated if active and
        /// then unequipped from the slot holding it. The else-if chain unequips at most one slot
        /// per item.
        /// </summary>
        public override void OnRemoveInventoryItems(List<InventoryItem> items)
        {
            for (int i = 0; i < items.Count; ++i)
            {
                if (activeWeapon != null && items[i] == activeWeapon.inventoryItem)
                {
                    ActivateWeapon(null, true);
                }
                else if (activeItem != null && items[i] == activeItem.inventoryItem)
                {
                    ActivateItemImmediately(null);
                }

                if (items[i] == weapon1Slot.inventoryItem)
                {
                    EquipSlot(weapon1Slot, null);
                }
                else if (items[i] == weapon2Slot.inventoryItem)
                {
                    EquipSlot(weapon2Slot, null);
                }
                else if (m_pFlashlight != null && items[i] == m_pFlashlight.inventoryItem)
                {
                    EquipSlot(m_pFlashlight, null);
                }
                else if (item1Slot != null && items[i] == item1Slot.inventoryItem)
                {
                    EquipSlot(item1Slot, null);
                }
                else if (item2Slot != null && items[i] == item2Slot.inventoryItem)
                {
                    EquipSlot(item2Slot, null);
                }
                else if (bag1Slot != null && items[i] == bag1Slot.inventoryItem)
                {
                    EquipSlot(bag1Slot, null);
                }
                else if (bag2Slot != null && items[i] == bag2Slot.inventoryItem)
                {
                    EquipSlot(bag2Slot, null);
                }
                else if (bag3Slot != null && items[i] == bag3Slot.inventoryItem)
                {
                    EquipSlot(bag3Slot, null);
                }
                else if (armorBodySlot != null && items[i] == armorBodySlot.inventoryItem)
                {
                    EquipSlot(armorBodySlot, null);
                }
                else if (armorHeadSlot != null && items[i] == armorHeadSlot.inventoryItem)
                {
                    EquipSlot(armorHeadSlot, null);
                }
            }
            base.OnRemoveInventoryItems(items);
        }

        /// <summary>
        /// Any updated note item is recorded in WorldData with the current game time.
        /// </summary>
        public override void OnUpdateInventoryItems(List<InventoryItem> items)
        {
            base.OnUpdateInventoryItems(items);
            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].type == Types.ITEM_NOTE)
                {
                    WorldData.instance.SetNote((items[i].info as NoteItemInfo).noteId, WeatherManager.gameTime, (ValueDictionary)null);
                }
            }
        }

        public override void OnFootStep(int leg)
        {
            if (!m_pHasDirectionInput || isDead) return;

            float moveNoiseValue;
            if (m_pIsCrouching) moveNoiseValue = moveNoise.x;
            if (m_pIsRunning) moveNoiseValue = moveNoise.z;
            else moveNoiseValue = moveNoise.y;
            if (isInBuilding) moveNoiseValue *= Tools.CalcAverageBuildingMoveNoise(activedFloors);

            // A repeated event for the same leg as last time makes no footstep; during a melee
            // attack the last leg is reset to -1, so the next event always plays.
            if (m_pLastStepLeg != leg)
            {
                FootStepManager.FootStep(this, leg, !isInBuilding, true);
            }

            if (isInMeleeAttack)
            {
                m_pLastStepLeg = -1;
            }
            else
            {
                m_pLastStepLeg = leg;
            }
        }
        
        /// <summary>
        /// After the base death logic, plays the chosen death state, drops weapon and item, ends
        /// actions and input, leaves the noise system and, after one second, hands over to
        /// SceneManager.StartDie.
        /// </summary>
        public override void OnDie()
        {
            base.OnDie();

            if(SteamworksManager.statsValid)
            {
                SteamworksManager.stats.OnGameStateChange( FSClientGameState.fsSignal_PlayerDead );
            }

            // Index into m_pASDeathList: crouching gives 0; a bullet whose direction points along
            // the player's forward (dot ≥ 0) gives 5, otherwise 3 in the rifle stance or 6; a
            // non-bullet hit over 40 damage gives 2; lighter hits give 1 or 4 by the sign of the
            // angle around the up axis; no recorded hit gives a random 1–6, as the int
            // Random.Range excludes 7.
            int dieActionId;
            if (m_pIsCrouching)
            {
                dieActionId = 0x00;
            }
            else if (m_pLastHit != null)
            {
                if (m_pLastHit.type == HitType.Bullet)
                {
                    if (Vector3.Dot(m_pCurrentForward, m_pLastHit.direction) >= 0)
                    {
                        dieActionId = 0x05;
                    }
                    else if (m_pCurrentLayer == AL_RIFLE)
                    {
                        dieActionId = 0x03;
                    }
                    else
                    {
                        dieActionId = 0x06;
                    }
                }
                else if (m_pLastHit.damageData.damage > 40f)
                {
                    dieActionId = 0x02;
                }
                else if (Tools.AngleAroundAxis(m_pCurrentForward, m_pLastHit.direction, Vector3.up) >= 0)
                {
                    dieActionId = 0x01;
                }
                else
                {
                    dieActionId = 0x04;
                }
            }
            else
            {
                dieActionId = UnityEngine.Random.Range(1, m_pASDeathList.Length);
            }
            m_animator.Play(m_pASDeathList[dieActionId], AL_DEATH);

            ActivateWeapon(null, true);
            ActivateItemImmediately(null);
            FinishAction();
            ResetControl();

            animActionType = C_ACT_DEATH;
            UpdateSlotsVisibility();

            NoiseManager.UnmanageNoise(this);
            
            Coroutine.StartCoroutineWithResult(this, UpdateDie());
        }

        /// <summary>
        /// Waits one second through Coroutine.WaitForRealSeconds before the scene's death handling
        /// starts.
        /// </summary>
        private IEnumerator UpdateDie()
        {
            yield return StartCoroutine(Coroutine.WaitForRealSeconds(1f));
            SceneManager.instance.StartDie();
        }

        /// <summary>
        /// Update player visual stats based on the player active conditions.
        /// </summary>
        private void UpdateFogOfWar()
        {
            // Vehicles widen vision: distance × 1.5 and near radius + 7, so 20 and 3 become 30 and
            // 10.
            m_pFogOfWar.viewDistance = isInVehicle ? visionDistance * 1.5f : visionDistance;
            m_pFogOfWar.viewAngle = visionAngle;
            m_pFogOfWar.nearViewRadius = isInVehicle ? visionNearRadius + 7f : visionNearRadius;
        }
        
        /// <summary>
        /// Update player in entity logic.
        /// </summary>
        protected void UpdateEntityControl()
        {
            // Inside a vehicle the player drives; inside anything else the player listens, turns
            // to face the cursor, and action leaves.
            if (m_pParentEntity.type == Types.ENTITY_VEHICLE)
            {
                UpdateVehicleControl();
            }
            else
            {
                m_pHearing = true; // Enable entity player detect environment audio

                // Update player look direction based on cursor position and the position of the player
                Vector3 playerDirection = (m_pCursorWorldPos - position).normalized;
                playerDirection.y = 0;

                // The body turns to the cursor only when it is more than 0.3 units away on the
                // ground (0.3² = 0.09); closer than that, the current forward is kept.
                if ((new Vector3(m_pCursorWorldPos.x, 0, m_pCursorWorldPos.z) -
                     new Vector3(position.x, 0, position.z)).sqrMagnitude > 0.09f)
                {
                    m_pRealBodyDirection = playerDirection;
                }
                else
                {
                    m_pRealBodyDirection = m_pTransform.forward;
                }

                m_pCurrentForward = m_pRealBodyDirection.normalized;
                m_pCurrentRight = (Consts.Q_RIGHT * m_pCurrentForward).normalized;

                DoEntityAction();
            }
        }

        /// <summary>
        /// Locks the player's facing to the vehicle and passes steering as a direction: right on x,
        /// forward (negated like on-foot input) on z.
        /// </summary>
        protected void UpdateVehicleControl()
        {
            m_pRealBodyDirection = m_pRealFaceDirection = m_pVehicle.transform.forward;
            m_pMoveDirection = Vector3.zero;

            float lr = Control.vehicleRight;
            float fb = -Control.vehicleForward;
            Vector3 direction = new Vector3(lr, 0, fb);
            
            var data = new MovementData();
            data.movementDirection = direction;
            m_pVehicle.UpdateControl(data);

            DoVehicleAction();
        }

        /// <summary>
        /// Chooses the object under the aim each frame. With a gamepad an AI auto-target is tried
        /// first; otherwise the cursor ray collects hits, keeps the first usable trigger within
        /// reach and scores its closest and sampled points against the body direction, keeping the
        /// lowest score with a clear line. The snow source may fill an empty result. When the
        /// choice changed, links move to the new target and ON_CHANGE_AIM_TARGET fires.
        /// </summary>
        private void UpdateAim()
        {
            // No aiming over UI windows, inside an entity or while placing an object; any current
            // target is released and Value.invalid announced.
            if (SceneUIManager.isMouseOverWindow ||
                isInEntity || 
                m_pActionActor != null)
            {
                if (m_pAimTarget != null)
                {
                    // At hover builder, remove aim target
                    Tools.DestroyLink(this, m_pAimTarget);
                    m_pAimTarget = null;
                    EmitSignal(ON_CHANGE_AIM_TARGET, Value.invalid);
                }
                return;
            }

            // Update target direction
            m_pTarget.SetDirectionTarget(m_pRealFaceDirection);

            // Remembered so the end of the method moves links and signals only on an actual
            // change.
            BaseObject lastAimTarget = m_pAimTarget;

            // Update aim target
            m_pAimTarget = null;

            if (!Control.isJoystick || !GetAITargetForGamepad())
            {
                // Convert the mouse 2d position into a ray
                m_pGenericRay = PlayerCamera.instance.camera.ScreenPointToRay(m_pCursorScreenPos);

                // If the casted ray is going through a building...
                if (isInBuilding &&
                    Physics.Raycast(m_pGenericRay, out m_pGenericHit, 30f, Consts.LM_RAYCAST_LAYER))
                {
                    // Cast a new ray from the floor hit point going through the last ray cursor position
                    m_pGenericRay = new Ray(m_pGenericHit.point + m_pGenericRay.direction * 0.001f, m_pGenericRay.direction);
                }

                Entity aimEntity = null;
                // Cast a actor casted from cursor 2d position
                RaycastHit[] hits = Physics.RaycastAll(m_pGenericRay, 30f, Consts.LM_RAYCAST_LAYER | Consts.LM_AIM);
                // Sized to all hits, but the loop stops at the first accepted trigger, so at most
                // one collider is scored below.
                Collider[] featuredObjects = new Collider[hits.Length];
                int featuredLength = 0;
                Trigger highlightEntityTrigger = null;

                if (hits.Length > 0)
                {
                    for (int i = 0; i < hits.Length; i++)
                    {
                        // Search for a actorArea on the found actors (made as priority for he trigger, since we need
                        // the fog of war valid colliders detection, can be the cause to segregate entities and triggers)
                        if(hits[i].collider.gameObject.layer == Consts.L_RAYCAST_LAYER) continue;

                        // Hits on the raycast layer and colliders without a Trigger are passed
                        // over.
                        highlightEntityTrigger = hits[i].collider.GetComponent<Trigger>();
                        if (highlightEntityTrigger == null) continue;

                        aimEntity = highlightEntityTrigger.relatedObject as Entity;
                        if (aimEntity == null)
                        {
                            aimEntity = hits[i].collider.GetComponent<Entity>();
                        }

                        if (highlightEntityTrigger != null && highlightEntityTrigger.canUse)
                        {
                            // Reach test against either the body center or the feet, using squared
                            // distance to the collider bounds; farther usable triggers are passed
                            // over.
                            if ((center - hits[i].collider.ClosestPointOnBounds(center)).sqrMagnitude > C_AIM_USE_RADIUS &&
                                (position - hits[i].collider.ClosestPointOnBounds(position)).sqrMagnitude > C_AIM_USE_RADIUS) continue;
                            
                            featuredObjects[featuredLength] = hits[i].collider;
                            featuredLength++;
                            break;
                        }
                    }
                }

                // When we are not on a builder, aiming a AI
                AI aim = aimEntity as AI;
                // An aimable AI under the cursor becomes the character's target even if it is not
                // chosen as the aim target.
                if (aim != null && aim.canAim)
                {
                    m_pTarget.SetTarget(aimEntity);
                }

                if (featuredLength > 0)
                {
                    float sectorValue, bestSectorValue, sectorScale;
                    // Half the fog-of-war view angle; the sample directions start at
                    // -halfFOVAngle.
                    float halfFOVAngle = m_pFogOfWar.viewAngle / 2;
                    sectorScale = 1f;
                    bestSectorValue = 1f;
                    Trigger aimEntityTrigger = null;

                    // The view angle is sampled in 5 directions at 3 distances. For a 90 degree
                    // view angle the directions are -45, -27, -9, 9 and 27 degrees (steps of 18).
                    // The distances are 1/3, 2/3 and 1 unit, because sectorScale is 1.
                    int samples = 3;
                    int samplesCount = 5;
                    float degreesOffset = m_pFogOfWar.viewAngle / samplesCount;
                    float distanceOffset = sectorScale / samples;

                    Vector3 closestPoint; Vector3 dir;
                    NPC npc;
                    for (int i = 0; i < featuredLength; i++)
                    {
                        highlightEntityTrigger = featuredObjects[i].GetComponent<Trigger>();

                        npc = highlightEntityTrigger.relatedObject as NPC;
                        if (npc == null)
                        {
                            npc = featuredObjects[i].GetComponent<NPC>();
                        }
                        if (npc != null && !npc.canHighlight) continue;

                        closestPoint = featuredObjects[i].ClosestPointOnBounds(center);
                        // A lower PointInSectorValue means a better fit. bestSectorValue starts at 1, so only
                        // candidates scoring 1 or less are accepted. A candidate hidden behind
                        // LM_PLAYER_AIM_OBSTACLES is skipped.
                        sectorValue = Tools.PointInSectorValue(center, closestPoint, m_pRealBodyDirection, sectorScale, C_MIN_AIM_TARGET_ANGLE);
                        if (sectorValue <= bestSectorValue &&
                            !Physics.Raycast(center, closestPoint - center, Vector3.Distance(closestPoint, center), Consts.LM_PLAYER_AIM_OBSTACLES))
                        {
                            bestSectorValue = sectorValue;
                            aimEntityTrigger = highlightEntityTrigger;
                        }
                        closestPoint = featuredObjects[i].ClosestPointOnBounds(position);
                        Debug.DrawLine(position, closestPoint, Color.yellow);
                        sectorValue = Tools.PointInSectorValue(position, closestPoint, m_pRealBodyDirection, sectorScale, C_MIN_AIM_TARGET_ANGLE);
                        if (sectorValue <= bestSectorValue &&
                            !Physics.Raycast(position, closestPoint - position, Vector3.Distance(closestPoint, position), Consts.LM_PLAYER_AIM_OBSTACLES))
                        {
                            bestSectorValue = sectorValue;
                            aimEntityTrigger = highlightEntityTrigger;
                        }

                        for (int h = 0; h < samplesCount; h++)
                        {
                            dir = (Quaternion.Euler(0f, -halfFOVAngle + degreesOffset*h, 0f) * m_pRealBodyDirection).normalized;
                            for (int i2 = 1; i2 <= samples; i2++)
                            {
                                closestPoint = featuredObjects[i].ClosestPointOnBounds(center + dir * (distanceOffset * i2));
                                sectorValue = Tools.PointInSectorValue(center, closestPoint, m_pRealBodyDirection, sectorScale, C_MIN_AIM_USE_ANGLE);
                                if (sectorValue <= bestSectorValue &&
                                    !Physics.Raycast(center, closestPoint - center, Vector3.Distance(closestPoint, center), Consts.LM_PLAYER_AIM_OBSTACLES))
                                {
                                    bestSectorValue = sectorValue;
                                    aimEntityTrigger = highlightEntityTrigger;
                                }
                            }
                        }
                        // Feet-level samples are tried only when nothing has been accepted yet.
                        if (aimEntityTrigger == null)
                        {
                            for (int h = 0; h < samplesCount; h++)
                            {
                                dir = (Quaternion.Euler(0f, -halfFOVAngle + degreesOffset * h, 0f) * m_pRealBodyDirection).normalized;
                                for (int i2 = 1; i2 <= samples; i2++)
                                {
                                    closestPoint = featuredObjects[i].ClosestPointOnBounds(position + dir * (distanceOffset * i2));
                                    sectorValue = Tools.PointInSectorValue(position, closestPoint, m_pRealBodyDirection, sectorScale, C_MIN_AIM_USE_ANGLE);
                                    if (sectorValue <= bestSectorValue &&
                                        !Physics.Raycast(position, closestPoint - position, Vector3.Distance(closestPoint, position), Consts.LM_PLAYER_AIM_OBSTACLES))
                                    {
                                        bestSectorValue = sectorValue;
                                        aimEntityTrigger = highlightEntityTrigger;
                                    }
                                }
                            }
                        }
                    }
                    if (aimEntityTrigger != null)
                    {
                        m_pAimTarget = GetAimTargetByTrigger(aimEntityTrigger);
                    }
                }
            }
            // Standing still (speed exactly 0) with nothing aimed and a dig tool over terrain
            // targets the hidden snow source; any movement drops it again, and other targets keep
            // priority.
            if (m_pUnlimitedSnow != null)
            {
                if (m_pSpeed == 0f)
                {
                    if (m_pAimTarget == null && CanDiggingHere())
                    {
                        m_pAimTarget = m_pUnlimitedSnow;
                    }
                }
                else if (m_pAimTarget == m_pUnlimitedSnow && m_pSpeed > 0f)
                {
                    m_pAimTarget = null;
                }
            }
            // Link ownership follows the aim target: released on the old one and created on the
            // new one, with one signal per change.
            if (m_pAimTarget != lastAimTarget)
            {
                if(lastAimTarget != null)
                {
                    Tools.DestroyLink(this, lastAimTarget);
                }
                if (m_pAimTarget != null)
                {
                    Tools.CreateLink(this, m_pAimTarget);
                }
                EmitSignal(ON_CHANGE_AIM_TARGET, new Value(m_pAimTarget));
            }
        }
        
        /// <summary>
        /// Auto-targets the AI closest to the body direction within min(weapon range, vision
        /// distance). Returns true only when that AI differs from the current target; if it already
        /// is the target, false is returned and UpdateAim falls back to the cursor ray.
        /// </summary>
        private bool GetAITargetForGamepad()
        {
            if (activeWeapon != null &&
                activeWeapon.weapon != null &&
                activeWeapon.isEquiped)
            {
                AI closestChr = ChrTools.GetClosestToLine(this, m_pRealBodyDirection,
                    Mathf.Min(activeWeapon.weapon.range, visionDistance), visionNearRadius,
                    C_MIN_AIM_TARGET_ANGLE, Consts.LM_AIM, Consts.LM_AI_VISIBLE_OBSTACLES, true) as AI;

                if (closestChr != null && !closestChr.isDead)
                {
                    if (m_pTarget.target == null || m_pTarget.target != closestChr)
                    {
                        m_pTarget.SetTarget(closestChr);
                        m_pAimTarget = closestChr;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The trigger's related object is preferred; a trigger without one becomes the target
        /// itself. Every trigger type takes this default path.
        /// </summary>
        private BaseObject GetAimTargetByTrigger(Trigger trigger)
        {
            BaseObject aimTarget = null;
            switch (trigger.type)
            {
                default:
                    aimTarget = trigger.relatedObject as BaseObject;
                    if (aimTarget == null) aimTarget = trigger;
                    break;
            }
            return aimTarget;
        }

        /// <summary>
        /// Points the flashlight at a spot on the ground: with a gamepad 8 units out, with a mouse
        /// at the cursor distance clamped to 1–8 (a cursor 12 units away gives 8, one 0.5 away
        /// gives 1). Running aims along the body, otherwise along the face direction.
        /// </summary>
        private void UpdateGadgets()
        {
            if (m_pFlashlight != null && m_pFlashlight.isEquiped)
            {
                float dist = Control.isJoystick ? C_FLASHLIGHT_VIEW_RANGE.y : 
                    Mathf.Clamp(Vector3.Distance(position, m_pCursorWorldPos), C_FLASHLIGHT_VIEW_RANGE.x, C_FLASHLIGHT_VIEW_RANGE.y);
                m_pFlashlightTarget = position + (m_pIsRunning ? m_pRealBodyDirection : m_pRealFaceDirection) * dist;
                m_flashligthPivot.transform.rotation = Quaternion.LookRotation(m_pFlashlightTarget - m_flashligthPivot.transform.position, Vector3.up);
            }
        }

        // Visual effects
        private void UpdateEffects()
        {
            int clearRayCount = 0;
            Vector3 playerCenter = PlayerCamera.instance.center;
            // Body sample sizes for the rays: half width 0.35, height 1.8 and mid height 1
            // standing, 1.2 and 0.6 crouched.
            float halfPlayerWidth = 0.35f;
            float height = m_pIsCrouching ? 1.2f : 1.8f;
            float halfHeight = m_pIsCrouching ? 0.6f : 1f;

            bool invisible = false;

            // Thirteen rays are cast from points on the player's body towards the camera.
            // clearRayCount goes up when TestWallVisionRay finds nothing in the way, so it
            // counts the rays that reach the camera. The threshold of 0.25 is crossed at four
            // clear rays (4 / 13 = 0.31, while 3 / 13 = 0.23). From that point the result is
            // settled, which is why the first five checks stop as soon as four rays are clear.
            if(!TestWallVisionRay(position + new Vector3(halfPlayerWidth, halfHeight, halfPlayerWidth), playerCenter)) clearRayCount++;

            invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
            if (!invisible)
            {
                if (!TestWallVisionRay(position + new Vector3(0, halfHeight, halfPlayerWidth), playerCenter)) clearRayCount++;

                invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                if (!invisible)
                {
                    if (!TestWallVisionRay(position + new Vector3(halfPlayerWidth, halfHeight, 0), playerCenter)) clearRayCount++;

                    invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                    if (!invisible)
                    {
                        if (!TestWallVisionRay(position + new Vector3(-halfPlayerWidth, halfHeight, -halfPlayerWidth), playerCenter)) clearRayCount++;

                        invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                        if (!invisible)
                        {
                            if (!TestWallVisionRay(position + new Vector3(-halfPlayerWidth, halfHeight, 0), playerCenter)) clearRayCount++;

                            invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                            if (!TestWallVisionRay(position + new Vector3(0, halfHeight, -halfPlayerWidth), playerCenter)) clearRayCount++;

                            invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                            if (!TestWallVisionRay(position + new Vector3(halfPlayerWidth, halfHeight, -halfPlayerWidth), playerCenter)) clearRayCount++;

                            invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                            if (!TestWallVisionRay(position + new Vector3(-halfPlayerWidth, halfHeight, halfPlayerWidth), playerCenter)) clearRayCount++;

                            invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                            if (!TestWallVisionRay(position + new Vector3(0, 0.2f, 0), playerCenter)) clearRayCount++;

                            invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                            if (!TestWallVisionRay(position + new Vector3(0, 0.2f + ((halfHeight - 0.2f)/2f), 0), playerCenter)) clearRayCount++;

                            invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                            if (!TestWallVisionRay(position + new Vector3(0, halfHeight, 0), playerCenter)) clearRayCount++;

                            invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                            if (!TestWallVisionRay(position + new Vector3(0, halfHeight + ((height - halfHeight)/2f), 0), playerCenter)) clearRayCount++;

                            invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                            if (!TestWallVisionRay(position + new Vector3(0, height, 0), playerCenter)) clearRayCount++;

                            invisible = (clearRayCount / 13f) >= C_WALL_VISION_THRESHOLD;
                        }
                    }
                }
            }
            invisible = (clearRayCount / 13f) <= C_WALL_VISION_THRESHOLD;

            // The highlight is changed only when the computed state differs from the current one.
            // Its alpha is WeatherManager.visibility × 0.2, clamped between 0.05 and the player
            // colour's own alpha, so visibility 0.5 gives 0.1.
            if (m_highlightObject.isConstantly != invisible)
            {
                Color invisibleHighlightColor = Consts.HC_PLAYER;
                invisibleHighlightColor.a = Mathf.Clamp(WeatherManager.visibility * 0.2f, 0.05f, invisibleHighlightColor.a);
                m_highlightObject.ConstantHighlight(invisible, invisibleHighlightColor);
            }
        }

        /// <summary>
        /// Returns true when something on LM_WALL_VISIBILITY lies between origin and camera;
        /// m_pGenericHit is overwritten either way.
        /// </summary>
        private bool TestWallVisionRay(Vector3 origin, Vector3 camPos)
        {
            if (Physics.Raycast(origin, camPos - origin, out m_pGenericHit, Vector3.Distance(origin, camPos), Consts.LM_WALL_VISIBILITY))
            {
                // When inside a building raycast will detect floors, this is necessary to prevent this behaviour
                if (isInBuilding && m_pGenericHit.collider.gameObject.layer == Consts.L_RAYCAST_LAYER)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects the TransparentTriggers whose trigger colliders lie on the line from the
        /// player's center to the camera. Managed triggers no longer on that line are deactivated
        /// and released; the found ones go to ManageTransparentTrigger, which ignores those already
        /// listed. Nothing happens when both sets are empty.
        /// </summary>
        private void UpdateTransparentTriggers()
        {
            RaycastHit[] hits = Physics.RaycastAll(center, (PlayerCamera.instance.center - center).normalized,
                Vector3.Distance(PlayerCamera.instance.center, center), Consts.LM_TRIGGER);
            
            Trigger trigger; TransparentTrigger transparentTrigger;
            List<TransparentTrigger> found = new List<TransparentTrigger>();
            for (int i = 0; i < hits.Length; ++i)
            {
                trigger = hits[i].collider.GetComponent<Trigger>();
                if (trigger != null)
                {
                    transparentTrigger = trigger.targetTrigger as TransparentTrigger;
                    if (transparentTrigger != null)
                    {
                        found.Add(transparentTrigger);
                    }
                }
            }

            if (found.IsEmpty() && m_pTransparentTriggers.IsEmpty()) return;

            bool exists;
            for (int i = m_pTransparentTriggers.Count - 1; i >= 0; --i)
            {
                exists = false;
                for (int j = 0; j < found.Count; ++j)
                {
                    if (found[j] == m_pTransparentTriggers[i])
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    m_pTransparentTriggers[i].Activate(ActivationType.Deactivation);
                    ReleaseLink(m_pTransparentTriggers[i]);
                }
            }

            for(int i = 0; i < found.Count; ++i)
            {
                ManageTransparentTrigger(found[i]);
            }
        }

        /// <summary>
        /// Copies the trajectory into the line renderer, resizing it to the point count.
        /// </summary>
        private void UpdateThrowTrajectory()
        {
            if (m_pActionTrajectory != null && m_pTrajectoryRenderer != null)
            {
                m_pTrajectoryRenderer.SetVertexCount(m_pActionTrajectory.Length);
                for (int i = 0; i < m_pActionTrajectory.Length; ++i)
                {
                    m_pTrajectoryRenderer.SetPosition(i, m_pActionTrajectory[i]);
                }
            }
        }

        /// <summary>
        /// Deactivates and releases every managed trigger, then empties the list; Despawn calls it.
        /// </summary>
        public void UnmanageTransparentTriggers()
        {
            for(int i = 0; i < m_pTransparentTriggers.Count; ++i)
            {
                m_pTransparentTriggers[i].Activate(ActivationType.Deactivation);
                ReleaseLink(m_pTransparentTriggers[i]);
            }
            m_pTransparentTriggers.Clear();
        }

        /// <summary>
        /// Deactivates and releases one managed trigger; triggers not in the list are ignored.
        /// </summary>
        public void UnmanageTransparentTrigger(TransparentTrigger trigger)
        {
            for (int i = 0; i < m_pTransparentTriggers.Count; ++i)
            {
                if (m_pTransparentTriggers[i] == trigger)
                {
                    trigger.Activate(ActivationType.Deactivation);
                    ReleaseLink(trigger);
                    break;
                }
            }
        }

        /// <summary>
        /// Adds a trigger at most once: an existing entry returns early, otherwise it is linked,
        /// activated and stored.
        /// </summary>
        public void ManageTransparentTrigger(TransparentTrigger trigger)
        {
            for (int i = 0; i < m_pTransparentTriggers.Count; ++i)
            {
                if (m_pTransparentTriggers[i] == trigger)
                {
                    return;
                }
            }

            Tools.CreateLink(this, trigger);
            trigger.Activate(ActivationType.Activation);
            m_pTransparentTriggers.Add(trigger);
        }

        /// <summary>
        /// Set in Awake; the latest Player to wake is the one returned.
        /// </summary>
        public static Player instance { get { return s_instance; } }

        public override int type { get { return Types.ENTITY_PLAYER; } }
        /// <summary>
        /// The player's persistent data is the entity data cast to PlayerData; the slot, skill and
        /// stat properties below read through it.
        /// </summary>
        public PlayerData playerData { get { return entityData as PlayerData; } }
        public PlayerInfo playerInfo { get { return playerData.playerInfo; } }
        public BaseObject aimTarget { get { return m_pAimTarget; } }

        public float temperatureMultiplier { get { return playerData.temperatureMultiplier; } }

        public override int carriedWeight { get { return playerData.weight; } }
        public int maxCarriedWeight { get { return playerData.carriedWeight; } }
        public float stamina { get { return playerData.stamina; } }
        public float maxStamina { get { return playerData.maxStamina; } }
        
        public Entity parentEntity { get { return m_pParentEntity; } }
        public Vehicle parentVehicle { get { return m_pVehicle; } }

        /// <summary>
        /// isInVehicle implies isInEntity, since m_pVehicle is only set while a vehicle is the
        /// parent.
        /// </summary>
        public bool isInEntity { get { return m_pParentEntity != null; } }
        public bool isInVehicle { get { return m_pVehicle != null; } }
        
        /// <summary>
        /// Fully hidden inside any entity, fully exposed otherwise.
        /// </summary>
        public override bool isHidden { get { return isInEntity; } }
        public override float hiddenLevel { get { return isHidden ? 1f : 0f; } }

        public bool isOverload { get { return inventory.isOverload; } }

        public bool inDieProcess { get { return playerData.inDieProcess; } }

        public float noiseDistance { get { return m_pNoise; } }

        public bool isInAlternativeAction { get { return m_pUseTargetAlternativeUse || m_pFlashlightAlternativeUse; } }
        /// <summary>
        /// Progress of the running press-and-hold from 0 to 1: elapsed time over
        /// C_ALTERNATIVE_ACTION_TIME, clamped, so half the hold time gives 0.5. The use-target hold
        /// is checked before the flashlight hold.
        /// </summary>
        public float alternativeActionProgress
        {
            get
            {
                if (m_pUseTargetAlternativeUse)
                    return Mathf.Clamp01((CoreManager.time - m_pUseTargetTime) / Consts.C_ALTERNATIVE_ACTION_TIME);
                else if (m_pFlashlightAlternativeUse)
                    return Mathf.Clamp01((CoreManager.time - m_pFlashlightTime) / Consts.C_ALTERNATIVE_ACTION_TIME);
                return 0f;
            }
        }
        public bool isRechargingFlashlight { get { return m_pFlashlightAlternativeUse; } }
        // Only used on weapon reload so far...
        public bool isReloading { get { return activeWeapon != null && activeWeapon.weapon != null && activeWeapon.weapon.isReloading; } }
        /// <summary>
        /// Action progress of the weapon in the active slot, 0 when the slot holds no weapon.
        /// </summary>
        public float weaponActionProgress
        {
            get
            {
                WeaponItem weapon = activeWeapon.weapon;
                return weapon != null ? weapon.actionProgress : 0f;
            }
        }
        
        /// <summary>
        /// The active slots live in PlayerData, so saved state and Deserialize see the same values;
        /// only this class sets them.
        /// </summary>
        public InventorySlot activeWeapon
        {
            get { return playerData.activeWeapon; }
            private set { playerData.activeWeapon = value; }
        }
        public InventorySlot weapon1Slot { get { return playerData.weapon1Slot; } }
        public InventorySlot weapon2Slot { get { return playerData.weapon2Slot; } }
        public InventorySlot armorBodySlot { get { return playerData.armorBodySlot; } }
        public InventorySlot armorHeadSlot { get { return playerData.armorHeadSlot; } }
        public InventorySlot gadget1Slot { get { return playerData.gadget1Slot; } }
        public InventorySlot gadget2Slot { get { return playerData.gadget2Slot; } }
        public InventorySlot gadget3Slot { get { return playerData.gadget3Slot; } }
        public InventorySlot bag1Slot { get { return playerData.bag1Slot; } }
        public InventorySlot bag2Slot { get { return playerData.bag2Slot; } }
        public InventorySlot bag3Slot { get { return playerData.bag3Slot; } }
        public InventorySlot activeItem
        {
            get { return playerData.activeItem; }
            private set { playerData.activeItem = value; }
        }
        public InventorySlot item1Slot { get { return playerData.item1Slot; } }
        public InventorySlot item2Slot { get { return playerData.item2Slot; } }
        public InventorySlot flashlight { get { return m_pFlashlight; } }

        /// <summary>
        /// Skill values read and written straight through PlayerData.
        /// </summary>
        public byte stealthSkill { get { return playerData.stealth; } set { playerData.stealth = value; } }
        public byte strengthSkill { get { return playerData.strength; } set { playerData.strength = value; } }
        /// <summary>
        /// Endurance also resizes the HUD stamina bar when the HUD exists.
        /// </summary>
        public byte enduranceSkill { get { return playerData.endurance; } set
            {
                playerData.endurance = value;
                if(SceneUIManager.instance != null && SceneUIManager.instance.hud != null)
                {
                    SceneUIManager.instance.hud.UpdateStaminaSize();
                }
            } }
        public byte resistanceSkill { get { return playerData.resistance; } set { playerData.resistance = value; } }
        public byte luckSkill { get { return playerData.luck; } set { playerData.luck = value; } }
        public byte unarmedSkill { get { return playerData.unarmed; } set { playerData.unarmed = value; } }
        public byte meleeWeaponSkill { get { return playerData.meleeWeapon; } set { playerData.meleeWeapon = value; } }
        public byte firearmWeaponSkill { get { return playerData.firearmWeapon; } set { playerData.firearmWeapon = value; } }
        public byte techWeaponSkill { get { return playerData.techWeapon; } set { playerData.techWeapon = value; } }
        public byte bioWeaponSkill { get { return playerData.bioWeapon; } set { playerData.bioWeapon = value; } }
        public byte explosivesSkill { get { return playerData.explosives; } set { playerData.explosives = value; } }
        public byte armorSkill { get { return playerData.armor; } set { playerData.armor = value; } }
        public byte craftingSkill { get { return playerData.crafting; } set { playerData.crafting = value; } }
        public byte picklockSkill { get { return playerData.picklock; } set { playerData.picklock = value; } }
        public byte intelligenceSkill { get { return playerData.intelligence; } set { playerData.intelligence = value; } }
        public byte visionSkill { get { return playerData.vision; } set { playerData.vision = value; } }
        public byte hearingSkill { get { return playerData.hearing; } set { playerData.hearing = value; } }
        public byte gatheringSkill { get { return playerData.gathering; } set { playerData.gathering = value; } }
        public byte buildingSkill { get { return playerData.building; } set { playerData.building = value; } }

        // End public variables
        //-----------------------------------------------------------
        // Action/Action... impl (START)
        //-----------------------------------------------------------

        private ActionType actionTypeInternal
        {
            get { return m_pAction; }
            // Same-value assignments are ignored, so the signal fires only on real changes; it
            // carries the new action, then the old one, and any non-idle action stamps
            // m_pLastActionTime.
            set
            {
                if (m_pAction == value)
                {
                    return;
                }
                ActionType olderAction = m_pAction;
                m_pAction = value;
                EmitSignal(ON_CHANGE_ACTION_TYPE, new Value(m_pAction), new Value(olderAction));
                if (m_pAction != ActionType.Idle)
                {
                    m_pLastActionTime = CoreManager.time;
                }
            }
        }

        /// <summary>
        /// Runs at the end of UpdateControl in this order: close a finished weapon change, handle
        /// weapon and fire input, then flashlight and item keys, then use and placement.
        /// </summary>
        private void UpdateAction()
        {
            TryResetPreviousAction();
            UpdateAttackAction();
            UpdateLocalActions();
            UpdateHoverAction();
        }

        /// <summary>
        /// A ChangeWeapon action ends here once OnChangeLayerEnd has cleared
        /// m_pInChangeWeaponSequence.
        /// </summary>
        private void TryResetPreviousAction()
        {
            switch (actionTypeInternal)
            {
                case ActionType.ChangeWeapon:
                    {
                        if (!m_pInChangeWeaponSequence)
                        {
                            actionTypeInternal = ActionType.Idle;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Weapon and fire input, only when the animation allows an attack; weapon shortcuts are
        /// ignored during a melee attack. Gamepad next cycles unarmed → weapon 1 → weapon 2 →
        /// unarmed, skipping empty slots, and previous runs the other way; keyboard keys pick a
        /// slot directly.
        /// </summary>
        private void UpdateAttackAction()
        {
            if (!canAnimAttack) return;

            // Get weapon shortcuts
            if (!isInMeleeAttack)
            {
                if (Control.isJoystick)
                {
                    if (Control.nextWeapon)
                    {
                        if (activeWeapon == null)
                        {
                            if (weapon1Slot.isEquiped) ChangeWeapon(weapon1Slot);
                            else if (weapon2Slot.isEquiped) ChangeWeapon(weapon2Slot);
                        }
                        else
                        {
                            if (activeWeapon == weapon1Slot)
                            {
                                if (weapon2Slot.isEquiped) ChangeWeapon(weapon2Slot);
                                else ChangeWeapon(null);
                            }
                            else
                            {
                                ChangeWeapon(null);
                            }
                        }
                    }

                    else if (Control.prevWeapon)
                    {
                        if (activeWeapon == null)
                        {
                            if (weapon2Slot.isEquiped) ChangeWeapon(weapon2Slot);
                            else if (weapon1Slot.isEquiped) ChangeWeapon(weapon1Slot);
                        }
                        else
                        {
                            if (activeWeapon == weapon2Slot)
                            {
                                if (weapon1Slot.isEquiped) ChangeWeapon(weapon1Slot);
                                else ChangeWeapon(null);
                            }
                            else
                            {
                                ChangeWeapon(null);
                            }
                        }
                    }
                }
                
                else if (Control.unarmed) ChangeWeapon(null);
                else if (Control.weapon1) ChangeWeapon(weapon1Slot);
                else if (Control.weapon2) ChangeWeapon(weapon2Slot);
            }
            

            // Reloading first ends an interruptible ranged attack; it is refused during a melee
            // attack or a weapon change.
            if (Control.reload && !isInMeleeAttack && !m_pInChangeWeaponSequence && activeWeapon != null && activeWeapon.weapon.canReload)
            {
                if (actionTypeInternal == ActionType.Attack && m_pAttackType == AttackType.RangedInterruptible)
                {
                    FinishAction();
                }
                ReloadWeapon();
            }

            // Fire: unarmed attacks at once; a throwable starts the Throw action on the first
            // press and, while held, recomputes the arc to the cursor; other weapons attack on
            // press, or on every held frame when the weapon has auto attack.
            if (Control.fire1 || Control.fire1Auto )
            {
                if (canAttack)
                {
                    if (activeWeapon == null)
                    {
                        Attack();
                    }
                    else
                    {
                        if (activeWeapon.isThrowable)
                        {
                            if (actionTypeInternal == ActionType.Throw)
                            {
                                ThrowData throwData;
                                if (ChrTools.CanThrow(this, activeWeapon.inventoryItem.info, center, m_pCursorWorldPos,
                                    isInBuilding ? Consts.C_THROW_BUILDING_ANGLE : Player.C_MAX_UPPER_BODY_ANGLE, Consts.LM_THROW, out throwData))
                                {
                                    m_pActionTrajectory = throwData.trajectory;
                                }
                                else
                                {
                                    m_pActionTrajectory = null;
                                }
                                UpdateThrowTrajectory();
                            }
                            else if (Control.fire1)
                            {
                                BeginThrowItem();
                            }
                        }
                        else if (activeWeapon.weaponData != null)
                        {
                            if ((Control.fire1 && !activeWeapon.weaponData.autoAttackEnabled) ||
                                (Control.fire1Auto && activeWeapon.weaponData.autoAttackEnabled))
                            {
                                Attack();
                            }
                        }
                    }
                }
            }

            // Releasing fire completes a throw: FinishAction clears the arc, then Attack starts
            // the throw animation. The fire button state is reset afterwards.
            if (Control.fire1End)
            {
                if(actionTypeInternal == ActionType.Throw)
                {
                    FinishAction();
                    Attack();
                }
                Control.ResetButton("fire1");
                if(Control.isXBOPad)
                {
                    Control.ResetButton("fire1_cancel");
                }
            }
        }

        private void UpdateLocalActions()
        {
            // ** Flashlight update
            if (m_pFlashlight != null && (Control.flashlight || Control.flashlightUp || Control.flashlightDown))
            {
                // Key down starts the hold timer. Released before C_ALTERNATIVE_ACTION_TIME, the
                // light toggles; held at least that long, the flashlight recharges on the next
                // frame the key is still held or released. With no flashlight or no key input, the
                // hold is cleared.
                if (!m_pFlashlightAlternativeUse)
                {
                    if (Control.flashlightDown)
                    {
                        m_pFlashlightAlternativeUse = true;
                        m_pFlashlightTime = CoreManager.time;
                        EmitSignal(ON_START_ACTION, C_ACTION_FLASHLIGHT);
                    }
                }
                else if (m_pFlashlightAlternativeUse)
                {
                    if (CoreManager.time - m_pFlashlightTime >= Consts.C_ALTERNATIVE_ACTION_TIME)
                    {
                        if (Control.flashlight || Control.flashlightUp)
                        {
                            m_pFlashlightAlternativeUse = false;
                            m_pFlashlightTime = 0f;
                            RechargeFlashlight();
                            EmitSignal(ON_ACTION_COMPLETED, C_ACTION_FLASHLIGHT, true);
                        }
                    }
                    else if (Control.flashlightUp)
                    {
                        m_pFlashlightAlternativeUse = false;
                        m_pFlashlightTime = 0f;
                        m_pFlashlight.flashlight.Toggle();
                        EmitSignal(ON_ACTION_COMPLETED, C_ACTION_FLASHLIGHT, false);
                    }
                }
            }
            else
            {
                m_pFlashlightAlternativeUse = false;
                m_pFlashlightTime = 0f;
            }

            // Get item shortcuts
            if (Control.isJoystick)
            {
                // Gamepad switch: with nothing active it takes item 1, else item 2; otherwise it
                // flips to the other slot if that one is equipped.
                if (Control.switchItem)
                {
                    if (activeItem == null)
                    {
                        if (item1Slot.isEquiped) ActivateItemImmediately(item1Slot);
                        else if (item2Slot.isEquiped) ActivateItemImmediately(item2Slot);
                    }
                    else
                    {
                        if (activeItem == item1Slot)
                        {
                            if (item2Slot.isEquiped) ActivateItemImmediately(item2Slot);
                        }
                        else
                        {
                            if (item1Slot.isEquiped) ActivateItemImmediately(item1Slot);
                        }
                    }
                }
            }
            else
            {
                // Keyboard keys select a slot directly, even an empty one, which
                // ActivateItemImmediately turns into none.
                if (Control.item1)
                {
                    ActivateItemImmediately(item1Slot);
                }

                if (Control.item2)
                {
                    ActivateItemImmediately(item2Slot);
                }
            }
        }

        /// <summary>
        /// Use and placement input, skipped during action sequences, while recharging the
        /// flashlight or when the cursor is disabled.
        /// </summary>
        private void UpdateHoverAction()
        {
            if (!isAnimControlable || isRechargingFlashlight || !isCursorEnabled) return;

            // While aiming at an unfinished construction with nothing being placed, the cancel key
            // aborts and despawns it.
            if (m_pActionActor == null && m_pAimTarget is UnderConstructionObject && Control.cancelUnderConstructionDown)
            {
                UnderConstructionObject under = m_pAimTarget as UnderConstructionObject;
                FinishAim();
                under.CancelBuilding();
                ObjectTools.DespawnBaseEntity(under);
                return;
            }

            Action action = Action.None;
            // While placing, confirm places the object and use cancels the placement; otherwise
            // use starts the active item.
            if (isInUseObject)
            {
                if (Control.useItemConfirm)
                {
                    action = Action.UseObjectConfirm;
                }
                else if (Control.useItem)
                {
                    FinishUseObject();
                }
            }
            else
            {
                if (Control.useItem && activeItem != null && activeItem.isUsable)
                {
                    UseItem(activeItem.inventoryItem);
                }
            }

            if (Control.isXBOPad && Control.useItemCancel)
            {
                Control.ResetButton("use_item");
                Control.ResetButton("use_item_cancel");
            }

            // Press-and-hold on the aim target: key down links it and starts timing; held at least
            // C_ALTERNATIVE_ACTION_TIME completes with true, released earlier completes with
            // false, and listeners get ON_ACTION_COMPLETED and ON_CHANGE_USE_TARGET with the
            // object and that flag. If the aim moves to another object, the hold is dropped
            // without a signal.
            if (Control.action || Control.actionUp || Control.actionDown)
            {
                if (m_pUseTargetLong == null && m_pAimTarget != null)
                {
                    if (Control.actionDown)
                    {
                        m_pUseTargetLong = m_pAimTarget;
                        m_pUseTargetAlternativeUse = true;
                        m_pUseTargetTime = CoreManager.time;
                        Tools.CreateLink(this, m_pUseTargetLong);
                        EmitSignal(ON_START_ACTION, C_ACTION_USE_TARGET);
                    }
                }
                else if (m_pUseTargetLong != null && m_pUseTargetLong == m_pAimTarget)
                {
                    BaseObject obj;
                    if (CoreManager.time - m_pUseTargetTime >= Consts.C_ALTERNATIVE_ACTION_TIME)
                    {
                        if (Control.action || Control.actionUp)
                        {
                            obj = m_pUseTargetLong;
                            ReleaseLink(m_pUseTargetLong);
                            m_pUseTargetLong = null;
                            m_pUseTargetAlternativeUse = false;
                            m_pUseTargetTime = 0f;
                            EmitSignal(ON_ACTION_COMPLETED, C_ACTION_USE_TARGET, true);
                            EmitSignal(ON_CHANGE_USE_TARGET, new Value(obj), true);
                        }
                    }
                    else
                    {
                        if (Control.actionUp)
                        {
                            obj = m_pUseTargetLong;
                            ReleaseLink(m_pUseTargetLong);
                            m_pUseTargetLong = null;
                            m_pUseTargetAlternativeUse = false;
                            m_pUseTargetTime = 0f;
                            EmitSignal(ON_ACTION_COMPLETED, C_ACTION_USE_TARGET, false);
                            EmitSignal(ON_CHANGE_USE_TARGET, new Value(obj), false);
                        }
                    }
                }
                else
                {
                    if (m_pUseTargetLong != null)
                    {
                        ReleaseLink(m_pUseTargetLong);
                        m_pUseTargetLong = null;
                    }
                    m_pUseTargetAlternativeUse = false;
                    m_pUseTargetTime = 0f;
                }
            }
            else
            {
                if (m_pUseTargetLong != null)
                {
                    ReleaseLink(m_pUseTargetLong);
                    m_pUseTargetLong = null;
                }
                m_pUseTargetAlternativeUse = false;
                m_pUseTargetTime = 0f;
            }

            // Placement preview each frame: check whether the object fits at the cursor (builds
            // use the construction's placeDistance and may be barred inside buildings; items allow
            // 3 units), then place it on confirm or move, tint and rotate the phantom.
            if (isInUseObject)
            {
                if (m_pActionActor != null)
                {
                    bool canPlace = false;
                    Vector3 floorPos;
                    switch (m_pUseObjectType)
                    {
                        case UseObjectType.Build: // OnBuilding              
                            UnderConstructionObject underConstuctionObject = m_pActionActor as UnderConstructionObject;

                            canPlace = ChrTools.CanPlace(this, m_pActionActor, m_pCursorWorldPos, Consts.LM_FLOOR, Consts.LM_PLAYER_USE_OBSTACLES, out floorPos, underConstuctionObject.placeDistance)
                                && (!isInBuilding || (isInBuilding && underConstuctionObject.allowedPlacingInBuilding));
                            break;
                        case UseObjectType.Item: // OnItemUse
                        default:
                            canPlace = ChrTools.CanPlace(this, m_pActionActor, m_pCursorWorldPos, Consts.LM_FLOOR, Consts.LM_PLAYER_USE_OBSTACLES, out floorPos, 3f);
                            break;
                    }

                    // OnUse Item/Build
                    if (action == Action.UseObjectConfirm)
                    {
                        // Only a fitting position places: a construction is spawned and activated,
                        // or an item's on-use entity is spawned, activated if needed and one unit
                        // of the item consumed. FinishAction then removes the phantom.
                        if (canPlace)
                        {
                            switch (m_pUseObjectType)
                            {
                                case UseObjectType.Build:
                                    UnderConstructionObject newOne = ObjectTools.SpawnBaseEntity(m_pConstructionData.construction.objectInfo,
                                        floorPos, m_pActionObjectRotation, null) as UnderConstructionObject;
                                    if (m_pPlaceSound != null)
                                    {
                                        AudioManager.PlayEffect(m_pPlaceSound);
                                    }
                                    newOne.Activate(true);
                                    break;
                                case UseObjectType.Item: // OnItemUse
                                default:
                                    BaseEntity _entity = ObjectTools.SpawnBaseEntity(m_pActionItem.data.CreateOnUseData(), floorPos, m_pActionObjectRotation, null);
                                    if (_entity != null)
                                    {
                                        if (!_entity.isActivated) _entity.Activate(true, this);
                                        m_pActionItem.DecreaseQuantity(1);
                                        if (m_pPlaceSound != null)
                                        {
                                            AudioManager.PlayEffect(m_pPlaceSound);
                                        }
                                    }
                                    break;
                            }
                            FinishAction();
                        }
                    }
                    else
                    {
                        if (m_pUseObjectType == UseObjectType.Item || m_pUseObjectType == UseObjectType.Build)
                        {
                            // Blue when placement is possible, red when not.
                            m_pActionActor.phantomMaterial.SetColor("_TintColor", canPlace ? Consts.PC_BLUE : Consts.PC_RED);
                            m_pActionActor.position = floorPos;
                        }
                        if (Control.rotation)
                        {
                            // Rotation accumulates at C_BUILD_OBJECT_ROTATION degrees per second
                            // while the rotate key is held.
                            m_pActionObjectRotation *= Quaternion.Euler(0f, Consts.C_BUILD_OBJECT_ROTATION * CoreManager.deltaTime, 0f);
                        }
                        m_pActionActor.rotation = m_pActionObjectRotation;
                    }
                }
                else
                {
                    // The phantom is gone, so the use action is ended.
                    FinishAction();
                }
            }
        }

        // Start digging for Unlimited Snow
        protected bool CanDiggingHere()                                  
        {                                                                
            // Requires a dig-class active weapon, then a floor ray from 0.25 above the player and
            // 1 unit long that hits terrain outside buildings; TerrainManager.CanFootPrint decides
            // the rest.
            if (activeWeapon == null || activeWeapon.toolClass != Types.TOOL_CLASS_DIG)
                return false;

            if (Physics.Raycast(position + Vector3.up * C_WALL_VISION_THRESHOLD, Vector3.down, out m_pGenericHit, 1f, Consts.LM_FLOOR) &&
                !isInBuilding && m_pGenericHit.transform.gameObject.layer == Consts.L_TERRAIN)
            {
                return TerrainManager.CanFootPrint(position);
            }

            return false;
        }

        /// <summary>
        /// Ends whatever is running: placement and throw are cleaned up first (each only acts in
        /// its own action type), the action returns to Idle, and both press-and-hold actions are
        /// dropped, with a cancel signal for the flashlight.
        /// </summary>
        public void FinishAction()
        {
            m_pAttackType = AttackType.No;
            FinishUseObject();
            FinishThrowItem();
            actionTypeInternal = ActionType.Idle;
            m_pUseObjectType = UseObjectType.None;
            m_pActionObjectRotation = Quaternion.identity;
            if (m_pFlashlightAlternativeUse)
            {
                EmitSignal(ON_ACTION_CANCELED, C_ACTION_FLASHLIGHT);
            }
            m_pFlashlightAlternativeUse = m_pUseTargetAlternativeUse = false;
            m_pFlashlightTime = m_pUseTargetTime = 0f;
        }

        /// <summary>
        /// Ends a placement: tells listeners the phantom is gone (ON_SET_UP_OBJECT with
        /// Value.invalid), unlinks and despawns it, and for item use emits ON_CHANGE_USE_ITEM. Does
        /// nothing outside UseObject.
        /// </summary>
        public void FinishUseObject()                                    
        {
            if (actionTypeInternal != ActionType.UseObject) return;

            if (m_pActionActor != null)
            {
                EmitSignal(ON_SET_UP_OBJECT, new Value((object)(int)m_pUseObjectType), Value.invalid);

                m_pActionActor.visible = false; // Debug
                m_pActionActor.parent = null;
                Tools.DestroyLink(this, m_pActionActor);
                ObjectTools.Despawn(m_pActionActor);
                m_pActionActor = null;

                if (m_pUseObjectType == UseObjectType.Item)
                {
                    EmitSignal(ON_CHANGE_USE_ITEM);
                }
            }
            m_pActionItem = null;
            actionTypeInternal = ActionType.Idle;
            m_pUseObjectType = UseObjectType.None;
            m_pActionObjectRotation = Quaternion.identity;
            m_pConstructionData = null;
        }

        //-----------------------------------------------------------
        // Action/Action... impl (END)
        // Movement impl (START)
        //-----------------------------------------------------------

        private void MovementInit()
        {
            // The collider's start size is the base for the jump curves and what JumpExit
            // restores.
            if (m_pCapsuleCollider != null)
            {
                m_pStartColliderHeight = m_pCapsuleCollider.height;
                m_pStartColliderCenter = m_pCapsuleCollider.center;
            }

            if (m_fallDetector == null)
            {
                m_fallDetector = GetComponentInChildren<FallDetector>();
            }

            InitAnimator();
        }

        /// <summary>
        /// Hooks this player into every AnimStateMachineBahaviour so OnStateEnter and OnStateExit
        /// arrive here, resets the movement plane and facing to the transform, and puts the active
        /// weapon's stance layer at full weight.
        /// </summary>
        private void InitAnimator()
        {
            if (m_animator == null)
            {
                m_animator = gameObject.GetComponent<Animator>();
            }
            if (m_animator != null)
            {
                AnimStateMachineBahaviour[] behaviours = m_animator.GetBehaviours<AnimStateMachineBahaviour>();
                for (int i = 0; i < behaviours.Length; ++i)
                {
                    behaviours[i].SetListener(this);
                }
            }
            
            m_pMovementPlane = new Plane(Vector3.up, m_pTransform.position);
            m_pMovementPlane.distance = m_pTransform.position.y;

            m_pRealBodyDirection = m_pTransform.forward;
            m_pRealFaceDirection = m_pRealBodyDirection;
            
            m_pCurrentLayer = GetLayerByWeapon(activeWeapon);
            m_animator.SetLayerWeight(m_pCurrentLayer, 1.0f);
            
            UpdateAnimation();
        }

        /// <summary>
        /// Samples velocity at physics rate; skipped when paused or dead.
        /// </summary>
        private void FixedUpdate()
        {
            if (CoreManager.isPaused)
            {
                return;
            }
            if (isDead) return;
            UpdatePhysicalMove();
        }

        /// <summary>
        /// Unity calls this during each IK pass of the animator.
        /// </summary>
        private void OnAnimatorIK()
        {
            UpdateIK();
        }

        /// <summary>
        /// Runs InfinityFallCheck, moves the movement plane to the player's height, rebuilds the
        /// camera-yaw basis and updates the cursor. With a mouse, the screen position is projected
        /// onto the plane; with a gamepad, the cursor is built in world space from the aim stick
        /// and projected back to the screen for UpdateAim.
        /// </summary>
        private void UpdatePositionsinfo()
        {
            InfinityFallCheck();

            m_pMovementPlane.SetNormalAndPosition(Vector3.up, transform.position);
            m_pScreenMovementSpace = Quaternion.Euler(0, PlayerCamera.instance.transform.eulerAngles.y, 0);
            m_pScreenMovementForward = m_pScreenMovementSpace * Vector3.forward;
            m_pScreenMovementRight = m_pScreenMovementSpace * Vector3.right;

            if (Control.isJoystick)
            {
                // In mouseFixed camera mode the gamepad cursor direction simply follows the
                // camera's forward.
                if (PlayerCamera.instance.mouseFixed)
                {
                    m_pCursorDirection = m_pScreenMovementForward;
                }
                else
                {
                    // Get cursor direction
                    if (!Control.camera && SceneUIManager.inGame)
                    {
                        float right = Control.aimRight;
                        float forward = -Control.aimForward;
                        if (Mathf.Abs(right) > Consts.C_AIM_GAMEPAD_DEADZONE || Mathf.Abs(forward) > Consts.C_AIM_GAMEPAD_DEADZONE)
                        {
                            m_pCursorDirectionTarget = right * m_pScreenMovementRight + forward * m_pScreenMovementForward;
                        }
                    }
                    // The stick direction is kept after the stick returns to center, and the
                    // cursor direction eases toward it at 8 × deltaTime per frame, about 13 % at
                    // 60 frames per second.
                    m_pCursorDirection = Vector3.Lerp(m_pCursorDirection, m_pCursorDirectionTarget.normalized, Time.deltaTime * C_JOYSTICK_CURSOR_SPEED);
                }

                // Update aim position
                m_pCursorWorldPos = position + m_pCursorDirection * C_AIM_GAMEPAD_RADIUS;
                // Extra reach by action, along the last stick direction: building 3.5 units, item
                // placement 3, throwing throwRange − 1 (also stored as the throw target);
                // otherwise the stick vector itself, or in mouseFixed mode the cursor direction
                // scaled by how far the stick is pushed forward.
                switch (actionTypeInternal)
                {
                    case ActionType.UseObject:
                        if(m_pActionActor != null)
                        {
                            if (m_pUseObjectType == UseObjectType.Build)
                            {
                                m_pCursorWorldPos += m_pCursorDirectionTarget * 3.5f;
                            }
                            else
                            {
                                m_pCursorWorldPos += m_pCursorDirectionTarget * 3f;
                            }
                        }
                        break;
                    case ActionType.Throw:
                        m_pCursorWorldPos += m_pCursorDirectionTarget * (playerData.throwRange - 1f);
                        m_pThrowCoord = m_pCursorWorldPos;
                        break;
                    default:
                        m_pCursorWorldPos += PlayerCamera.instance.mouseFixed ? m_pCursorDirection * Mathf.Clamp01(-Control.aimForward) : m_pCursorDirectionTarget;
                        break;
                }
                m_pCursorScreenPos = PlayerCamera.instance.camera.WorldToScreenPoint(m_pCursorWorldPos);
            }
            else
            {
                // Update Mouse Position
                m_pCursorScreenPos = Input.mousePosition;
                m_pCursorWorldPos = Tools.ScreenPointToWorldPointOnPlane(m_pCursorScreenPos, m_pMovementPlane, PlayerCamera.instance.camera);
            }
        }

        /// <summary>
        /// Rescues a player who fell out of the world: only during a fall, below y = -100, with no
        /// platform within 100 units below. The last ground point is used if it lies above -100;
        /// otherwise a spawn from the saved position type, then a random player spawn, then ground
        /// found by a ray down from (3, 100, 3), and finally (3, 1, 3).
        /// </summary>
        protected void InfinityFallCheck()
        {
            // Detect infinity fall
            if (m_pInFallSequence)
            {
                if(position.y < C_INFINITY_FALL_THRESHOLD && !Physics.Raycast(position, Vector3.down, C_INFINITY_FALL_THRESHOLD + 200f, Consts.LM_PLAYER_PLATFORM))
                {
                    if(m_pLastGroundPos.y > C_INFINITY_FALL_THRESHOLD)
                    {
                        position = m_pLastGroundPos;
                    }
                    else
                    {
                        PlayerPositionType loadPosType = (PlayerPositionType)PlayerGameData.instance.loadedPlayerPosition["player_position_type"].ToInt();
                        Spawn spawn;
                        if(loadPosType == PlayerPositionType.Spawn)
                        {
                            spawn = SceneManager.instance.GetRandomSpawnPlayerPoint();
                        }
                        else if(loadPosType == PlayerPositionType.Entry)
                        {
                            spawn = SceneManager.instance.GetEntrySpawn((string)PlayerGameData.instance.loadedPlayerPosition["player_position_entry"]);
                        }
                        else
                        {
                            spawn = SceneManager.instance.GetEntrySpawn(WorldData.instance.currentScene.info.GetRandomEntryPoint().uid);
                        }

                        if(spawn == null && loadPosType != PlayerPositionType.Spawn)
                        {
                            spawn = SceneManager.instance.GetRandomSpawnPlayerPoint();
                        }

                        if(spawn != null)
                        {
                            position = spawn.position;
                        }
                        else
                        {
                            Physics.Raycast(new Vector3(3f, 100f, 3f), Vector3.down, out m_pGenericHit, 150f, Consts.LM_PLAYER_PLATFORM);
                            if(m_pGenericHit.collider != null)
                            {
                                position = m_pGenericHit.point + Vector3.up * C_ANIMATION_DAMPING;
                            }
                            else
                            {
                                position = new Vector3(3f, 1f, 3f);
                            }
                        }
                    }
                    SceneUIManager.ShowMessage("If this infinity fall is repeatable, please report the bug on our Steam forum.");
                }
            }
            else
            {
                // Outside a fall the ground point is refreshed whenever the fall detector sees
                // floor, throttled through FrameIsUpdatable(8).
                if (m_fallDetector.hasFloor && CoreManager.FrameIsUpdatable(8))
                {
                    m_pLastGroundPos = position;
                }
            }
        }

        // Update Control
        protected void UpdateControl()
        {
            // Update horizontal and vertical
            if (Control.isJoystick && SceneUIManager.inGame == false)
            {
                // Gamepad movement is ignored outside the game screen; keyboard movement is not.
                m_pInputHorizontal = 0;
                m_pInputVertical = 0;
            }
            else
            {
                m_pInputHorizontal = Control.moveRight;
                m_pInputVertical = -Control.moveForward;
            }

            // Camera-relative input clamped to length 1 so diagonals are not faster: (1, 1)
            // becomes about (0.71, 0.71).
            m_pMoveDirection = Vector3.ClampMagnitude(m_pInputHorizontal * m_pScreenMovementRight + m_pInputVertical * m_pScreenMovementForward, 1f);
            m_pMoveDirectionNormalized = m_pMoveDirection.normalized;
            m_pHasDirectionInput = m_pMoveDirection.sqrMagnitude > 0.0001f;

            // Update player states based on controls
            if (isAnimControlable)
            {
                if (Control.isJoystick ? SceneUIManager.inGame : SceneUIManager.isInFullscreenMenu == false)
                {
                    // Crouch Trigger
                    if (Control.crouch)
                    {
                        // Crouch toggles; standing up also ends listening mode.
                        m_pIsCrouching = !m_pIsCrouching;
                        if(!m_pIsCrouching) m_pHearing = false;
                        SetBoundsCollider(m_pMovementType == MovementType.Crouch ?
                            m_boundsCrouchCollider : m_boundsCollider);
                    }

                    // Running Trigger
                    if (Control.isJoystick)
                    {
                        m_pControlRunning = Control.run;
                    }
                    else
                    {
                        // Keyboard running: runToggle flips the persistent mode and holding run
                        // inverts it while held. Mode off with run held gives running; mode on
                        // with run held gives walking.
                        m_pRunEnabled = Control.runToggle ? !m_pRunEnabled : m_pRunEnabled;
                        m_pControlRunning = Control.run ? !m_pRunEnabled : m_pRunEnabled;
                    }

                    // Hearing Trigger
                    if (Control.hearing)
                    {
                        // Listening toggles, and switching it off also stands up. The following
                        // lines keep it only while crouched or not running and outside vehicles,
                        // and listening forces a crouch.
                        m_pHearing = !m_pHearing;
                        if (!m_pHearing)
                        {
                            m_pIsCrouching = false;
                        }
                    }
                    
                    // Control hearing and running mode
                    m_pHearing = (m_pIsCrouching || !m_pControlRunning) && !isInVehicle && m_pHearing;

                    if (m_pHearing && !m_pIsCrouching)
                    {
                        m_pIsCrouching = true;
                    }

                    // Running is granted only without crouch, shooting, placement, listening or
                    // overload, with stamina left, and without serious conditions: bleeding type 3
                    // or more, burns or fractures 2 or more, or poisoning 3 or more all prevent
                    // it.
                    m_pControlRunning = m_pControlRunning && !m_pIsCrouching && !isShootingNow && !isInUseObject && !isHearing &&
                        !isOverload && stamina > 0f && playerData.bleedingType < 3 && playerData.burnsType < 2 && playerData.fracturesType < 2 && playerData.poisoningType < 3;
                    
                    // While actually running the face turns to the move direction; otherwise it
                    // follows the cursor.
                    if (m_pControlRunning && m_pSpeed > 0f)
                    {
                        m_pTargetLookDirection = m_pMoveDirectionNormalized;
                    }
                    else
                    {
                        m_pTargetLookDirection = (m_pCursorWorldPos - transform.position).normalized;
                    }

                    // Jump Trigger
                    if (Control.jump && stamina >= Consts.C_STAMINA_JUMP_CONSUMPTION)
                    {
                        playerData.OnJump();
                        m_pInJumpSequence = true;
                        // A running jump sets the jump action directly; a standing jump goes
                        // through JumpEnter to pick a dodge direction. Either needs at least
                        // Consts.C_STAMINA_JUMP_CONSUMPTION stamina.
                        if (m_pIsRunning)
                        {
                            animActionType = C_ACT_JUMP;
                        }
                        else
                        {
                            JumpEnter();
                        }
                    }
                }
            }

            // Calculate noise distance
            if (isInVehicle) m_pNoise = 0;
            else
            {
                // Noise radius: current speed over the gait's base speed, times the matching
                // moveNoise component (x crouch, y walk, z run), scaled inside buildings, so
                // walking at exactly walkSpeed gives moveNoise.y. The value lerps at 6 ×
                // deltaTime, snaps to 0 below 0.01 and to moveNoise.z within 0.01 of it.
                float v = 0;
                if (m_pIsRunning) v = m_pSpeed / chrInfo.runSpeed * moveNoise.z;
                else if (m_pIsCrouching) v = m_pSpeed / chrInfo.crouchSpeed * moveNoise.x;
                else v = m_pSpeed / chrInfo.walkSpeed * moveNoise.y;
                if (isInBuilding) v *= Tools.CalcAverageBuildingMoveNoise(activedFloors);

                m_pNoise = Mathf.Lerp(m_pNoise, v, CoreManager.deltaTime * C_NOISE_SPEED);
                if (m_pNoise < 0.01f) m_pNoise = 0f;
                else if (m_pNoise > moveNoise.z - 0.01f) m_pNoise = moveNoise.z;
            }
            
            // The aim target is highlighted on every frame it stays aimed.
            if (m_pAimTarget != null)
            {
                m_pAimTarget.Highlight();
            }
            
            UpdateAction();
        }

        /// <summary>
        /// During a fall, landing is detected once vertical speed is back above -3.4 and the
        /// detector sees floor; the rise in vertical speed since the last physics step picks the
        /// landing variation: above 9 gives 4, above 7.4 gives 3, above 5.4 gives 2, else 1.
        /// Example: -10 last step and -0.5 now is 9.5, so 4.
        /// </summary>
        private void UpdatePhysicalMove()
        {
            if (isInEntity) return;
            
            // Check if detects the ground in fall sequence
            if (m_pInFallSequence)
            {
                if (m_pRigidbody.velocity.y > C_FALL_SPEED_THRESHOLD && m_fallDetector.hasFloor)
                {
                    float vert = m_pRigidbody.velocity.y - m_pVelocity.y;
                    if (vert > 9f)
                    {
                        actionVariation = 4;
                    }
                    else if (vert > 7.4f)
                    {
                        actionVariation = 3;
                    }
                    else if (vert > 5.4f)
                    {
                        actionVariation = 2;
                    }
                    else
                    {
                        actionVariation = 1;
                    }
                }
            }
            m_pVelocity = m_pRigidbody.velocity;

            // When the player goes to the air state, set the [Fall Mode]
            if (!m_pInFallSequence)
            {
                // A fall starts on fast downward speed with no ground under GroundTest, or
                // whenever the fall detector loses the floor.
                if ((m_pVelocity.y < C_FALL_SPEED_THRESHOLD && !GroundTest()) || !m_fallDetector.hasFloor)
                {
                    EnterFall();
                }
            }

            m_pGrounded = m_pVelocity.y > C_FALL_SPEED_THRESHOLD;
            
            // Update speed
            Vector3 velocity = m_pVelocity;
            velocity.y = 0;
            // Horizontal speed only; values below 0.001 count as 0, which the standing-still check
            // for the snow target relies on.
            m_pSpeed = velocity.sqrMagnitude > 0.000001f ? velocity.magnitude : 0f;
        }

        /// <summary>
        /// Turns the face toward the target look direction and sets the body yaw from it, dropping
        /// pitch and roll, then rebuilds the forward/right pairs for body and face used by
        /// animation and IK.
        /// </summary>
        private void UpdateBody()
        {
            if(m_pTargetLookDirection != Vector3.zero)
            {
                m_pRealFaceDirection = Vector3.Slerp(m_pRealFaceDirection, m_pTargetLookDirection,
                    Time.deltaTime * (m_pIsRunning ? C_RUNNING_ROTATION_SPEED : C_ROTATION_SPEED)).normalized;
                m_pRealBodyDirection = m_pRealFaceDirection;
            }

            // Update body rotation
            m_pTransform.rotation = Quaternion.Euler(0, Tools.HorizontalAngle(m_pRealBodyDirection), 0);

            // Update direction
            m_pCurrentForward = m_pRealBodyDirection;
            m_pCurrentRight = (Consts.Q_RIGHT * m_pCurrentForward).normalized;

            m_pRealFaceForward = m_pRealFaceDirection;
            m_pRealFaceRight = (Consts.Q_RIGHT * m_pRealFaceForward).normalized;
        }

        /// <summary>
        /// Ray from 1 unit above the feet, 2 units long, so it finds platforms up to 1 unit below
        /// the player.
        /// </summary>
        private bool GroundTest()
        {
            m_pGroundTestRay = new Ray(transform.position + Vector3.up, Vector3.down);
            return Physics.Raycast(m_pGroundTestRay, 2f, Consts.LM_PLAYER_PLATFORM);
        }

        /// <summary>
        /// Writes crouch, movement, run and vertical speed to the animator and applies the equip
        /// and jump curves.
        /// </summary>
        private void UpdateAnimation()
        {
            if (m_animator == null) return;

            // Update animation parameters
            m_animator.SetBool(_apCrouch, m_pIsCrouching);

            // Set movement direction
            if (m_pHasDirectionInput)
            {
                // Forward and Strafe are the move direction projected onto body forward and right;
                // moving straight sideways gives Forward 0 and Strafe ±1. Both are damped over 0.1
                // seconds.
                m_animator.SetFloat(_apForward, Vector3.Dot(m_pCurrentForward, m_pMoveDirectionNormalized), C_ANIMATION_DAMPING, Time.deltaTime); // Set the animator speed x
                m_animator.SetFloat(_apStrafe, Vector3.Dot(m_pCurrentRight, m_pMoveDirectionNormalized), C_ANIMATION_DAMPING, Time.deltaTime); // Set the animator speed z
                m_animator.SetFloat(_apInputVector, m_pMoveDirection.magnitude);
            }
            else
            {
                m_animator.SetFloat(_apForward, 0f, C_ANIMATION_DAMPING, Time.deltaTime);
                m_animator.SetFloat(_apStrafe, 0f, C_ANIMATION_DAMPING, Time.deltaTime);
                m_animator.SetFloat(_apInputVector, 0);
            }

            // Set sprint stance
            m_animator.SetBool(_apRun, m_pControlRunning && (m_pIsRunning || Vector3.Dot(m_pRealBodyDirection, m_pMoveDirectionNormalized) > 0.9f));

            // Update vertical speed
            m_animator.SetFloat(_apVerticalSpeed, m_pVelocity.y);

            // Weapon change curve
            if (m_pInChangeWeaponSequence)
            {
                // During an equip state the LayerCurve parameter is copied into the stance layer
                // weight, fading the new stance in.
                if (_asEquipList.Contains(m_animator.GetCurrentAnimatorStateInfo(AL_WEAPON_CHANGE).shortNameHash))
                {
                    m_pAPValue = m_animator.GetFloat(_apLayerCurve);
                    m_animator.SetLayerWeight(m_pCurrentLayer, m_pAPValue);
                }
            }

            // Update collider height by jump curve
            if (m_pInJumpSequence)
            {
                // Jump curves reshape the capsule: height = start × (1 + ColliderHeight), so 2 ×
                // (1 − 0.25) = 1.5, and the center rises by JumpHeight.
                m_pAPValue = m_animator.GetFloat(_apColliderHeight);
                m_pCapsuleCollider.height = m_pStartColliderHeight * (1f + m_pAPValue);

                m_pAPValue = m_animator.GetFloat(_apJumpHeight);
                m_pCapsuleCollider.center = m_pStartColliderCenter + new Vector3(0f, m_pAPValue, 0f);
            }
        }

        /// <summary>
        /// Resets the action integer and fires CancelAction in the animator.
        /// </summary>
        private void CancelAnimAction(bool immediately = false)
        {
            animActionType = C_ACT_NONE;
            m_animator.SetTrigger(_apCancelAction);
        }

        /// <summary>
        /// Recoil from weapon stats: duration = weight / 10000 seconds, distance = duration × 7.5 /
        /// damage. Weight 3000 and damage 30 give 0.3 seconds and 0.075.
        /// </summary>
        private void CalculateWeaponIK()
        {
            WeaponItemData itemData = activeWeapon.weaponData;
            m_pRecoilBackTime = itemData.weight / 10000f;
            m_pRecoilAmount = (m_pRecoilBackTime * 7.5f) / itemData.damage;
        }

        /// <summary>
        /// Hand IK for the rifle stance and the pistol stance when not running, skipped during
        /// action sequences and reloads. Within the recoil duration the right hand is pulled back
        /// along the face direction by amount × (1 − (t / T)^¼): full at the shot, about 16 %
        /// halfway. The left hand is pinned to the weapon's left-hand pivot, with weight APValue²
        /// during an equip state.
        /// </summary>
        private void UpdateIK()
        {
            if (isInActionSequence || actionTypeInternal == ActionType.Reload) return;

            if (m_pCurrentLayer == AL_RIFLE || (m_pCurrentLayer == AL_PISTOL && !m_pIsRunning))
            {
                if (activeWeapon != null && activeWeapon.weapon != null)
                {
                    WeaponItem weapon = activeWeapon.weapon;
                    if (m_pLastShootTime + m_pRecoilBackTime > Time.time)
                    {
                        m_pRecoilOffset = m_pRealFaceForward * (m_pRecoilAmount * (1f - Mathf.Sqrt(Mathf.Sqrt((Time.time - m_pLastShootTime) / m_pRecoilBackTime))));
                        m_animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1f);
                        m_animator.SetIKPosition(AvatarIKGoal.RightHand, m_handsPivots[3].position - m_pRecoilOffset);
                    }

                    if (weapon.m_leftHandPivot != null)
                    {
                        if (m_pInChangeWeaponSequence && _asEquipList.Contains(m_animator.GetCurrentAnimatorStateInfo(AL_WEAPON_CHANGE).shortNameHash))
                        {
                            m_animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, m_pAPValue * m_pAPValue);
                        }
                        else
                        {
                            m_animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1f);
                        }
                        m_animator.SetIKPosition(AvatarIKGoal.LeftHand, weapon.m_leftHandPivot.position - m_pRecoilOffset);
                    }
                }
            }
        }

        //-----------------------------------------------------------
        // Animation interfaces
        //-----------------------------------------------------------

        public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // On the current stance layer: Sprint marks running; during a jump, jump states clear
            // the action integer and any other state ends the jump; a melee state records the
            // attack and stands the player up. On the attack layer the last state hash is kept for
            // the reload and cancel checks.
            if (layerIndex == m_pCurrentLayer)
            {
                if (stateInfo.shortNameHash == _asSprint)
                {
                    m_pIsRunning = true;
                }
                else if (m_pInJumpSequence)
                {
                    if (m_pASJumpList.Contains(stateInfo.shortNameHash))
                    {
                        animActionType = C_ACT_NONE;
                    }
                    else
                    {
                        JumpExit();
                    }
                }
                else if (m_pASFightingList.Contains(stateInfo.shortNameHash))
                {
                    m_pLastMeleeAttackLayer = layerIndex;
                    m_pLastMeleeAttackAnimation = stateInfo.shortNameHash;
                    if (m_pIsCrouching) m_pIsCrouching = false;
                }
            }
            else if(layerIndex == AL_ATTACK)
            {
                m_pLastAttackLayerAnimHash = stateInfo.shortNameHash;
            }
        }

        /// <summary>
        /// Empty; required by IAnimSMBListener, as are the other empty callbacks below.
        /// </summary>
        public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        /// <summary>
        /// Leaving Sprint ends running. Then only the first match applies: leaving a landing state
        /// ends the fall, leaving the recorded melee state ends isInMeleeAttack, leaving the throw
        /// state on the attack layer ends the throw sequence.
        /// </summary>
        public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (m_pIsRunning && stateInfo.shortNameHash == _asSprint)
            {
                m_pIsRunning = false;
            }
            if (m_pInFallSequence && m_pASLandingList.Contains(stateInfo.shortNameHash))
            {
                m_pInFallSequence = false;
            }
            else if(layerIndex == m_pLastMeleeAttackLayer && stateInfo.shortNameHash == m_pLastMeleeAttackAnimation)
            {
                m_pLastMeleeAttackAnimation = 0;
            }
            else if(m_pInThrowSequence && layerIndex == AL_ATTACK && stateInfo.shortNameHash == _asThrow)
            {
                m_pInThrowSequence = false;
            }
        }

        public void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
        }

        public void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
        }

        // Player melee sound binds
        private void OnAttack(int i)
        {
            // For event consistance
            animActionType = C_ACT_NONE;

            // The action integer is reset first, which lets canAnimAttack pass again. Melee attack
            // types hit through MeleeAttack from a hand, leg or weapon pivot; any other type
            // throws the active item.
            if(m_pAttackType == AttackType.Melee || m_pAttackType == AttackType.MeleeWeapon)
            {
                BaseObject target = m_pTarget.target;

                // A melee weapon without a character target tries the aim target as a resource:
                // impact sound, and when the tool class matches, extraction, an impact effect and
                // tool wear, then a return without a melee hit.
                if (target == null && m_pAttackType == AttackType.MeleeWeapon )
                {
                    // If is a tool and have no target, search for a resource gathering
                    ResourceSource resource = m_pAimTarget as ResourceSource;
                    if (resource != null)
                    {
                        MaterialInfo material = InfoManager.GetMaterialInfo(resource.materialType);
                        if (material.type != MaterialType.BlackHole)
                        {
                            AudioManager.PlayEffect(material.GetRandomArmedImpactSound(chrData.armedType), m_handsPivots[1].position);
                        }

                        InventorySlot slot = activeWeapon;
                        bool extract = false;
                        if (slot != null && slot.isEquiped && 
                            resource.toolClass != Types.TOOL_CLASS_NONE &&
                            slot.toolClass == resource.toolClass)
                        {
                            ExtractResourceData extractData = new ExtractResourceData(this, resource, slot, gatheringSkill, 0f);
                            ExtractResource(extractData);
                            Collider c = resource.collider;
                            if(c != null)
                            {
                                Vector3 vec = c.ClosestPointOnBounds(m_handsPivots[1].position);
                                Impact.Spawn(vec, (m_handsPivots[1].position - vec).normalized, material);
                            }
                            extract = true;
                        }
                        
                        // Each extraction costs one resource point; a depleted tool is removed
                        // from the inventory with a broken-item message.
                        if (extract)
                        {
                            if (slot != null && slot.isEquiped)
                            {
                                slot.inventoryItem.DecreaseResource(1);
                                if (slot.inventoryItem.isDepleted)
                                {
                                    InventoryItem inventoryItem = slot.inventoryItem;
                                    if (inventory.Remove(inventoryItem))
                                    {
                                        if (SceneManager.instance != null)
                                        {
                                            SceneManager.instance.LogError(this, string.Format(Tr.T("player.item_broken"), inventoryItem.name));
                                        }
                                    }
                                }
                            }
                            return;
                        }
                    }
                }

                // When have no target, Will performe a shot whatever it hits but will return success based on the WeaponItem of the yet equiped weapon.
                // Always ignore player and actor hitColliders by "LM_PLAYER_MELEE".
                Transform attackPivot;
                // Unarmed index i: 0–2 pick a hand pivot, 3 and up a leg pivot, so i = 4 uses
                // m_legsPivots[1].
                if (m_pAttackType == AttackType.Melee)
                {
                    // Get the closest position of upper body hands/legs, player performs actionArea Martial art
                    attackPivot = i < 3 ? m_handsPivots[i] : m_legsPivots[i - 3].pivot;
                }
                else
                {
                    // Get barrel of activeWeapon if has one, if not get one of upper hand pivots
                    if (activeWeapon != null && activeWeapon.isEquiped)
                    {
                        WeaponItem weapon = activeWeapon.weapon;
                        if (weapon != null && weapon.m_barrel != null)
                            attackPivot = activeWeapon.weapon.m_barrel;
                        else
                            attackPivot = m_handsPivots[1];
                    }
                    else
                    {
                        attackPivot = m_handsPivots[1];
                    }
                }

                // Wear applies only when the melee hit lands.
                if (MeleeAttack(attackPivot, Consts.LM_PLAYER_MELEE, target))
                {
                    InventorySlot slot = activeWeapon;
                    if (slot != null && slot.isEquiped)
                    {
                        slot.inventoryItem.DecreaseResource(1);
                        if (slot.inventoryItem.isDepleted)
                        {
                            InventoryItem inventoryItem = slot.inventoryItem;
                            if (inventory.Remove(inventoryItem))
                            {
                                if (SceneManager.instance != null)
                                {
                                    SceneManager.instance.LogError(this, string.Format(Tr.T("player.item_broken"), inventoryItem.name));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                ThrowItem();
            }
        }

        /// <summary>
        /// Starts an attack with the active weapon. While running it does nothing and reports true.
        /// Firearms must succeed in Shot, unarmed and melee need enough stamina, throwables always
        /// pass; on success the stance layer picks the animation, on failure the result message is
        /// logged.
        /// </summary>
        private bool Attack()
        {
            if (m_pIsRunning) return true;

            m_pHearing = false;
            FinishUseObject();
            actionTypeInternal = ActionType.Attack;

            ShotResult result;
            int weaponType = GetActiveWeaponType();
            if (weaponType != Types.WEAPON_NO_WEAPON && weaponType != Types.WEAPON_MELEE && weaponType != Types.WEAPON_THROW)
            {
                result = activeWeapon.weapon.Shot(m_pTarget);
            }
            else if (weaponType == Types.WEAPON_NO_WEAPON)
            {
                // Unarmed
                result = new ShotResult(stamina >= Consts.C_STAMINA_MELEE_CONSUMPTION, string.Empty, 0);
            }
            else if (weaponType == Types.WEAPON_MELEE)
            {
                result = new ShotResult(stamina >= activeWeapon.weaponData.staminaConsumption, string.Empty, 0);
            }
            else
            {
                // Thrown
                result = new ShotResult(true, string.Empty, 0);
            }

            if (result.success)
            {
                m_pAttackType = ItemTools.GetWeaponAttackType(weaponType);
                switch (m_pCurrentLayer)
                {
                    case AL_NO_WEAPON:
                        if (weaponType == Types.WEAPON_THROW)
                        {
                            ThrowObject();
                        }
                        else
                        {
                            // Variation 2 outside a melee attack, or any right-set variation,
                            // switches to a random left one; anything else gets a random right
                            // one, so consecutive strikes alternate sides.
                            if (actionVariation == 2 && !isInMeleeAttack)
                            {
                                actionVariation = m_pMartialLeft[UnityEngine.Random.Range(0, m_pMartialLeft.Length)];
                            }
                            else if (m_pMartialRight.Contains(actionVariation))
                            {
                                actionVariation = m_pMartialLeft[UnityEngine.Random.Range(0, m_pMartialLeft.Length)];
                            }
                            else
                            {
                                actionVariation = m_pMartialRight[UnityEngine.Random.Range(0, m_pMartialRight.Length)];
                            }
                            animActionType = C_ACT_MELEE_ATTACK;
                            playerData.OnMeleeAttack();
                        }
                        break;
                    case AL_MELEE:
                        // A wood tool on a tree uses variation 1. After a combo, the next attack
                        // outside a melee attack is a right strike, while inside one the variation
                        // stays; after a right strike comes left or combo at random; otherwise
                        // right or combo at random.
                        if (CheckForTreeTarget())
                        {
                            actionVariation = 1;
                        }
                        else if (m_pMeleeCombo.Contains(actionVariation))
                        {
                            if (!isInMeleeAttack)
                            {
                                actionVariation = m_pMeleeRight[UnityEngine.Random.Range(0, m_pMeleeRight.Length)];
                            }
                        }
                        else if (m_pMeleeRight.Contains(actionVariation))
                        {
                            if (UnityEngine.Random.Range(0, 2) == 0)
                            {
                                actionVariation = m_pMeleeLeft[UnityEngine.Random.Range(0, m_pMeleeLeft.Length)];
                            }
                            else
                            {
                                actionVariation = m_pMeleeCombo[UnityEngine.Random.Range(0, m_pMeleeCombo.Length)];
                            }
                        }
                        else if (UnityEngine.Random.Range(0, 2) == 0)
                        {
                            actionVariation = m_pMeleeRight[UnityEngine.Random.Range(0, m_pMeleeRight.Length)];
                        }
                        else
                        {
                            actionVariation = m_pMeleeCombo[UnityEngine.Random.Range(0, m_pMeleeCombo.Length)];
                        }
                        animActionType = C_ACT_MELEE_ATTACK;
                        playerData.OnMeleeAttack();
                        break;
                    // Ranged stances only set shot timing; isShootingNow then blocks attacks and
                    // running until attackRate has passed, e.g. rate 0.5 at time 10 blocks until
                    // 10.5.
                    case AL_PISTOL:
                        m_pLastShootTime = Time.time;
                        m_pNextShootTime = m_pLastShootTime + activeWeapon.weaponData.attackRate;
                        break;
                    case AL_RIFLE:
                        m_pLastShootTime = Time.time;
                        m_pNextShootTime = m_pLastShootTime + activeWeapon.weaponData.attackRate;
                        break;
                }
                return true;
            }

            if (!result.message.IsEmpty() && SceneManager.instance != null)
            {
                SceneManager.instance.LogError(this, result.message);
            }
            return false;
        }

        /// <summary>
        /// True only when no character is targeted, the aim target is a wood-class resource and the
        /// active weapon is a wood tool.
        /// </summary>
        private bool CheckForTreeTarget()
        {
            if (m_pTarget.target != null || m_pAimTarget == null) return false;

            ResourceSource resource = m_pAimTarget as ResourceSource;
            return resource != null && resource.toolClass == Types.TOOL_CLASS_WOOD && activeWeapon.toolClass == Types.TOOL_CLASS_WOOD;
        }

        /// <summary>
        /// Ends any jump, clears the variation, weapon change and running, and fires StartFalling;
        /// OnStateExit ends the fall when a landing state finishes.
        /// </summary>
        private void EnterFall()
        {
            m_pInFallSequence = true;
            JumpExit();
            actionVariation = 0;
            m_pInChangeWeaponSequence = false;
            m_pIsRunning = false;
            m_animator.SetTrigger(_apStartFalling);
        }

        /// <summary>
        /// Plays the reload state only when the weapon accepts Reload; the action then stays Reload
        /// until something returns it to Idle.
        /// </summary>
        private void ReloadWeapon()
        {
            // Check and send reload command
            if (activeWeapon != null && activeWeapon.weapon.Reload())
            {
                m_animator.Play(_asReloading, AL_ATTACK);
                actionTypeInternal = ActionType.Reload;
            }
        }

        /// <summary>
        /// Writes the throw action straight to the animator, bypassing animActionType, and marks
        /// the throw sequence that OnStateExit ends.
        /// </summary>
        private void ThrowObject()
        {
            m_animator.SetInteger(_apAction, C_ACT_THROW);
            m_pInThrowSequence = true;
        }

        /// <summary>
        /// Gravity on for any nonzero value, off for 0; JumpExit turns it back on.
        /// </summary>
        private void SwitchGravity(int val)
        {
            if (m_pRigidbody != null)
            {
                m_pRigidbody.useGravity = val != 0;
            }
        }

        // Jump Logic       
        private void JumpEnter()
        {
            // Update collider
            m_pIsCrouching = false;

            // Update movement
            if (m_pHasDirectionInput)
            {
                // Dodge variation by the stronger input axis relative to the body: backward 1,
                // forward 2, left 3, right 4, and 1 with no input. Input mostly to the right makes
                // |right| > |forward| with right positive, giving 4.
                float forward = Vector3.Dot(m_pCurrentForward, m_pMoveDirectionNormalized);
                float right = Vector3.Dot(m_pCurrentRight, m_pMoveDirectionNormalized);
                if (Mathf.Abs(right) < Mathf.Abs(forward))
                {
                    actionVariation = Mathf.Sign(forward) < 0 ? 1 : 2;
                }
                else
                {
                    actionVariation = Mathf.Sign(right) < 0 ? 3 : 4;
                }
            }
            else
            {
                actionVariation = 1;
            }

            // Activate jump on Animator
            animActionType = C_ACT_JUMP;
        }

        /// <summary>
        /// Clears the jump flag and action, restores the collider's start size and makes sure
        /// gravity is on.
        /// </summary>
        private void JumpExit()
        {
            m_pInJumpSequence = false;
            animActionType = C_ACT_NONE;
            m_pCapsuleCollider.height = m_pStartColliderHeight;
            m_pCapsuleCollider.center = m_pStartColliderCenter;
            if(m_pRigidbody != null && !m_pRigidbody.useGravity)
            {
                m_pRigidbody.useGravity = true;
            }
        }

        /// <summary>
        /// Changes the player weapon.
        /// </summary>
        /// <param name="nextWeapon">Weapon slot to activate (null for unarmed).</param>
        /// <param name="noAnimation">Change weapon immediately without playing the equip animation.</param>
        public void ChangeWeapon(InventorySlot nextWeapon, bool noAnimation = false)
        {
            // No-op when the target slot is empty or already active, or when switching unarmed to
            // unarmed.
            if ((nextWeapon != null && (nextWeapon.item == null || nextWeapon == activeWeapon)) ||
                (activeWeapon == null && nextWeapon == null)) return;
            if (noAnimation)
            {
                ActivateWeapon(nextWeapon, true);
            }
            else
            {
                actionTypeInternal = ActionType.ChangeWeapon;
                m_pInChangeWeaponSequence = true;
                m_pNextWeapon = nextWeapon;
                // The top equip animation plays when leaving the rifle stance or drawing a rifle
                // from unarmed, the bottom one otherwise.
                if (m_pCurrentLayer == AL_RIFLE || (activeWeapon == null && GetLayerByWeapon(nextWeapon) == AL_RIFLE))
                {
                    m_animator.Play(_asEquipTop, AL_WEAPON_CHANGE);
                }
                else
                {
                    m_animator.Play(_asEquipBottom, AL_WEAPON_CHANGE);
                }
            }
        }

        /// <summary>
        /// Swaps stances mid-equip. Moving between the rifle and another weapon passes through
        /// unarmed: DoubleWeaponChange is triggered, unarmed activated and the flag set, and the
        /// next call activates the real weapon. Other swaps activate the next weapon at once. The
        /// old layer is zeroed and the equip curve fades the new one in.
        /// </summary>
        private void OnChangeLayer()
        {
            if (m_pDoubleWeaponChange)
            {
                m_pDoubleWeaponChange = false;
                m_animator.SetLayerWeight(m_pCurrentLayer, 0.0f);
                ActivateWeapon(m_pNextWeapon);
                m_animator.SetLayerWeight(m_pCurrentLayer, 1.0f);
            }
            else
            {
                int layer = GetLayerByWeapon(m_pNextWeapon);
                m_animator.SetLayerWeight(m_pCurrentLayer, 0.0f);
                if (m_pCurrentLayer != layer &&
                    ((layer == AL_RIFLE && activeWeapon != null) ||
                    (m_pCurrentLayer == AL_RIFLE && m_pNextWeapon != null)))
                {
                    m_animator.SetTrigger(_apDoubleWeaponChange);
                    ActivateWeapon(null);
                    m_pDoubleWeaponChange = true;
                }
                else
                {
                    ActivateWeapon(m_pNextWeapon);
                    m_pNextWeapon = null;
                }
            }
        }

        /// <summary>
        /// Ends the weapon change; during a double change this waits until the second pass has
        /// cleared the flag.
        /// </summary>
        private void OnChangeLayerEnd()
        {
            if (!m_pDoubleWeaponChange)
            {
                m_animator.SetLayerWeight(m_pCurrentLayer, 1.0f);
                m_pInChangeWeaponSequence = false;
                actionTypeInternal = ActionType.Idle;
            }
        }

        /// <summary>
        /// Stance layer by weapon type: melee gives AL_MELEE, pistol AL_PISTOL, throwable or none
        /// AL_NO_WEAPON, and every other type AL_RIFLE.
        /// </summary>
        private int GetLayerByWeapon(WeaponItem weapon)
        {
            if (weapon == null) return AL_NO_WEAPON;

            switch (weapon.weaponType)
            {
                case Types.WEAPON_MELEE: return AL_MELEE;
                case Types.WEAPON_PISTOLET: return AL_PISTOL;
                case Types.WEAPON_THROW:
                    return AL_NO_WEAPON;
                default: return AL_RIFLE;

            }
        }

        private int GetLayerByWeapon(InventorySlot weaponSlot)
        {
            return GetLayerByWeapon(weaponSlot == null ? null : weaponSlot.weapon);
        }

        public Quaternion screenMovementSpace { get { return m_pScreenMovementSpace; } }
        public Vector3 cursorScreenPos { get { return m_pCursorScreenPos; } }
        public Vector3 cursorWorldPos { get { return m_pCursorWorldPos; } }
        /// <summary>
        /// Blocks control while airborne, falling, jumping, changing weapon or throwing;
        /// isAnimControlable and canInteract derive from it.
        /// </summary>
        public bool isInActionSequence
        {
            get { return !m_pGrounded || m_pInFallSequence || m_pInJumpSequence || m_pInChangeWeaponSequence || m_pInThrowSequence; }
        }
        public bool isFalling { get { return m_pInFallSequence; } }
        public bool isJumping { get { return m_pInJumpSequence; } }
        /// <summary>
        /// True until the attack-rate delay after the last pistol or rifle shot has passed.
        /// </summary>
        public bool isShootingNow { get { return m_pNextShootTime > Time.time; } }
        public bool isThrowingNow { get { return m_pInThrowSequence; } }
        public bool isRunning { get { return m_pIsRunning; } }
        public bool isHearing { get { return m_pHearing; } }
        /// <summary>
        /// A gamepad needs the in-game UI state; a mouse needs no full-screen menu and no window
        /// under the cursor.
        /// </summary>
        public bool isCursorEnabled
        {
            get
            {
                return Control.isJoystick ? 
                SceneUIManager.state == UIState.InGame :
                SceneUIManager.state != UIState.FullScreenMenu && !SceneUIManager.isMouseOverWindow;
            }
        }
        public bool isAnimControlable { get { return !isInActionSequence; } }
        public bool isInMeleeAttack { get { return m_pLastMeleeAttackAnimation != 0; } }
        public bool canInteract { get { return !isInActionSequence && !isInMeleeAttack; } }
        /// <summary>
        /// Attacks need no action sequence, no animator action, no running and no shot cooldown.
        /// </summary>
        public bool canAnimAttack
        {
            get
            {
                return !isInActionSequence && animActionType == C_ACT_NONE && !isRunning && !isShootingNow;
            }
        }
        // Fire and the placing confirm share a button: while an object is being placed, the press places it.
        public bool canAttack { get { return canAnimAttack && !isInUseObject && (Control.isJoystick ? SceneUIManager.inGame : !SceneUIManager.isMouseOverWindow); } }

        #region AnimationParameter Update
        /// <summary>
        /// Writes through to the animator's Action integer, so the animator must exist when it is
        /// set.
        /// </summary>
        private int animActionType
        {
            get { return m_pAnimActionType; }
            set
            {
                m_pAnimActionType = value;
                m_animator.SetInteger(_apAction, m_pAnimActionType);
            }
        }
        /// <summary>
        /// Writes through to the animator's ActionVariation integer.
        /// </summary>
        private int actionVariation
        {
            get { return m_pActionVariation; }
            set
            {
                m_pActionVariation = value;
                m_animator.SetInteger(_apActionVariation, m_pActionVariation);
            }
        }
        #endregion
        /// <summary>
        /// Explicit interface member exposing the inherited isInBuilding to the noise system.
        /// </summary>
        bool INoiseSource.isInBuilding { get { return isInBuilding; } }
    }
}
