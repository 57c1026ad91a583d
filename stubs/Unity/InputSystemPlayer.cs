// A plain stand-in for the Input System's player and UI parts (not Unity itself): PlayerInput (its
// own copy of a shared asset, paired devices, control scheme, current action map), PlayerInputManager
// (joins a player when a button is pressed on a device no player has), InputUser, the UI input
// module and multiplayer event system, on-screen buttons, InputActionReference and EnhancedTouch.
// PlayerInput does not send per-action messages (OnMove, ...); a touch is a touchscreen's finger down.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
  /// <summary>
  /// Players and the UI share static state. Instantiate parks the index, scheme and device in
  /// statics that OnEnable reads while the clone is created. OnEnable then takes the lowest free
  /// index, clones an asset another player already uses, pairs devices through InputUser records,
  /// enables the default map, sorts itself into the player list and tells PlayerInputManager. The
  /// manager's OnControlsChanged joins players through that same Instantiate path. The UI module
  /// enables only the actions it finds disabled and later disables just those. On-screen controls
  /// count the users of one virtual device per layout and remove that device when the last user
  /// releases it.
  /// </summary>
  public enum PlayerNotifications { SendMessages, BroadcastMessages, InvokeUnityEvents, InvokeCSharpEvents }
  public enum PlayerJoinBehavior { JoinPlayersWhenButtonIsPressed, JoinPlayersWhenJoinActionIsTriggered, JoinPlayersManually }

  /// <summary>Refers to an action of an asset by its "Map/Action" path.</summary>
  public class InputActionReference : ScriptableObject
  {
    [SerializeField] internal InputActionAsset m_Asset;
    [SerializeField] internal string m_ActionPath;

    public InputActionAsset asset => m_Asset;
    public InputAction action => m_Asset == null || string.IsNullOrEmpty(m_ActionPath) ? null : m_Asset.FindAction(m_ActionPath);

    public void Set(InputAction action)
    {
      if (action == null) { m_Asset = null; m_ActionPath = null; return; }
      if (action.actionMap?.asset == null) throw new InvalidOperationException("Action '" + action + "' is not part of an asset");
      m_Asset = action.actionMap.asset;
      m_ActionPath = action.actionMap.name + "/" + action.name;
      name = m_ActionPath;
    }

    public static InputActionReference Create(InputAction action)
    {
      if (action == null) return null;
      InputActionReference r = CreateInstance<InputActionReference>();
      r.Set(action);
      return r;
    }

    public static implicit operator InputAction(InputActionReference reference) => reference?.action;
    public override string ToString() => m_Asset != null ? m_Asset.name + ":" + m_ActionPath : base.ToString();
  }

  /// <summary>One player: a copy of the actions (when another player already uses them), the devices paired to it and its control scheme.</summary>
  public class PlayerInput : MonoBehaviour
  {
    static readonly List<PlayerInput> s_All = new List<PlayerInput>();
    static int s_InitPlayerIndex = -1;
    static string s_InitControlScheme;
    static InputDevice s_InitPairWithDevice;

    [SerializeField] internal InputActionAsset m_Actions;
    [SerializeField] internal string m_DefaultControlScheme;
    [SerializeField] internal string m_DefaultActionMap;
    /// <summary>
    /// Stored but never acted on by this stub's PlayerInput, unlike Unity, which uses it to send
    /// messages or events such as OnDeviceLost and OnControlsChanged.
    /// </summary>
    [SerializeField] internal PlayerNotifications m_NotificationBehavior;
    [SerializeField] internal InputSystemUIInputModule m_UIInputModule;

    int m_PlayerIndex = -1;
    bool m_Enabled;
    bool m_ActionsCopied;
    InputUser m_User;
    string m_CurrentControlScheme;
    InputActionMap m_CurrentActionMap;

    public static ReadOnlyArray<PlayerInput> all => s_All.ToArray();

    /// <summary>The player's actions (its own copy once a second player uses the same asset).</summary>
    public InputActionAsset actions
    {
      get => m_Actions;
      set
      {
        if (m_Actions == value) return;
        if (!m_Enabled) { m_Actions = value; return; }
        DeactivateInput();
        m_User.UnpairDevices();
        m_CurrentActionMap = null;
        m_Actions = value;
        m_ActionsCopied = false;
        InitializeActions();
        AssignUserAndDevices();
        ActivateInput();
      }
    }
    public string defaultActionMap { get => m_DefaultActionMap; set => m_DefaultActionMap = value; }
    public PlayerNotifications notificationBehavior { get => m_NotificationBehavior; set => m_NotificationBehavior = value; }
    public int playerIndex => m_PlayerIndex;
    public InputUser user => m_User;
    public string currentControlScheme => m_CurrentControlScheme;
    public ReadOnlyArray<InputDevice> devices => m_User.valid ? m_User.pairedDevices : new ReadOnlyArray<InputDevice>(new InputDevice[0]);

    /// <summary>The UI module driven by this player's actions.</summary>
    public InputSystemUIInputModule uiInputModule
    {
      get => m_UIInputModule;
      set
      {
        if (m_UIInputModule == value) return;
        if (m_UIInputModule != null && m_UIInputModule.actionsAsset == m_Actions) m_UIInputModule.actionsAsset = null;
        m_UIInputModule = value;
        if (m_UIInputModule != null && m_Actions != null) m_UIInputModule.actionsAsset = m_Actions;
      }
    }

    /// <summary>Setting it disables the previous map and enables the new one.</summary>
    public InputActionMap currentActionMap
    {
      get => m_CurrentActionMap;
      set
      {
        InputActionMap old = m_CurrentActionMap;
        m_CurrentActionMap = null;
        old?.Disable();
        m_CurrentActionMap = value;
        m_CurrentActionMap?.Enable();
      }
    }

    public void SwitchCurrentActionMap(string mapNameOrId)
    {
      if (!m_Enabled) { Debug.LogError("Cannot switch to actions '" + mapNameOrId + "'; input is not enabled"); return; }
      if (m_Actions == null) { Debug.LogError("Cannot switch to actions '" + mapNameOrId + "'; no actions set on PlayerInput"); return; }
      InputActionMap map = m_Actions.FindActionMap(mapNameOrId);
      if (map == null) { Debug.LogError("Cannot find action map '" + mapNameOrId + "' in actions '" + m_Actions + "'"); return; }
      currentActionMap = map;
    }

    /// <summary>Pairs exactly <paramref name="devices"/> with the player and masks its bindings to the scheme's group.</summary>
    public void SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
    {
      if (m_Actions == null) throw new InvalidOperationException("Must set actions on PlayerInput in order to be able to switch control schemes");
      if (!m_User.valid) m_User = InputUser.Create();
      InputControlScheme scheme = FindScheme(controlScheme) ?? throw new ArgumentException("Cannot find control scheme '" + controlScheme + "' in actions '" + m_Actions + "'", nameof(controlScheme));
      m_User.UnpairDevices();
      foreach (InputDevice d in devices ?? new InputDevice[0]) m_User.Pair(d);
      ApplyScheme(scheme);
    }

    public void ActivateInput()
    {
      if (m_CurrentActionMap == null && m_Actions != null && !string.IsNullOrEmpty(m_DefaultActionMap)) SwitchCurrentActionMap(m_DefaultActionMap);
      else m_CurrentActionMap?.Enable();
    }

    public void DeactivateInput()
    {
      m_CurrentActionMap?.Disable();
    }

    /// <summary>Instantiates a player prefab, giving it this index, scheme and device.</summary>
    public static PlayerInput Instantiate(GameObject prefab, int playerIndex = -1, string controlScheme = null, int splitScreenIndex = -1, InputDevice pairWithDevice = null)
    {
      if (prefab == null) throw new ArgumentNullException(nameof(prefab));
      // splitScreenIndex is accepted but never stored or used here, unlike Unity, where it sets
      // the player's split-screen slot.
      s_InitPlayerIndex = playerIndex;
      s_InitControlScheme = controlScheme;
      s_InitPairWithDevice = pairWithDevice;
      try
      {
        GameObject clone = Object.Instantiate(prefab);
        PlayerInput p = clone.GetComponentInChildren<PlayerInput>(true);
        if (p == null)
        {
          Destroy(clone);
          throw new ArgumentException("The GameObject does not have a PlayerInput component", nameof(prefab));
        }
        return p;
      }
      finally
      {
        s_InitPlayerIndex = -1;
        s_InitControlScheme = null;
        s_InitPairWithDevice = null;
      }
    }

    void OnEnable()
    {
      m_Enabled = true;
      m_PlayerIndex = s_InitPlayerIndex >= 0 ? s_InitPlayerIndex : Enumerable.Range(0, s_All.Count + 1).First(i => s_All.All(p => p.m_PlayerIndex != i));
      InitializeActions();
      AssignUserAndDevices();
      ActivateInput();
      s_All.Add(this);
      s_All.Sort((a, b) => a.m_PlayerIndex.CompareTo(b.m_PlayerIndex));
      PlayerInputManager.instance?.NotifyPlayerJoined(this);
    }

    void OnDisable()
    {
      m_Enabled = false;
      s_All.Remove(this);
      PlayerInputManager.instance?.NotifyPlayerLeft(this);
      DeactivateInput();
      m_User.UnpairDevicesAndRemoveUser();
      m_User = default;
      m_CurrentControlScheme = null;
      m_PlayerIndex = -1;
    }

    void OnDestroy()
    {
      if (m_ActionsCopied && m_Actions != null) m_Actions.Disable();
    }

    void InitializeActions()
    {
      if (m_Actions == null) return;
      // A second player of the same actions gets its own copy (with the overrides), as in Unity.
      if (!m_ActionsCopied && s_All.Any(p => p != this && p.m_Actions == m_Actions))
      {
        m_Actions = m_Actions.Clone();
        m_ActionsCopied = true;
      }
      if (m_UIInputModule != null) m_UIInputModule.actionsAsset = m_Actions;
    }

    void AssignUserAndDevices()
    {
      if (!m_User.valid) m_User = InputUser.Create();
      if (m_Actions == null)
      {
        if (s_InitPairWithDevice != null) m_User.Pair(s_InitPairWithDevice);
        return;
      }
      InputControlScheme[] schemes = m_Actions.m_ControlSchemes;
      List<InputDevice> unpaired = InputUser.UnpairedDevices();
      if (s_InitPairWithDevice != null)
      {
        InputDevice device = s_InitPairWithDevice;
        InputControlScheme? scheme = s_InitControlScheme != null ? FindScheme(s_InitControlScheme) : schemes.Cast<InputControlScheme?>().FirstOrDefault(s => s.Value.SupportsDevice(device));
        List<InputDevice> picked = scheme?.PickDevices(device, unpaired) ?? new List<InputDevice> { device };
        foreach (InputDevice d in picked) m_User.Pair(d);
        if (scheme.HasValue) ApplyScheme(scheme.Value); else m_Actions.devices = m_User.pairedDevices;
      }
      else if (schemes.Length > 0)
      {
        IEnumerable<InputControlScheme> order = schemes.OrderBy(s => string.Equals(s.name, s_InitControlScheme ?? m_DefaultControlScheme, StringComparison.OrdinalIgnoreCase) ? 0 : 1);
        foreach (InputControlScheme s in order)
        {
          List<InputDevice> picked = s.PickDevices(null, unpaired);
          if (picked == null || picked.Count == 0) continue;
          foreach (InputDevice d in picked) m_User.Pair(d);
          ApplyScheme(s);
          return;
        }
        Debug.LogError("Cannot find matching control scheme for " + name + " (all control schemes are already paired to matching devices)");
        m_Actions.devices = new InputDevice[0];
      }
      else
      {
        foreach (InputDevice d in unpaired) m_User.Pair(d);
        m_Actions.devices = m_User.pairedDevices;
      }
    }

    InputControlScheme? FindScheme(string scheme) => m_Actions.m_ControlSchemes.Cast<InputControlScheme?>()
      .FirstOrDefault(s => string.Equals(s.Value.name, scheme, StringComparison.OrdinalIgnoreCase));

    void ApplyScheme(InputControlScheme scheme)
    {
      m_CurrentControlScheme = scheme.name;
      m_Actions.devices = m_User.pairedDevices;
      m_Actions.bindingMask = InputBinding.MaskByGroup(scheme.bindingGroup);
    }

    internal static void ResetAll()
    {
      s_All.Clear();
      s_InitPlayerIndex = -1;
      s_InitControlScheme = null;
      s_InitPairWithDevice = null;
    }
  }

  /// <summary>Joins players: on a button press on a device no player has (JoinPlayersWhenButtonIsPressed),
  /// or when JoinPlayer is called; tells its GameObject "OnPlayerJoined" / "OnPlayerLeft".</summary>
  public class PlayerInputManager : MonoBehaviour
  {
    [SerializeField] internal GameObject m_PlayerPrefab;
    [SerializeField] internal PlayerJoinBehavior m_JoinBehavior;
    [SerializeField] internal PlayerNotifications m_NotificationBehavior;
    [SerializeField] internal int m_MaxPlayerCount = -1;

    public static PlayerInputManager instance { get; private set; }
    public GameObject playerPrefab { get => m_PlayerPrefab; set => m_PlayerPrefab = value; }
    public PlayerJoinBehavior joinBehavior { get => m_JoinBehavior; set => m_JoinBehavior = value; }
    public PlayerNotifications notificationBehavior { get => m_NotificationBehavior; set => m_NotificationBehavior = value; }
    public int playerCount => PlayerInput.all.Count;

    public event Action<PlayerInput> onPlayerJoined;
    public event Action<PlayerInput> onPlayerLeft;

    public void SetMaximumPlayerCount(int count) => m_MaxPlayerCount = count;

    public PlayerInput JoinPlayer(int playerIndex = -1, int splitScreenIndex = -1, string controlScheme = null, InputDevice pairWithDevice = null)
    {
      if (m_MaxPlayerCount >= 0 && playerCount >= m_MaxPlayerCount) return null;
      if (m_PlayerPrefab == null) { Debug.LogError("playerPrefab must be set in order to be able to join new players"); return null; }
      return PlayerInput.Instantiate(m_PlayerPrefab, playerIndex, controlScheme, splitScreenIndex, pairWithDevice);
    }

    void OnEnable()
    {
      if (instance != null && instance != this) Debug.LogWarning("Multiple PlayerInputManagers in the game. There should only be one PlayerInputManager");
      instance = this;
    }

    void OnDisable()
    {
      if (instance == this) instance = null;
    }

    internal void NotifyPlayerJoined(PlayerInput player) => Notify("OnPlayerJoined", player, onPlayerJoined);
    internal void NotifyPlayerLeft(PlayerInput player) => Notify("OnPlayerLeft", player, onPlayerLeft);

    void Notify(string message, PlayerInput player, Action<PlayerInput> handlers)
    {
      switch (m_NotificationBehavior)
      {
        case PlayerNotifications.SendMessages:
          gameObject.SendMessage(message, player, SendMessageOptions.DontRequireReceiver);
          break;
        case PlayerNotifications.BroadcastMessages:
          foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>()) Messages.Invoke(mb, message, player, true);
          break;
        case PlayerNotifications.InvokeCSharpEvents:
          if (handlers == null) break;
          foreach (Action<PlayerInput> h in handlers.GetInvocationList())
          {
            try { h(player); }
            catch (Exception e) { Engine.Report(e); }
          }
          break;
        // InvokeUnityEvents lands here and throws, unlike Unity, where the manager invokes its
        // UnityEvents for joined and left players.
        default:
          throw new NotSupportedException("PlayerInputManager notification " + m_NotificationBehavior + " is not modelled by this stand-in");
      }
    }

    bool IsDeviceUsable(InputDevice device)
    {
      PlayerInput prefabInput = m_PlayerPrefab == null ? null : m_PlayerPrefab.GetComponentInChildren<PlayerInput>(true);
      InputActionAsset actions = prefabInput?.actions;
      if (actions == null) return true;
      if (actions.m_ControlSchemes.Length > 0) return actions.m_ControlSchemes.Any(s => s.SupportsDevice(device));
      return actions.SelectMany(a => a.bindings).Any(b => ControlPaths.Resolve(b.effectivePath, new[] { device }).Any());
    }

    /// <summary>The input update's part: a button pressed on an unpaired device joins a player.</summary>
    internal static void OnControlsChanged(List<InputControl> changed)
    {
      PlayerInputManager m = instance;
      // In this stub only JoinPlayersWhenButtonIsPressed joins players by itself. With
      // JoinPlayersWhenJoinActionIsTriggered nothing joins unless JoinPlayer is called, unlike
      // Unity, which joins when the manager's join action fires.
      if (m == null || !m.isActiveAndEnabled || m.m_JoinBehavior != PlayerJoinBehavior.JoinPlayersWhenButtonIsPressed) return;
      if (m.m_MaxPlayerCount >= 0 && m.playerCount >= m.m_MaxPlayerCount) return;
      foreach (InputControl c in changed)
      {
        if (!(c is ButtonControl b) || b.synthetic || !b.isPressed || !b.wasPressedThisFrame) continue;
        InputDevice device = c.device;
        if (InputUser.all.Any(u => u.pairedDevices.Contains(device)) || !m.IsDeviceUsable(device)) return;
        try { m.JoinPlayer(pairWithDevice: device); }
        catch (Exception e) { Engine.Report(e); }
        return;
      }
    }

    internal static void ResetAll() { instance = null; }
  }
}

namespace UnityEngine.InputSystem.Users
{
  /// <summary>A user of input: the devices paired with one player.</summary>
  public struct InputUser : IEquatable<InputUser>
  {
    sealed class Record
    {
      public uint id;
      public readonly List<InputDevice> devices = new List<InputDevice>();
    }

    static readonly List<Record> s_Users = new List<Record>();
    static uint s_NextId = 1;
    Record m_Record;

    public bool valid => m_Record != null && s_Users.Contains(m_Record);
    public int index => s_Users.IndexOf(m_Record);
    public uint id => m_Record?.id ?? 0;
    public ReadOnlyArray<InputDevice> pairedDevices => valid ? m_Record.devices.ToArray() : new InputDevice[0];
    public static ReadOnlyArray<InputUser> all => s_Users.Select(r => new InputUser { m_Record = r }).ToArray();

    public bool Equals(InputUser other) => m_Record == other.m_Record;
    public override bool Equals(object obj) => obj is InputUser u && Equals(u);
    public override int GetHashCode() => m_Record?.GetHashCode() ?? 0;
    public static bool operator ==(InputUser a, InputUser b) => a.Equals(b);
    public static bool operator !=(InputUser a, InputUser b) => !a.Equals(b);
    public override string ToString() => valid ? "User #" + index : "<Invalid>";

    internal static InputUser Create()
    {
      Record r = new Record { id = s_NextId++ };
      s_Users.Add(r);
      return new InputUser { m_Record = r };
    }

    internal void Pair(InputDevice device)
    {
      if (!valid || device == null || m_Record.devices.Contains(device)) return;
      m_Record.devices.Add(device);
      InputState.version++;
    }

    internal void UnpairDevices()
    {
      if (m_Record == null) return;
      m_Record.devices.Clear();
      InputState.version++;
    }

    internal void UnpairDevicesAndRemoveUser()
    {
      UnpairDevices();
      if (m_Record != null) s_Users.Remove(m_Record);
    }

    internal static List<InputDevice> UnpairedDevices() => InputState.devices.Where(d => !s_Users.Any(u => u.devices.Contains(d))).ToList();
    internal static void OnDeviceRemoved(InputDevice device) { foreach (Record r in s_Users) r.devices.Remove(device); }
    internal static void ResetAll() { s_Users.Clear(); s_NextId = 1; }
  }
}

namespace UnityEngine.InputSystem.UI
{
  /// <summary>An event system per player (split-screen menus). Each one processes its own modules every frame.</summary>
  public class MultiplayerEventSystem : EventSystem
  {
    [SerializeField] GameObject m_PlayerRoot;

    /// <summary>The player's UI root (pointer input is limited to it; there is no pointer input here).</summary>
    public GameObject playerRoot { get => m_PlayerRoot; set => m_PlayerRoot = value; }

    protected override void Update()
    {
      EventSystem original = current;
      current = this;
      try { base.Update(); }
      finally { current = original; }
    }
  }

  /// <summary>UI navigation from actions: move (repeat delay 0.5 s, rate 0.1 s), submit and cancel go to
  /// the selected object. A pointer from the point and leftClick actions, as a touch gives it: what the
  /// raycasters hit where it presses gets enter and down, and drag while the finger moves; the lift sends
  /// up, click and exit.</summary>
  public class InputSystemUIInputModule : BaseInputModule
  {
    [SerializeField] InputActionAsset m_ActionsAsset;
    [SerializeField] InputActionReference m_MoveAction;
    [SerializeField] InputActionReference m_SubmitAction;
    [SerializeField] InputActionReference m_CancelAction;
    [SerializeField] InputActionReference m_PointAction;
    [SerializeField] InputActionReference m_LeftClickAction;
    [SerializeField] float m_MoveRepeatDelay = 0.5f;
    [SerializeField] float m_MoveRepeatRate = 0.1f;

    readonly List<InputAction> m_EnabledByMe = new List<InputAction>();
    int m_ConsecutiveMoveCount;
    MoveDirection m_LastMoveDirection = MoveDirection.None;
    float m_LastMoveTime;
    PointerEventData m_Pointer;
    bool m_PointerDown;
    readonly List<RaycastResult> m_RaycastResults = new List<RaycastResult>();


    /// <summary>Setting another asset points the references at its actions of the same names.</summary>
    public InputActionAsset actionsAsset
    {
      get => m_ActionsAsset;
      set
      {
        if (value == m_ActionsAsset) return;
        bool active = isActiveAndEnabled;
        if (active) DisableActions();
        m_ActionsAsset = value;
        m_MoveAction = Retarget(m_MoveAction);
        m_SubmitAction = Retarget(m_SubmitAction);
        m_CancelAction = Retarget(m_CancelAction);
        m_PointAction = Retarget(m_PointAction);
        m_LeftClickAction = Retarget(m_LeftClickAction);
        if (active) EnableActions();
      }
    }
    public InputActionReference move { get => m_MoveAction; set => SetReference(ref m_MoveAction, value); }
    public InputActionReference submit { get => m_SubmitAction; set => SetReference(ref m_SubmitAction, value); }
    public InputActionReference cancel { get => m_CancelAction; set => SetReference(ref m_CancelAction, value); }
    public InputActionReference point { get => m_PointAction; set => SetReference(ref m_PointAction, value); }
    public InputActionReference leftClick { get => m_LeftClickAction; set => SetReference(ref m_LeftClickAction, value); }

    void SetReference(ref InputActionReference field, InputActionReference value)
    {
      bool active = isActiveAndEnabled;
      if (active) DisableActions();
      field = value;
      if (active) EnableActions();
    }

    InputActionReference Retarget(InputActionReference reference)
    {
      InputAction old = reference?.action;
      if (old == null) return null;
      InputAction now = m_ActionsAsset?.FindActionMap(old.actionMap.name)?.FindAction(old.name);
      return now == null ? null : InputActionReference.Create(now);
    }

    IEnumerable<InputAction> Actions => new[] { m_MoveAction?.action, m_SubmitAction?.action, m_CancelAction?.action, m_PointAction?.action, m_LeftClickAction?.action }.Where(a => a != null);

    void EnableActions()
    {
      foreach (InputAction a in Actions)
        if (!a.enabled) { a.Enable(); m_EnabledByMe.Add(a); }
    }

    void DisableActions()
    {
      foreach (InputAction a in m_EnabledByMe) a.Disable();
      m_EnabledByMe.Clear();
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      EnableActions();
    }

    protected override void OnDisable()
    {
      DisableActions();
      base.OnDisable();
    }

    public override void Process()
    {
      ProcessPointer();
      bool used = false;
      GameObject selected = eventSystem.currentSelectedGameObject;
      if (selected != null)
      {
        BaseEventData data = GetBaseEventData();
        ExecuteEvents.Execute(selected, data, ExecuteEvents.updateSelectedHandler);
        used = data.used;
      }
      if (!eventSystem.sendNavigationEvents) return;

      InputAction moveAction = m_MoveAction?.action;
      Vector2 movement = moveAction != null && moveAction.enabled && moveAction.ReadValueAsObject() is Vector2 v ? v : new Vector2(0, 0);
      if (!used && (movement.x != 0 || movement.y != 0))
      {
        float time = Time.unscaledTime;
        MoveDirection dir = Math.Abs(movement.x) > Math.Abs(movement.y) ? (movement.x > 0 ? MoveDirection.Right : MoveDirection.Left)
          : (movement.y > 0 ? MoveDirection.Up : MoveDirection.Down);
        if (dir != m_LastMoveDirection) m_ConsecutiveMoveCount = 0;
        bool allow = m_ConsecutiveMoveCount == 0 || time > m_LastMoveTime + (m_ConsecutiveMoveCount > 1 ? m_MoveRepeatRate : m_MoveRepeatDelay);
        if (allow)
        {
          AxisEventData axis = GetAxisEventData(movement.x, movement.y, 0f);
          axis.moveDir = dir;
          ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axis, ExecuteEvents.moveHandler);
          used = axis.used;
          m_ConsecutiveMoveCount++;
          m_LastMoveTime = time;
          m_LastMoveDirection = dir;
        }
      }
      else m_ConsecutiveMoveCount = 0;

      selected = eventSystem.currentSelectedGameObject;
      if (!used && selected != null)
      {
        BaseEventData data = GetBaseEventData();
        if (m_CancelAction?.action != null && m_CancelAction.action.PerformedThisFrame) ExecuteEvents.Execute(selected, data, ExecuteEvents.cancelHandler);
        if (!data.used && m_SubmitAction?.action != null && m_SubmitAction.action.PerformedThisFrame) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
      }
    }

    void ProcessPointer()
    {
      InputAction point = m_PointAction?.action, click = m_LeftClickAction?.action;
      if (point == null || click == null) return;
      bool down = click.ReadValue<float>() >= InputSystem.DefaultButtonPressPoint;
      // When nothing is pressed the pointer is skipped, so hovering without a press sends no enter
      // or exit events, unlike Unity's module, which also tracks a mouse pointer whose button is
      // up.
      if (!down && !m_PointerDown) return;
      PointerEventData data = m_Pointer ?? (m_Pointer = new PointerEventData(eventSystem));
      Vector2 was = data.position;
      if (down) data.position = point.ReadValue<Vector2>();
      eventSystem.RaycastAll(data, m_RaycastResults);
      GameObject over = m_RaycastResults.Count > 0 ? m_RaycastResults[0].gameObject : null;
      if (down)
      {
        // The finger enters what it is on; where it touches, it presses that.
        Hover(data, over);
        if (!m_PointerDown)
        {
          data.eligibleForClick = true;
          data.pointerPress = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
          data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
        }
        else if (data.pointerDrag != null && data.position != was)
          ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);   // the finger moves: drag to what it pressed
      }
      else
      {
        // The finger lifts: up to what it pressed, a click if it is still over that, and it leaves.
        if (data.pointerPress != null)
        {
          ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
          if (data.eligibleForClick && ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) == data.pointerPress)
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
        }
        data.eligibleForClick = false;
        data.pointerPress = data.pointerDrag = null;
        Hover(data, null);
      }
      m_PointerDown = down;
    }

    /// <summary>Exit to what the pointer leaves and enter to what it now is over, up to their common parent.</summary>
    static void Hover(PointerEventData data, GameObject over)
    {
      GameObject old = data.pointerEnter;
      if (old == over) return;
      Transform common = over != null ? over.transform : null;
      while (common != null && (old == null || !old.transform.IsChildOf(common))) common = common.parent;
      for (Transform t = old != null ? old.transform : null; t != null && t != common; t = t.parent)
        ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
      data.pointerEnter = over;
      for (Transform t = over != null ? over.transform : null; t != null && t != common; t = t.parent)
        ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
    }
  }
}

namespace UnityEngine.InputSystem.OnScreen
{
  /// <summary>An on-screen control feeds a control of a virtual device (made for its path's layout and
  /// shared by the on-screen controls of that layout), as Unity's does.</summary>
  public abstract class OnScreenControl : MonoBehaviour
  {
    static readonly List<(InputDevice device, int users)> s_Devices = new List<(InputDevice, int)>();
    InputControl m_Control;

    public string controlPath
    {
      get => controlPathInternal;
      set
      {
        controlPathInternal = value;
        if (isActiveAndEnabled) { Release(); Setup(); }
      }
    }
    protected abstract string controlPathInternal { get; set; }
    public InputControl control => m_Control;

    protected void SendValueToControl<TValue>(TValue value) where TValue : struct
    {
      if (m_Control == null) return;
      InputState.Queue(m_Control, value);
    }

    protected void SentDefaultValueToControl()
    {
      if (m_Control == null) return;
      InputState.Queue(m_Control, m_Control.DefaultValue);
    }

    protected virtual void OnEnable() => Setup();
    protected virtual void OnDisable() => Release();

    void Setup()
    {
      string path = controlPathInternal;
      if (string.IsNullOrEmpty(path)) return;
      string first = path.TrimStart('/').Split('/')[0];
      if (!first.StartsWith("<")) throw new InvalidOperationException("The control path '" + path + "' of an on-screen control must start with a device layout, such as <Gamepad>");
      string layout = first.Trim('<', '>');
      int at = s_Devices.FindIndex(d => d.device.IsLayout(layout));
      InputDevice device;
      if (at >= 0)
      {
        device = s_Devices[at].device;
        s_Devices[at] = (device, s_Devices[at].users + 1);
      }
      else
      {
        device = InputSystem.AddDevice(layout, "OnScreen" + layout);
        s_Devices.Add((device, 1));
      }
      m_Control = ControlPaths.Resolve(path, new[] { device }).FirstOrDefault();
      if (m_Control == null)
      {
        Release();
        throw new InvalidOperationException("Cannot find control with path '" + path + "' on device " + device);
      }
    }

    void Release()
    {
      if (m_Control == null) return;
      InputDevice device = m_Control.device;
      SentDefaultValueToControl();
      m_Control = null;
      int at = s_Devices.FindIndex(d => d.device == device);
      if (at < 0) return;
      if (s_Devices[at].users > 1) s_Devices[at] = (device, s_Devices[at].users - 1);
      else
      {
        s_Devices.RemoveAt(at);
        InputSystem.RemoveDevice(device);
      }
    }

    internal static void ResetAll() => s_Devices.Clear();
  }

  /// <summary>A button on the screen: pointer down presses its control, pointer up releases it.</summary>
  public class OnScreenButton : OnScreenControl, IPointerDownHandler, IPointerUpHandler
  {
    [SerializeField] string m_ControlPath;
    protected override string controlPathInternal { get => m_ControlPath; set => m_ControlPath = value; }
    public void OnPointerDown(PointerEventData eventData) => SendValueToControl(1.0f);
    public void OnPointerUp(PointerEventData eventData) => SendValueToControl(0.0f);
  }

  /// <summary>A stick on the screen: dragged from where the finger went down, it moves up to movementRange
  /// pixels and feeds its control that offset over the range; pointer up puts it back at centre.</summary>
  public class OnScreenStick : OnScreenControl, IPointerDownHandler, IPointerUpHandler, IDragHandler
  {
    [SerializeField] string m_ControlPath;
    [SerializeField] float m_MovementRange = 50;
    Vector2 m_StartPos, m_PointerDownPos;
    protected override string controlPathInternal { get => m_ControlPath; set => m_ControlPath = value; }
    public float movementRange { get => m_MovementRange; set => m_MovementRange = value; }

    void Start() => m_StartPos = ((RectTransform)transform).anchoredPosition;

    public void OnPointerDown(PointerEventData eventData) => m_PointerDownPos = eventData.position;

    public void OnDrag(PointerEventData eventData)
    {
      Vector2 delta = Vector3.ClampMagnitude(eventData.position - m_PointerDownPos, movementRange);
      ((RectTransform)transform).anchoredPosition = m_StartPos + delta;
      SendValueToControl(delta / movementRange);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      ((RectTransform)transform).anchoredPosition = m_StartPos;
      SendValueToControl(new Vector2(0, 0));
    }
  }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
  public static class EnhancedTouchSupport
  {
    static int s_Enabled;
    public static bool enabled => s_Enabled > 0;
    public static void Enable() => s_Enabled++;
    public static void Disable() { if (s_Enabled > 0) s_Enabled--; }
    internal static void ResetAll() => s_Enabled = 0;
  }

  /// <summary>A touch of the enhanced touch API: one is active on each touchscreen while its finger is down.</summary>
  public struct Touch
  {
    public static ReadOnlyArray<Touch> activeTouches
    {
      get
      {
        if (!EnhancedTouchSupport.enabled) throw new InvalidOperationException("EnhancedTouch API is not enabled; call EnhancedTouchSupport.Enable()");
        // Each pressed touchscreen yields one empty Touch with no position or phase, unlike Unity,
        // which gives one Touch per active finger along with its data.
        return InputSystem.devices.OfType<Touchscreen>().Where(t => t.press.isPressed).Select(t => new Touch()).ToArray();
      }
    }
  }
}
