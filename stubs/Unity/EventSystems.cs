// A plain stand-in for Unity's UnityEngine.EventSystems (not Unity itself): the EventSystem and its
// selection, input modules, event data, the handler interfaces, ExecuteEvents, raycasters and
// EventTrigger. Pointer events reach an object when a module's pointer hits it through the enabled
// raycasters (RaycastAll) or something executes them on it (ExecuteEvents.Execute); navigation,
// submit and cancel go to the selected object as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
  /// <summary>The base of the UI components: empty, overridable messages.</summary>
  public abstract class UIBehaviour : MonoBehaviour
  {
    protected virtual void Awake() { }
    protected virtual void OnEnable() { }
    protected virtual void Start() { }
    protected virtual void OnDisable() { }
    protected virtual void OnDestroy() { }
    public virtual bool IsActive() => isActiveAndEnabled;
  }

  // ---- Event data ----

  public abstract class AbstractEventData
  {
    /// <summary>
    /// Unity's AbstractEventData also has Use(), which sets m_Used. This stub has no such method
    /// and no type here sets m_Used, so used stays false and the used checks in
    /// StandaloneInputModule never stop Process from going on to the move and submit events.
    /// </summary>
    protected bool m_Used;
    public virtual bool used => m_Used;
    public virtual void Reset() { m_Used = false; }
  }

  public class BaseEventData : AbstractEventData
  {
    readonly EventSystem m_EventSystem;
    public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    public BaseInputModule currentInputModule => m_EventSystem?.currentInputModule;
    /// <summary>The event system's selection; setting it selects through the event system.</summary>
    public GameObject selectedObject
    {
      get => m_EventSystem?.currentSelectedGameObject;
      set => m_EventSystem.SetSelectedGameObject(value, this);
    }
  }

  public class PointerEventData : BaseEventData
  {
    public enum InputButton { Left = 0, Right = 1, Middle = 2 }

    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

    public GameObject pointerEnter { get; set; }
    public GameObject pointerPress { get; set; }
    public GameObject pointerDrag { get; set; }
    public List<GameObject> hovered = new List<GameObject>();
    public Vector2 position { get; set; }
    public Vector2 delta { get; set; }
    public bool eligibleForClick { get; set; }
    public bool dragging { get; set; }
    public InputButton button { get; set; }
  }

  /// <summary>A raycaster's hit: the object under the pointer.</summary>
  public struct RaycastResult
  {
    public GameObject gameObject;
  }

  public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

  public class AxisEventData : BaseEventData
  {
    public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveVector = new Vector2(0, 0); moveDir = MoveDirection.None; }
    public Vector2 moveVector { get; set; }
    public MoveDirection moveDir { get; set; }
  }

  // ---- Handler interfaces ----

  public interface IEventSystemHandler { }
  public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
  public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
  public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
  public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
  public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
  public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
  public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
  public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
  public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
  public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
  public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
  public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
  public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
  public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
  public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
  public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

  /// <summary>Sends an event to the enabled handler components of a GameObject, as Unity's ExecuteEvents does.</summary>
  public static class ExecuteEvents
  {
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

    public static T ValidateEventData<T>(BaseEventData data) where T : class
    {
      if (!(data is T t)) throw new ArgumentException("Invalid type: " + data?.GetType() + " passed to event expecting " + typeof(T));
      return t;
    }

    public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
    public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, d) => h.OnUpdateSelected(d);
    public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
    public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
    public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
    public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
    public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

    static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
    {
      List<T> list = new List<T>();
      if (target == null || !target.activeInHierarchy) return list;
      foreach (Component c in target.GetComponents<Component>())
        if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
      return list;
    }

    /// <summary>Calls <paramref name="functor"/> on each enabled <typeparamref name="T"/> of <paramref name="target"/>; returns whether there was one. A handler's exception is logged.</summary>
    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
    {
      List<T> handlers = Handlers<T>(target);
      foreach (T h in handlers)
      {
        try { functor(h, eventData); }
        catch (Exception e) { Engine.Report(e); }
      }
      return handlers.Count > 0;
    }

    /// <summary>Executes on the first object from <paramref name="root"/> up its parents that handles <typeparamref name="T"/>; returns it.</summary>
    public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
    {
      for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
        if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
      return null;
    }

    public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

    public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
    {
      for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
        if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
      return null;
    }
  }

  // ---- EventSystem and input modules ----

  /// <summary>
  /// Keeps the UI selection and runs the input modules on its GameObject. Of the enabled event systems the
  /// first one enabled is <see cref="current"/> and only that one processes its modules each Update.
  /// </summary>
  public class EventSystem : UIBehaviour
  {
    static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

    [SerializeField] GameObject m_FirstSelected;
    [SerializeField] bool m_sendNavigationEvents = true;

    GameObject m_CurrentSelected;
    BaseInputModule m_CurrentInputModule;
    readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();
    bool m_SelectionGuard;
    BaseEventData m_DummyData;

    public static EventSystem current
    {
      get => m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
      set
      {
        int index = m_EventSystems.IndexOf(value);
        // An EventSystem that is not in the list is ignored here, while Unity logs an error for
        // it.
        if (index > 0) { m_EventSystems.RemoveAt(index); m_EventSystems.Insert(0, value); }
      }
    }

    public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
    public BaseInputModule currentInputModule => m_CurrentInputModule;
    public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
    public GameObject currentSelectedGameObject => m_CurrentSelected;
    /// <summary>True while SetSelectedGameObject is sending its deselect and select events.</summary>
    public bool alreadySelecting => m_SelectionGuard;

    BaseEventData baseEventDataCache => m_DummyData ?? (m_DummyData = new BaseEventData(this));

    /// <summary>Collects the enabled input modules on this GameObject.</summary>
    public void UpdateModules()
    {
      m_SystemInputModules.Clear();
      foreach (BaseInputModule m in GetComponents<BaseInputModule>())
        if (m.isActiveAndEnabled) m_SystemInputModules.Add(m);
    }

    public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, baseEventDataCache);

    /// <summary>Sends OnDeselect to the old selection's handlers, then OnSelect to the new one's.</summary>
    public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
    {
      if (m_SelectionGuard)
      {
        Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
        return;
      }
      m_SelectionGuard = true;
      try
      {
        if (selected == m_CurrentSelected) return;
        ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
        m_CurrentSelected = selected;
        ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
      }
      finally { m_SelectionGuard = false; }
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      m_EventSystems.Add(this);
    }

    protected override void OnDisable()
    {
      if (m_CurrentInputModule != null)
      {
        m_CurrentInputModule.DeactivateModule();
        m_CurrentInputModule = null;
      }
      m_EventSystems.Remove(this);
      base.OnDisable();
    }

    void TickModules()
    {
      foreach (BaseInputModule m in m_SystemInputModules.ToArray()) if (m != null) m.UpdateModule();
    }

    void ChangeEventModule(BaseInputModule module)
    {
      if (m_CurrentInputModule == module) return;
      if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
      if (module != null) module.ActivateModule();
      m_CurrentInputModule = module;
    }

    protected virtual void Update()
    {
      if (current != this) return;
      TickModules();
      bool changedModule = false;
      foreach (BaseInputModule module in m_SystemInputModules.ToArray())
        if (module.IsModuleSupported() && module.ShouldActivateModule())
        {
          if (m_CurrentInputModule != module) { ChangeEventModule(module); changedModule = true; }
          break;
        }
      if (m_CurrentInputModule == null)
        foreach (BaseInputModule module in m_SystemInputModules.ToArray())
          if (module.IsModuleSupported()) { ChangeEventModule(module); changedModule = true; break; }
      if (!changedModule && m_CurrentInputModule != null) m_CurrentInputModule.Process();
    }

    /// <summary>The hits of every enabled raycaster at the pointer's position: the raycasters in the order
    /// they were enabled, each one's hits topmost first.</summary>
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
    {
      // Unity sorts the gathered hits with its raycast comparer (sorting layer, order, depth,
      // distance and so on). This stub leaves them in the order the raycasters were enabled, with
      // each raycaster's hits in the order it appended them.
      raycastResults.Clear();
      foreach (BaseRaycaster r in BaseRaycaster.s_Raycasters.ToArray()) if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
    }

    /// <summary>
    /// Unity's EventSystem.ToString also appends the current input module's description; this one
    /// shows only the selection.
    /// </summary>
    public override string ToString() => "<b>Selected:</b>" + currentSelectedGameObject;

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook() { UnityHost.ResetParts += () => { m_EventSystems.Clear(); BaseRaycaster.s_Raycasters.Clear(); }; }
  }

  /// <summary>The base of the input modules; it must sit on an EventSystem's GameObject.</summary>
  public abstract class BaseInputModule : UIBehaviour
  {
    EventSystem m_EventSystem;
    BaseEventData m_BaseEventData;
    AxisEventData m_AxisEventData;

    protected EventSystem eventSystem => m_EventSystem;

    protected override void OnEnable()
    {
      base.OnEnable();
      m_EventSystem = GetComponent<EventSystem>();
      // Unity's BaseInputModule requires an EventSystem on its GameObject through
      // RequireComponent. This stub has no such attribute, so without one GetComponent gives null,
      // the call is skipped and no event system ever runs the module.
      m_EventSystem?.UpdateModules();
    }

    protected override void OnDisable()
    {
      m_EventSystem?.UpdateModules();
      base.OnDisable();
    }

    public abstract void Process();
    public virtual bool IsModuleSupported() => true;
    public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
    public virtual void DeactivateModule() { }
    /// <summary>Selects again what is selected, else the event system's first selected object.</summary>
    public virtual void ActivateModule()
    {
      // Unity's BaseInputModule.ActivateModule is empty, and StandaloneInputModule does this
      // reselection in its own override. Here every module that does not override it reselects on
      // activation, which sends OnSelect through SetSelectedGameObject only when the chosen object
      // differs from the current selection.
      GameObject toSelect = eventSystem.currentSelectedGameObject;
      if (toSelect == null) toSelect = eventSystem.firstSelectedGameObject;
      eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
    }
    public virtual void UpdateModule() { }

    protected virtual BaseEventData GetBaseEventData()
    {
      if (m_BaseEventData == null) m_BaseEventData = new BaseEventData(eventSystem);
      m_BaseEventData.Reset();
      return m_BaseEventData;
    }

    protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
    {
      if (m_AxisEventData == null) m_AxisEventData = new AxisEventData(eventSystem);
      m_AxisEventData.Reset();
      m_AxisEventData.moveVector = new Vector2(x, y);
      m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
      return m_AxisEventData;
    }

    protected static MoveDirection DetermineMoveDirection(float x, float y) => DetermineMoveDirection(x, y, 0.6f);
    protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
    {
      if (x * x + y * y < deadZone * deadZone) return MoveDirection.None;
      if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
      return y > 0 ? MoveDirection.Up : MoveDirection.Down;
    }
  }

  /// <summary>The base of the pointer modules: leaving the module clears the selection.</summary>
  public abstract class PointerInputModule : BaseInputModule
  {
    public override void DeactivateModule()
    {
      base.DeactivateModule();
      ClearSelection();
    }

    /// <summary>
    /// Unity's ClearSelection also sends pointer exit to whatever its pointers were over and
    /// forgets its pointer data before deselecting. This stub only deselects, sending OnDeselect to
    /// the selection's handlers.
    /// </summary>
    protected void ClearSelection() => eventSystem.SetSelectedGameObject(null, GetBaseEventData());
  }

  /// <summary>
  /// Navigation, submit and cancel from the legacy Input axes and buttons (Input.GetAxisRaw / GetButtonDown),
  /// with Unity's repeat delay and rate. No mouse or touch: there is no raycasting.
  /// </summary>
  public class StandaloneInputModule : PointerInputModule
  {
    [SerializeField] string m_HorizontalAxis = "Horizontal";
    [SerializeField] string m_VerticalAxis = "Vertical";
    [SerializeField] string m_SubmitButton = "Submit";
    [SerializeField] string m_CancelButton = "Cancel";
    [SerializeField] float m_InputActionsPerSecond = 10;
    [SerializeField] float m_RepeatDelay = 0.5f;
    [SerializeField] bool m_ForceModuleActive;

    float m_PrevActionTime;
    Vector2 m_LastMoveVector;
    int m_ConsecutiveMoveCount;

    public string horizontalAxis { get => m_HorizontalAxis; set => m_HorizontalAxis = value; }
    public string verticalAxis { get => m_VerticalAxis; set => m_VerticalAxis = value; }
    public string submitButton { get => m_SubmitButton; set => m_SubmitButton = value; }
    public string cancelButton { get => m_CancelButton; set => m_CancelButton = value; }

    static bool Approximately(float a, float b) => Mathf.Abs(b - a) < Mathf.Max(1E-06f * Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)), Mathf.Epsilon * 8);

    public override bool ShouldActivateModule()
    {
      if (!base.ShouldActivateModule()) return false;
      // Unity's StandaloneInputModule also activates on mouse movement, a left mouse button press
      // or any touch. This stub checks only the forced flag, the submit and cancel buttons and the
      // two axes.
      return m_ForceModuleActive || Input.GetButtonDown(m_SubmitButton) || Input.GetButtonDown(m_CancelButton)
        || !Approximately(Input.GetAxisRaw(m_HorizontalAxis), 0f) || !Approximately(Input.GetAxisRaw(m_VerticalAxis), 0f);
    }

    public override void Process()
    {
      bool usedEvent = SendUpdateEventToSelectedObject();
      if (eventSystem.sendNavigationEvents)
      {
        if (!usedEvent) usedEvent |= SendMoveEventToSelectedObject();
        if (!usedEvent) SendSubmitEventToSelectedObject();
      }
    }

    protected bool SendSubmitEventToSelectedObject()
    {
      if (eventSystem.currentSelectedGameObject == null) return false;
      BaseEventData data = GetBaseEventData();
      if (Input.GetButtonDown(m_SubmitButton)) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
      if (Input.GetButtonDown(m_CancelButton)) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
      return data.used;
    }

    Vector2 GetRawMoveVector()
    {
      float x = Input.GetAxisRaw(m_HorizontalAxis), y = Input.GetAxisRaw(m_VerticalAxis);
      if (Input.GetButtonDown(m_HorizontalAxis)) { if (x < 0) x = -1f; if (x > 0) x = 1f; }
      if (Input.GetButtonDown(m_VerticalAxis)) { if (y < 0) y = -1f; if (y > 0) y = 1f; }
      return new Vector2(x, y);
    }

    protected bool SendMoveEventToSelectedObject()
    {
      float time = Time.unscaledTime;
      Vector2 movement = GetRawMoveVector();
      if (Approximately(movement.x, 0f) && Approximately(movement.y, 0f))
      {
        m_ConsecutiveMoveCount = 0;
        return false;
      }
      bool similarDir = movement.x * m_LastMoveVector.x + movement.y * m_LastMoveVector.y > 0;
      if (similarDir && m_ConsecutiveMoveCount == 1)
      {
        if (time <= m_PrevActionTime + m_RepeatDelay) return false;
      }
      else if (time <= m_PrevActionTime + 1f / m_InputActionsPerSecond) return false;

      AxisEventData axisEventData = GetAxisEventData(movement.x, movement.y, 0.6f);
      if (axisEventData.moveDir != MoveDirection.None)
      {
        ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);
        if (!similarDir) m_ConsecutiveMoveCount = 0;
        m_ConsecutiveMoveCount++;
        m_PrevActionTime = time;
        m_LastMoveVector = movement;
      }
      else m_ConsecutiveMoveCount = 0;
      return axisEventData.used;
    }

    protected bool SendUpdateEventToSelectedObject()
    {
      if (eventSystem.currentSelectedGameObject == null) return false;
      BaseEventData data = GetBaseEventData();
      ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
      return data.used;
    }
  }

  /// <summary>The base of the raycasters: the enabled ones find what is under a pointer for RaycastAll.</summary>
  public abstract class BaseRaycaster : UIBehaviour
  {
    internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

    public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

    protected override void OnEnable()
    {
      base.OnEnable();
      s_Raycasters.Add(this);
    }

    protected override void OnDisable()
    {
      s_Raycasters.Remove(this);
      base.OnDisable();
    }
  }

  // ---- EventTrigger ----

  public enum EventTriggerType
  {
    PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6,
    Scroll = 7, UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12,
    BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16
  }

  /// <summary>Receives every event and invokes its entries of that event's type, in order.</summary>
  public class EventTrigger : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
    IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IScrollHandler,
    IUpdateSelectedHandler, ISelectHandler, IDeselectHandler, IMoveHandler, ISubmitHandler, ICancelHandler
  {
    [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

    [Serializable]
    public class Entry
    {
      public EventTriggerType eventID = EventTriggerType.PointerClick;
      public TriggerEvent callback = new TriggerEvent();
    }

    [SerializeField] List<Entry> m_Delegates;

    public List<Entry> triggers
    {
      get => m_Delegates ?? (m_Delegates = new List<Entry>());
      set => m_Delegates = value;
    }

    void Execute(EventTriggerType id, BaseEventData eventData)
    {
      List<Entry> list = triggers;
      for (int i = 0, imax = list.Count; i < imax; ++i)
      {
        Entry ent = list[i];
        if (ent.eventID == id && ent.callback != null) ent.callback.Invoke(eventData);
      }
    }

    public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
    public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
    public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
    public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
    public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    public virtual void OnInitializePotentialDrag(PointerEventData eventData) => Execute(EventTriggerType.InitializePotentialDrag, eventData);
    public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
    public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
    public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
    public virtual void OnDrop(PointerEventData eventData) => Execute(EventTriggerType.Drop, eventData);
    public virtual void OnScroll(PointerEventData eventData) => Execute(EventTriggerType.Scroll, eventData);
    public virtual void OnUpdateSelected(BaseEventData eventData) => Execute(EventTriggerType.UpdateSelected, eventData);
    public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
    public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
    public virtual void OnMove(AxisEventData eventData) => Execute(EventTriggerType.Move, eventData);
    public virtual void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);
    public virtual void OnCancel(BaseEventData eventData) => Execute(EventTriggerType.Cancel, eventData);
  }
}
