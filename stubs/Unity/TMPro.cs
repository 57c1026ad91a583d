// A plain stand-in for TextMesh Pro (not TMP itself): the text components keep their string and
// visible-character count, and TMP_Dropdown keeps its options and value (clamped to the options,
// onValueChanged, the caption text). Nothing is laid out, meshed or drawn; the dropdown's list
// (Show/Hide) is not built.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
  /// <summary>The base of the TextMesh Pro text components.</summary>
  public abstract class TMP_Text : MaskableGraphic
  {
    [TextArea] [SerializeField] protected string m_text;
    [SerializeField] protected int m_maxVisibleCharacters = 99999;

    public virtual string text { get => m_text; set => m_text = value; }
    /// <summary>How many characters are shown (the text itself is unchanged).</summary>
    public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
  }

  /// <summary>TextMesh Pro text on a UI canvas.</summary>
  public class TextMeshProUGUI : TMP_Text { }

  /// <summary>
  /// A dropdown: its options, the selected index (kept within the options; ignored while there are none),
  /// onValueChanged, and the caption text that shows the selected option.
  /// </summary>
  public class TMP_Dropdown : Selectable
  {
    [Serializable]
    public class OptionData
    {
      [SerializeField] string m_Text;
      public OptionData() { }
      public OptionData(string text) { m_Text = text; }
      public string text { get => m_Text; set => m_Text = value; }
    }

    [Serializable] public class DropdownEvent : UnityEvent<int> { }

    [SerializeField] TMP_Text m_CaptionText;
    [SerializeField] int m_Value;
    [SerializeField] List<OptionData> m_Options = new List<OptionData>();
    [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

    public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
    public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
    public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

    public int value { get => m_Value; set => SetValue(value); }

    public void SetValueWithoutNotify(int input) => SetValue(input, false);

    void SetValue(int value, bool sendCallback = true)
    {
      if (value == m_Value || options.Count == 0) return;
      m_Value = Mathf.Clamp(value, 0, options.Count - 1);
      RefreshShownValue();
      if (sendCallback) m_OnValueChanged.Invoke(m_Value);
    }

    protected override void Start()
    {
      base.Start();
      RefreshShownValue();
    }

    /// <summary>Shows the selected option's text in the caption.</summary>
    public void RefreshShownValue()
    {
      OptionData data = null;
      if (options.Count > 0 && m_Value >= 0) data = options[Mathf.Clamp(m_Value, 0, options.Count - 1)];
      if (m_CaptionText) m_CaptionText.text = data?.text ?? "";
    }

    public void AddOptions(List<OptionData> options)
    {
      this.options.AddRange(options);
      RefreshShownValue();
    }

    public void AddOptions(List<string> options)
    {
      foreach (string s in options) this.options.Add(new OptionData(s));
      RefreshShownValue();
    }

    public void ClearOptions()
    {
      options.Clear();
      m_Value = 0;
      RefreshShownValue();
    }
  }
}
