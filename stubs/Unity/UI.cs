// A plain stand-in for Unity's UnityEngine.UI (not Unity itself): RectTransform's rect values,
// Canvas, Graphic, Image, Text, Selectable with its Navigation, Button, Toggle, Slider, Scrollbar,
// ScrollRect and GraphicRaycaster. Values and events are kept for real (clamping,
// onClick/onValueChanged, selection, navigation between selectables, graphics hit by their rects);
// nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
  /// <summary>
  /// The rect of a UI element: anchors, pivot and size delta are kept; the rect and the anchored position are
  /// computed from them and the parent's rect as Unity computes them. Changing a rect keeps the anchored
  /// positions of the element and of the elements under it, as in Unity. No layout groups or canvas scaling.
  /// </summary>
  public partial class RectTransform
  {
    public enum Axis { Horizontal = 0, Vertical = 1 }

    [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
    [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
    [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
    [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

    public Vector2 anchorMin { get => m_AnchorMin; set => ChangeRect(() => m_AnchorMin = value); }
    public Vector2 anchorMax { get => m_AnchorMax; set => ChangeRect(() => m_AnchorMax = value); }
    public Vector2 pivot { get => m_Pivot; set => ChangeRect(() => m_Pivot = value); }
    public Vector2 sizeDelta { get => m_SizeDelta; set => ChangeRect(() => m_SizeDelta = value); }

    Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

    /// <summary>The rect in local space: size = parent size × (anchorMax − anchorMin) + sizeDelta, placed around the pivot.</summary>
    public Rect rect
    {
      get
      {
        Rect pr = ParentRect;
        float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
        float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
        return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
      }
    }

    /// <summary>The point in the parent's rect that the anchored position is measured from.</summary>
    Vector2 AnchorReference()
    {
      Rect pr = ParentRect;
      float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
      float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
      return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
    }

    /// <summary>The pivot's position relative to the anchor reference point.</summary>
    public Vector2 anchoredPosition
    {
      get { Vector3 p = localPosition; Vector2 r = AnchorReference(); return new Vector2(p.x - r.x, p.y - r.y); }
      set { Vector2 r = AnchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
    }

    public Vector3 anchoredPosition3D
    {
      get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
      set { anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
    }

    /// <summary>Sets the size along an axis, keeping the anchors: sizeDelta = size − parent size × anchor spread.</summary>
    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
      Rect pr = ParentRect;
      Vector2 d = m_SizeDelta;
      if (axis == Axis.Horizontal) d.x = size - pr.width * (m_AnchorMax.x - m_AnchorMin.x);
      else d.y = size - pr.height * (m_AnchorMax.y - m_AnchorMin.y);
      sizeDelta = d;
    }

    /// <summary>The rect's corners in local space: bottom left, top left, top right, bottom right.</summary>
    public void GetLocalCorners(Vector3[] fourCornersArray)
    {
      Rect r = rect;
      fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
      fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
      fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
      fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
    }

    /// <summary>The rect's corners in world space.</summary>
    public void GetWorldCorners(Vector3[] fourCornersArray)
    {
      GetLocalCorners(fourCornersArray);
      for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
    }

    /// <summary>Applies a change to the rect while this element and every element under it keep their anchored position.</summary>
    void ChangeRect(Action change)
    {
      List<(RectTransform rt, Vector2 pos)> saved = new List<(RectTransform, Vector2)>();
      Snapshot(this, saved);
      change();
      foreach (var (rt, pos) in saved) rt.anchoredPosition = pos;
    }

    static void Snapshot(RectTransform r, List<(RectTransform, Vector2)> saved)
    {
      saved.Add((r, r.anchoredPosition));
      foreach (Transform c in r.children) if (c is RectTransform rc) Snapshot(rc, saved);
    }
  }

  /// <summary>The root of a UI (UnityEngine.Canvas); nothing is drawn.</summary>
  public sealed class Canvas : Behaviour
  {
    internal override void Attach(GameObject go)
    {
      base.Attach(go);
      if (!(go.transform is RectTransform)) go.AddComponent<RectTransform>();
    }
  }
}

namespace UnityEngine.UI
{
  // ---- Graphics ----

  /// <summary>The base of the UI graphics: a colour and whether pointer raycasts may hit it. It needs a RectTransform.</summary>
  public abstract class Graphic : UIBehaviour
  {
    [SerializeField] protected Color m_Color = Color.white;
    [SerializeField] bool m_RaycastTarget = true;

    internal override void Attach(GameObject go)
    {
      base.Attach(go);
      if (!(go.transform is RectTransform)) go.AddComponent<RectTransform>();
    }

    public virtual Color color { get => m_Color; set => m_Color = value; }
    public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
    public RectTransform rectTransform => transform as RectTransform;
  }

  public abstract class MaskableGraphic : Graphic { }

  /// <summary>A sprite graphic; fillAmount is kept in 0..1.</summary>
  public class Image : MaskableGraphic
  {
    public enum Type { Simple, Sliced, Tiled, Filled }

    [SerializeField] Sprite m_Sprite;
    [SerializeField] Type m_Type = Type.Simple;
    [Range(0, 1)] [SerializeField] float m_FillAmount = 1f;

    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    public Type type { get => m_Type; set => m_Type = value; }
    public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
  }

  /// <summary>The legacy UI text: its string (null becomes empty, as in Unity).</summary>
  public class Text : MaskableGraphic
  {
    [TextArea] [SerializeField] protected string m_Text = "";

    public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
  }

  /// <summary>
  /// A Canvas's raycaster. The canvas stands for the screen (its rect's bottom left at the screen's origin,
  /// a unit a pixel, no scaling): it hits the raycast-target graphics of this canvas whose rects hold the
  /// pointer's position, the last drawn (the topmost) first.
  /// </summary>
  public class GraphicRaycaster : BaseRaycaster
  {
    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
      Canvas canvas = GetComponent<Canvas>();
      if (canvas == null) return;
      Rect screen = ((RectTransform)canvas.transform).rect;
      Vector3 point = canvas.transform.TransformPoint(new Vector3(screen.x + eventData.position.x, screen.y + eventData.position.y, 0f));
      Graphic[] graphics = canvas.GetComponentsInChildren<Graphic>();
      for (int i = graphics.Length - 1; i >= 0; i--)
      {
        Graphic g = graphics[i];
        if (!g.raycastTarget || !g.isActiveAndEnabled || g.GetComponentInParent<Canvas>() != canvas) continue;
        Vector3 p = g.transform.InverseTransformPoint(point);
        Rect r = g.rectTransform.rect;
        // Only gameObject is filled in each result here; Unity's GraphicRaycaster also sets
        // module, distance, screen position, depth and sorting fields, which the event system uses
        // to order hits from several raycasters.
        if (p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height)
          resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
      }
    }
  }

  // ---- Selectables ----

  /// <summary>How a selectable hands the selection on when navigating.</summary>
  [Serializable]
  public struct Navigation : IEquatable<Navigation>, ICloneRemap
  {
    [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

    [SerializeField] Mode m_Mode;
    [SerializeField] bool m_WrapAround;
    [SerializeField] Selectable m_SelectOnUp;
    [SerializeField] Selectable m_SelectOnDown;
    [SerializeField] Selectable m_SelectOnLeft;
    [SerializeField] Selectable m_SelectOnRight;

    public Mode mode { get => m_Mode; set => m_Mode = value; }
    public bool wrapAround { get => m_WrapAround; set => m_WrapAround = value; }
    public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
    public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
    public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
    public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

    public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };

    public bool Equals(Navigation other) => mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown
      && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;

    object ICloneRemap.CloneRemapped(Func<Object, Object> remap)
    {
      Navigation n = this;
      n.m_SelectOnUp = (Selectable)remap(m_SelectOnUp);
      n.m_SelectOnDown = (Selectable)remap(m_SelectOnDown);
      n.m_SelectOnLeft = (Selectable)remap(m_SelectOnLeft);
      n.m_SelectOnRight = (Selectable)remap(m_SelectOnRight);
      return n;
    }
  }

  /// <summary>
  /// A UI element that can be selected: interactable, navigation (explicit links, or the nearest enabled
  /// selectable in the direction for Automatic/Horizontal/Vertical, by position), and the select/deselect,
  /// pointer-down and move events the event system sends it.
  /// </summary>
  public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
  {
    static readonly List<Selectable> s_Selectables = new List<Selectable>();

    [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
    [SerializeField] Graphic m_TargetGraphic;
    [SerializeField] bool m_Interactable = true;

    /// <summary>
    /// Only these flags are kept: unlike Unity, no colour tint, sprite swap or animation transition
    /// is applied to targetGraphic when they change.
    /// </summary>
    protected bool hasSelection;
    protected bool isPointerInside;
    protected bool isPointerDown;

    public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
    public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

    /// <summary>Making the current selection non-interactable deselects it, as in Unity.</summary>
    public bool interactable
    {
      get => m_Interactable;
      set
      {
        if (m_Interactable == value) return;
        m_Interactable = value;
        if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
          EventSystem.current.SetSelectedGameObject(null);
      }
    }

    /// <summary>
    /// Only the field is checked here; Unity also returns false when a parent CanvasGroup has
    /// interactable turned off.
    /// </summary>
    public virtual bool IsInteractable() => m_Interactable;

    protected override void Awake()
    {
      if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      s_Selectables.Add(this);
      if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
    }

    protected override void OnDisable()
    {
      s_Selectables.Remove(this);
      isPointerInside = isPointerDown = hasSelection = false;
      base.OnDisable();
    }

    /// <summary>Selects this object in the current event system (not while it is already selecting).</summary>
    public virtual void Select()
    {
      if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
      EventSystem.current.SetSelectedGameObject(gameObject);
    }

    /// <summary>The nearest interactable selectable whose centre lies in <paramref name="dir"/> from this one's edge, as Unity scores them.</summary>
    public Selectable FindSelectable(Vector3 dir)
    {
      dir = dir.normalized;
      Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
      Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, localDir));
      float maxScore = float.NegativeInfinity, maxFurthestScore = float.NegativeInfinity;
      bool wantsWrapAround = m_Navigation.wrapAround && (m_Navigation.mode == Navigation.Mode.Vertical || m_Navigation.mode == Navigation.Mode.Horizontal);
      Selectable bestPick = null, bestFurthestPick = null;
      foreach (Selectable sel in s_Selectables.ToArray())
      {
        if (sel == this || sel == null) continue;
        if (!sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
        Vector3 selCenter = Vector3.zero;
        if (sel.transform is RectTransform sr) { Rect r = sr.rect; selCenter = new Vector3(r.x + r.width / 2, r.y + r.height / 2, 0); }
        Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;
        float dot = Vector3.Dot(dir, myVector);
        if (wantsWrapAround && dot < 0)
        {
          float furthest = -dot * myVector.sqrMagnitude;
          if (furthest > maxFurthestScore) { maxFurthestScore = furthest; bestFurthestPick = sel; }
          continue;
        }
        if (dot <= 0) continue;
        float score = dot / myVector.sqrMagnitude;
        if (score > maxScore) { maxScore = score; bestPick = sel; }
      }
      if (wantsWrapAround && bestPick == null) return bestFurthestPick;
      return bestPick;
    }

    static Vector3 GetPointOnRectEdge(RectTransform rect, Vector3 dir)
    {
      if (rect == null) return Vector3.zero;
      float dx = dir.x, dy = dir.y;
      if (dx != 0 || dy != 0) { float m = Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)); dx /= m; dy /= m; }
      Rect r = rect.rect;
      return new Vector3(r.x + r.width / 2 + r.width * dx * 0.5f, r.y + r.height / 2 + r.height * dy * 0.5f, 0);
    }

    public virtual Selectable FindSelectableOnLeft()
    {
      if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnLeft;
      if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.left);
      return null;
    }

    public virtual Selectable FindSelectableOnRight()
    {
      if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnRight;
      if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.right);
      return null;
    }

    public virtual Selectable FindSelectableOnUp()
    {
      if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnUp;
      if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.up);
      return null;
    }

    public virtual Selectable FindSelectableOnDown()
    {
      if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnDown;
      if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.down);
      return null;
    }

    void Navigate(AxisEventData eventData, Selectable sel)
    {
      if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
    }

    /// <summary>Moves the selection to the selectable in the event's direction.</summary>
    public virtual void OnMove(AxisEventData eventData)
    {
      switch (eventData.moveDir)
      {
        case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
        case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
        case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
        case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
      }
    }

    /// <summary>A left press selects this object when it is interactable and navigable.</summary>
    public virtual void OnPointerDown(PointerEventData eventData)
    {
      if (eventData.button != PointerEventData.InputButton.Left) return;
      if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
        EventSystem.current.SetSelectedGameObject(gameObject, eventData);
      isPointerDown = true;
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
      if (eventData.button != PointerEventData.InputButton.Left) return;
      isPointerDown = false;
    }

    public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
    public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }
    public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
    public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook() { UnityHost.ResetParts += () => s_Selectables.Clear(); }
  }

  /// <summary>A button: a left click or a submit invokes onClick when it is active and interactable.</summary>
  public class Button : Selectable, IPointerClickHandler, ISubmitHandler
  {
    [Serializable] public class ButtonClickedEvent : UnityEvent { }

    [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

    public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

    void Press()
    {
      if (!IsActive() || !IsInteractable()) return;
      m_OnClick.Invoke();
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
      if (eventData.button != PointerEventData.InputButton.Left) return;
      Press();
    }

    public virtual void OnSubmit(BaseEventData eventData) => Press();
  }

  /// <summary>An on/off switch: a click or submit flips isOn when it is active and interactable; onValueChanged tells the new value.</summary>
  public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
  {
    [Serializable] public class ToggleEvent : UnityEvent<bool> { }

    [SerializeField] bool m_IsOn;
    public ToggleEvent onValueChanged = new ToggleEvent();

    public bool isOn { get => m_IsOn; set => Set(value); }

    void Set(bool value)
    {
      if (m_IsOn == value) return;
      m_IsOn = value;
      // Unlike Unity's Toggle, no ToggleGroup is consulted and no checkmark graphic is shown or
      // hidden; only the value and the event change.
      onValueChanged.Invoke(m_IsOn);
    }

    void InternalToggle()
    {
      if (!IsActive() || !IsInteractable()) return;
      isOn = !isOn;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
      if (eventData.button != PointerEventData.InputButton.Left) return;
      InternalToggle();
    }

    public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
  }

  /// <summary>A value between minValue and maxValue (rounded when wholeNumbers); moving along its axis steps it by a tenth of the range, or 1.</summary>
  public class Slider : Selectable
  {
    public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
    [Serializable] public class SliderEvent : UnityEvent<float> { }

    [SerializeField] Direction m_Direction = Direction.LeftToRight;
    [SerializeField] float m_MinValue = 0;
    [SerializeField] float m_MaxValue = 1;
    [SerializeField] bool m_WholeNumbers;
    [SerializeField] protected float m_Value;
    [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

    public Direction direction { get => m_Direction; set => m_Direction = value; }
    public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
    public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
    public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); } }
    public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

    public virtual float value
    {
      get => wholeNumbers ? (float)Math.Round(m_Value, MidpointRounding.ToEven) : m_Value;
      set => Set(value);
    }

    public float normalizedValue
    {
      get => Approximately(minValue, maxValue) ? 0 : Mathf.Clamp01((value - minValue) / (maxValue - minValue));
      set => this.value = Mathf.Lerp(minValue, maxValue, value);
    }

    public virtual void SetValueWithoutNotify(float input) => Set(input, false);

    float ClampValue(float input)
    {
      float v = Mathf.Clamp(input, minValue, maxValue);
      if (wholeNumbers) v = (float)Math.Round(v, MidpointRounding.ToEven);
      return v;
    }

    protected virtual void Set(float input, bool sendCallback = true)
    {
      float newValue = ClampValue(input);
      if (m_Value == newValue) return;
      m_Value = newValue;
      // Unlike Unity, no fill or handle rect is moved to show the new value.
      if (sendCallback) m_OnValueChanged.Invoke(newValue);
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      Set(m_Value, false);
    }

    internal static bool Approximately(float a, float b) => Mathf.Abs(b - a) < Mathf.Max(1E-06f * Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)), Mathf.Epsilon * 8);

    bool Horizontal => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
    bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
    float stepSize => wholeNumbers ? 1 : (maxValue - minValue) * 0.1f;

    /// <summary>
    /// Only navigation moves the value here; Unity's Slider also sets it from pointer presses and
    /// drags on its rect.
    /// </summary>
    public override void OnMove(AxisEventData eventData)
    {
      if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
      switch (eventData.moveDir)
      {
        case MoveDirection.Left:
          if (Horizontal && FindSelectableOnLeft() == null) Set(reverseValue ? value + stepSize : value - stepSize);
          else base.OnMove(eventData);
          break;
        case MoveDirection.Right:
          if (Horizontal && FindSelectableOnRight() == null) Set(reverseValue ? value - stepSize : value + stepSize);
          else base.OnMove(eventData);
          break;
        case MoveDirection.Up:
          if (!Horizontal && FindSelectableOnUp() == null) Set(reverseValue ? value - stepSize : value + stepSize);
          else base.OnMove(eventData);
          break;
        case MoveDirection.Down:
          if (!Horizontal && FindSelectableOnDown() == null) Set(reverseValue ? value + stepSize : value - stepSize);
          else base.OnMove(eventData);
          break;
      }
    }

    public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic && Horizontal ? null : base.FindSelectableOnLeft();
    public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic && Horizontal ? null : base.FindSelectableOnRight();
    public override Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Automatic && !Horizontal ? null : base.FindSelectableOnUp();
    public override Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Automatic && !Horizontal ? null : base.FindSelectableOnDown();
  }

  /// <summary>A scroll position in 0..1 (stepped when numberOfSteps &gt; 1) and the handle's size; onValueChanged tells a changed value.</summary>
  public class Scrollbar : Selectable
  {
    public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
    [Serializable] public class ScrollEvent : UnityEvent<float> { }

    [SerializeField] Direction m_Direction = Direction.LeftToRight;
    [Range(0f, 1f)] [SerializeField] float m_Value;
    [Range(0f, 1f)] [SerializeField] float m_Size = 0.2f;
    [Range(0, 11)] [SerializeField] int m_NumberOfSteps = 0;
    [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

    public Direction direction { get => m_Direction; set => m_Direction = value; }
    public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
    public int numberOfSteps { get => m_NumberOfSteps; set { if (m_NumberOfSteps == value) return; m_NumberOfSteps = value; Set(m_Value); } }
    public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

    /// <summary>The value, stepped; setting it does not clamp (Unity leaves that to the callers, as ScrollRect's elasticity needs).</summary>
    public float value
    {
      get
      {
        float v = m_Value;
        if (m_NumberOfSteps > 1) v = (float)Math.Round(v * (m_NumberOfSteps - 1), MidpointRounding.ToEven) / (m_NumberOfSteps - 1);
        return v;
      }
      set => Set(value);
    }

    public virtual void SetValueWithoutNotify(float input) => Set(input, false);

    void Set(float input, bool sendCallback = true)
    {
      float currentValue = m_Value;
      m_Value = input;
      if (currentValue == value) return;
      // Unlike Unity, the handle rect is not moved or resized to show the value and size.
      if (sendCallback) m_OnValueChanged.Invoke(value);
    }

    bool Horizontal => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
    bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
    float stepSize => m_NumberOfSteps > 1 ? 1f / (m_NumberOfSteps - 1) : 0.1f;

    /// <summary>
    /// Only navigation moves the value here; Unity's Scrollbar also follows drags of its handle and
    /// steps by size while the track is held down.
    /// </summary>
    public override void OnMove(AxisEventData eventData)
    {
      if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
      switch (eventData.moveDir)
      {
        case MoveDirection.Left:
          if (Horizontal && FindSelectableOnLeft() == null) Set(Mathf.Clamp01(reverseValue ? value + stepSize : value - stepSize));
          else base.OnMove(eventData);
          break;
        case MoveDirection.Right:
          if (Horizontal && FindSelectableOnRight() == null) Set(Mathf.Clamp01(reverseValue ? value - stepSize : value + stepSize));
          else base.OnMove(eventData);
          break;
        case MoveDirection.Up:
          if (!Horizontal && FindSelectableOnUp() == null) Set(Mathf.Clamp01(reverseValue ? value - stepSize : value + stepSize));
          else base.OnMove(eventData);
          break;
        case MoveDirection.Down:
          if (!Horizontal && FindSelectableOnDown() == null) Set(Mathf.Clamp01(reverseValue ? value + stepSize : value - stepSize));
          else base.OnMove(eventData);
          break;
      }
    }

    public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic && Horizontal ? null : base.FindSelectableOnLeft();
    public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic && Horizontal ? null : base.FindSelectableOnRight();
    public override Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Automatic && !Horizontal ? null : base.FindSelectableOnUp();
    public override Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Automatic && !Horizontal ? null : base.FindSelectableOnDown();
  }

  /// <summary>
  /// Scrolls its content within the viewport: the normalized positions are computed from the content's and
  /// the viewport's rects, setting one moves the content, and the scrollbars follow (a scrollbar's value moves
  /// the content). No dragging, inertia or elastic pull-back.
  /// </summary>
  public class ScrollRect : UIBehaviour
  {
    [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

    [SerializeField] RectTransform m_Content;
    [SerializeField] bool m_Horizontal = true;
    [SerializeField] bool m_Vertical = true;
    [SerializeField] RectTransform m_Viewport;
    [SerializeField] Scrollbar m_HorizontalScrollbar;
    [SerializeField] Scrollbar m_VerticalScrollbar;
    [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

    Vector2 viewMin, viewMax, contentMin, contentMax;
    Vector2 prevPosition, prevViewMin, prevViewMax, prevContentMin, prevContentMax;
    bool hasPrev;

    internal override void Attach(GameObject go)
    {
      base.Attach(go);
      if (!(go.transform is RectTransform)) go.AddComponent<RectTransform>();
    }

    public RectTransform content { get => m_Content; set => m_Content = value; }
    public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
    public bool vertical { get => m_Vertical; set => m_Vertical = value; }
    public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
    public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

    public Scrollbar horizontalScrollbar
    {
      get => m_HorizontalScrollbar;
      set
      {
        if (m_HorizontalScrollbar) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
        m_HorizontalScrollbar = value;
        if (m_HorizontalScrollbar && isActiveAndEnabled) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
      }
    }

    public Scrollbar verticalScrollbar
    {
      get => m_VerticalScrollbar;
      set
      {
        if (m_VerticalScrollbar) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
        m_VerticalScrollbar = value;
        if (m_VerticalScrollbar && isActiveAndEnabled) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
      }
    }

    RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

    protected override void OnEnable()
    {
      base.OnEnable();
      if (m_HorizontalScrollbar) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
      if (m_VerticalScrollbar) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
    }

    protected override void OnDisable()
    {
      if (m_HorizontalScrollbar) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
      if (m_VerticalScrollbar) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
      hasPrev = false;
      base.OnDisable();
    }

    static float Get(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

    /// <summary>The view's rect and the content's rect in the view's space (a content smaller than the view is padded to it around its pivot).</summary>
    void UpdateBounds()
    {
      RectTransform view = viewRect;
      Rect vr = view.rect;
      viewMin = new Vector2(vr.x, vr.y);
      viewMax = new Vector2(vr.x + vr.width, vr.y + vr.height);
      if (m_Content == null) { contentMin = contentMax = new Vector2(0, 0); return; }
      Vector3[] corners = new Vector3[4];
      m_Content.GetWorldCorners(corners);
      float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
      foreach (Vector3 c in corners)
      {
        Vector3 p = view.InverseTransformPoint(c);
        minX = Mathf.Min(minX, p.x); minY = Mathf.Min(minY, p.y);
        maxX = Mathf.Max(maxX, p.x); maxY = Mathf.Max(maxY, p.y);
      }
      float[] cMin = { minX, minY }, cMax = { maxX, maxY };
      float[] pivot = { m_Content.pivot.x, m_Content.pivot.y };
      for (int axis = 0; axis < 2; axis++)
      {
        float viewSize = Get(viewMax, axis) - Get(viewMin, axis);
        float size = cMax[axis] - cMin[axis], center = (cMax[axis] + cMin[axis]) / 2;
        float excess = viewSize - size;
        if (excess > 0) { center -= excess * (pivot[axis] - 0.5f); size = viewSize; }
        cMin[axis] = center - size / 2; cMax[axis] = center + size / 2;
      }
      contentMin = new Vector2(cMin[0], cMin[1]);
      contentMax = new Vector2(cMax[0], cMax[1]);
    }

    float GetNormalizedPosition(int axis)
    {
      UpdateBounds();
      float contentSize = Get(contentMax, axis) - Get(contentMin, axis), viewSize = Get(viewMax, axis) - Get(viewMin, axis);
      if (contentSize <= viewSize || Slider.Approximately(contentSize, viewSize))
        return Get(viewMin, axis) > Get(contentMin, axis) ? 1 : 0;
      return (Get(viewMin, axis) - Get(contentMin, axis)) / (contentSize - viewSize);
    }

    /// <summary>Moves the content so the normalized position along <paramref name="axis"/> becomes <paramref name="value"/>.</summary>
    protected virtual void SetNormalizedPosition(float value, int axis)
    {
      if (m_Content == null) return;
      UpdateBounds();
      float hiddenLength = (Get(contentMax, axis) - Get(contentMin, axis)) - (Get(viewMax, axis) - Get(viewMin, axis));
      float contentBoundsMinPosition = Get(viewMin, axis) - value * hiddenLength;
      Vector2 anchored = m_Content.anchoredPosition;
      float newAnchoredPosition = Get(anchored, axis) + contentBoundsMinPosition - Get(contentMin, axis);
      if (Mathf.Abs(Get(anchored, axis) - newAnchoredPosition) > 0.01f)
      {
        if (axis == 0) anchored.x = newAnchoredPosition; else anchored.y = newAnchoredPosition;
        m_Content.anchoredPosition = anchored;
        UpdateBounds();
      }
    }

    public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
    public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }
    public Vector2 normalizedPosition
    {
      get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
      set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
    }

    void SetHorizontalNormalizedPosition(float value) => SetNormalizedPosition(value, 0);
    void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

    /// <summary>How far the content lies outside the view along <paramref name="axis"/> (0 when it covers the view).</summary>
    float Offset(int axis)
    {
      if (axis == 0 ? !m_Horizontal : !m_Vertical) return 0;
      float minOffset = Get(viewMin, axis) - Get(contentMin, axis);
      float maxOffset = Get(viewMax, axis) - Get(contentMax, axis);
      if (minOffset < -0.001f) return minOffset;
      if (maxOffset > 0.001f) return maxOffset;
      return 0;
    }

    void UpdateScrollbars()
    {
      for (int axis = 0; axis < 2; axis++)
      {
        Scrollbar bar = axis == 0 ? m_HorizontalScrollbar : m_VerticalScrollbar;
        if (!bar) continue;
        float contentSize = Get(contentMax, axis) - Get(contentMin, axis), viewSize = Get(viewMax, axis) - Get(viewMin, axis);
        bar.size = contentSize > 0 ? Mathf.Clamp01((viewSize - Mathf.Abs(Offset(axis))) / contentSize) : 1;
        bar.value = GetNormalizedPosition(axis);
      }
    }

    /// <summary>When the content or the view changed, the scrollbars follow and onValueChanged tells the normalized position.</summary>
    protected virtual void LateUpdate()
    {
      if (!m_Content) return;
      UpdateBounds();
      Vector2 position = m_Content.anchoredPosition;
      if (!hasPrev || position != prevPosition || viewMin != prevViewMin || viewMax != prevViewMax || contentMin != prevContentMin || contentMax != prevContentMax)
      {
        UpdateScrollbars();
        m_OnValueChanged.Invoke(normalizedPosition);
        UpdateBounds();
        hasPrev = true;
        prevPosition = m_Content.anchoredPosition;
        prevViewMin = viewMin; prevViewMax = viewMax; prevContentMin = contentMin; prevContentMax = contentMax;
      }
    }
  }
}
