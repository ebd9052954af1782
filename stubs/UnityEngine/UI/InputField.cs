// Stand-in for the Unity engine: InputField. It holds its text, mirrors it on its Text component, fires onValueChanged / onEndEdit / onSubmit,
// and while focused (clicked, selected or activated, which selects it) takes Input.inputString each frame: '\b' deletes, Return ends a single-line edit, Escape cancels.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICanvasElement, ILayoutElement {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public enum InputType { Standard = 0, AutoCorrect = 1, Password = 2 }
        public enum CharacterValidation { None = 0, Integer = 1, Decimal = 2, Alphanumeric = 3, Name = 4, EmailAddress = 5 }
        public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType;
        [SerializeField] InputType m_InputType;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] TouchScreenKeyboardType m_KeyboardType;
        [SerializeField] LineType m_LineType;
        [SerializeField] bool m_HideMobileInput, m_ReadOnly, m_CustomCaretColor, m_ShouldActivateOnSelect = true;
        [SerializeField] CharacterValidation m_CharacterValidation;
        [SerializeField] int m_CharacterLimit, m_CaretWidth = 1;
        [SerializeField, NonSerializedClone] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField, NonSerializedClone] EndEditEvent m_OnDidEndEdit = new EndEditEvent();
        [SerializeField, NonSerializedClone] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] OnValidateInput m_OnValidateInput;
        [SerializeField] Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f), m_SelectionColor = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        [SerializeField] protected string m_Text = "";
        [SerializeField] float m_CaretBlinkRate = 0.85f;
        [NonSerializedClone] bool focused, wasCanceledFlag;
        [NonSerializedClone] int caret, anchor;

        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; ApplyContentType(); } }
        public TouchScreenKeyboardType keyboardType { get { return m_KeyboardType; } set { m_KeyboardType = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
        public EndEditEvent onEndEdit { get { return m_OnDidEndEdit; } set { m_OnDidEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        [Obsolete] public OnChangeEvent onValueChange { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public bool isFocused { get { return focused; } }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        void SetText(string value, bool sendCallback) {
            if (m_Text == value) return;
            string v = value ?? "";
            v = v.Replace("\0", "");
            if (m_LineType == LineType.SingleLine) v = v.Replace("\n", "").Replace("\r", "");
            if (m_CharacterValidation != CharacterValidation.None || m_OnValidateInput != null) {
                var sb = new System.Text.StringBuilder();
                foreach (char ch in v) { char c = Validate(sb.ToString(), sb.Length, ch); if (c != '\0') sb.Append(c); }
                v = sb.ToString();
            }
            if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
            if (m_Text == v) { UpdateLabel(); return; }
            m_Text = v;
            caret = Mathf.Min(caret, v.Length); anchor = Mathf.Min(anchor, v.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>
        /// Unlike Unity, which also sets a matching keyboardType for most content types (such as a
        /// number pad for integers or an email keyboard), this stub leaves m_KeyboardType as it is.
        /// </summary>
        void ApplyContentType() {
            switch (m_ContentType) {
                case ContentType.Standard: case ContentType.Autocorrected: m_InputType = m_ContentType == ContentType.Standard ? InputType.Standard : InputType.AutoCorrect; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.IntegerNumber: case ContentType.Pin: m_LineType = LineType.SingleLine; m_InputType = m_ContentType == ContentType.Pin ? InputType.Password : InputType.Standard; m_CharacterValidation = CharacterValidation.Integer; break;
                case ContentType.DecimalNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Decimal; break;
                case ContentType.Alphanumeric: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                case ContentType.Name: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Name; break;
                case ContentType.EmailAddress: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.EmailAddress; break;
                case ContentType.Password: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.None; break;
            }
            UpdateLabel();
        }

        /// <summary>The character as it may be inserted at pos, or '\0' when it is refused.</summary>
        protected char Validate(string text, int pos, char ch) {
            if (m_OnValidateInput != null) return m_OnValidateInput(text, pos, ch);
            switch (m_CharacterValidation) {
                case CharacterValidation.Integer:
                    if (ch >= '0' && ch <= '9') return ch;
                    return ch == '-' && pos == 0 && !text.Contains("-") ? ch : '\0';
                case CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    return (ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",") ? ch : '\0';
                case CharacterValidation.Alphanumeric: return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
                case CharacterValidation.Name:
                    if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpperInvariant(ch) : char.ToLowerInvariant(ch);
                    return (ch == ' ' || ch == '\'') && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'' ? ch : '\0';
                case CharacterValidation.EmailAddress:
                    if (char.IsLetterOrDigit(ch) && ch < 128) return ch;
                    if (ch == '@') return text.IndexOf('@') == -1 ? ch : '\0';
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0) return ch;
                    return ch == '.' && pos > 0 && text[pos - 1] != '.' ? ch : '\0';
            }
            return ch;
        }

        /// <summary>Shows the text (or asterisks) on the Text component, and the placeholder when empty.</summary>
        public void ForceLabelUpdate() { UpdateLabel(); }
        protected void UpdateLabel() {
            if (m_TextComponent != null) m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        protected override void OnEnable() { base.OnEnable(); m_Text = m_Text ?? ""; UpdateLabel(); }
        protected override void OnDisable() { focused = false; base.OnDisable(); }

        // ---- focus ----
        public void ActivateInputField() {
            if (m_TextComponent == null || !IsActive() || !IsInteractable()) return;
            if (!focused) { focused = true; wasCanceledFlag = false; caret = m_Text.Length; anchor = 0; }
            // a focused field is the selected object, the one that gets the typing (the one selected before loses focus)
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject && !EventSystem.current.alreadySelecting)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public void DeactivateInputField() { DeactivateInputField(false); }
        public void DeactivateInputField(bool clearSelection) {
            if (!focused) return;
            focused = false;
            caret = anchor = m_Text.Length;
            m_OnDidEndEdit.Invoke(m_Text);
        }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); if (m_ShouldActivateOnSelect) ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public override void OnPointerDown(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            bool wasFocused = focused;
            base.OnPointerDown(eventData);
            if (!wasFocused) ActivateInputField();
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !focused) ActivateInputField(); }
        /// <summary>
        /// The drag handlers are empty in this stub; in Unity, dragging across a focused field
        /// extends the text selection.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        // ---- typing ----
        public virtual void OnUpdateSelected(BaseEventData eventData) {
            if (!focused) return;
            // Escape ends editing but keeps the typed text in this stub; in Unity, a canceled edit
            // puts back the text the field held when editing began.
            if (Input.GetKeyDown(KeyCode.Escape)) { wasCanceledFlag = true; DeactivateInputField(); eventData.Use(); return; }
            // Only Input.inputString, Backspace, Return and Escape are read here, so arrow keys,
            // Delete, Home, End and copy or paste shortcuts do nothing in this stub, unlike Unity,
            // which handles them.
            string typed = Input.inputString ?? "";
            if (typed.Length == 0 && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))) typed = "\n";
            foreach (char ch in typed) {
                if (!focused) break;
                if (ch == '\b') { if (!m_ReadOnly) Backspace(); continue; }
                if (ch == '\n' || ch == '\r') {
                    if (m_LineType != LineType.MultiLineNewline) {
                        m_OnSubmit.Invoke(m_Text);
                        DeactivateInputField();
                        break;
                    }
                }
                if (m_ReadOnly || ch == '\0' || ch == '\x1b') continue;
                Insert(ch == '\r' ? '\n' : ch);
            }
            eventData.Use();
        }
        void Backspace() {
            int a = Math.Min(caret, anchor), b = Math.Max(caret, anchor);
            if (a == b) { if (a == 0) return; a--; }
            string t = m_Text.Remove(a, b - a);
            caret = anchor = a;
            SetText(t, true);
        }
        void Insert(char ch) {
            int a = Math.Min(caret, anchor), b = Math.Max(caret, anchor);
            string before = m_Text.Remove(a, b - a);
            char c = Validate(before.Substring(0, a), a, ch);
            if (c == '\0') return;
            if (m_CharacterLimit > 0 && before.Length >= m_CharacterLimit) return;
            caret = anchor = a + 1;
            m_Text = before.Insert(a, c.ToString());
            UpdateLabel();
            m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>
        /// Empty in this stub, so no caret or selection highlight is ever drawn; Unity builds that
        /// geometry during the canvas rebuild.
        /// </summary>
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return m_TextComponent != null ? Text.EstimateWidth(m_Text, m_TextComponent.fontSize, m_TextComponent.fontStyle) : 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return m_TextComponent != null ? Text.EstimateHeight(m_Text, m_TextComponent.fontSize, m_TextComponent.lineSpacing, 0f) : 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 1; } }
    }
}

namespace UnityEngine {
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10, DecimalPad = 11 }
    /// <summary>No on-screen keyboard here: Open gives a keyboard that is never visible.</summary>
    public class TouchScreenKeyboard {
        /// <summary>
        /// Always false in this stub; in Unity it is true while an on-screen keyboard is shown.
        /// </summary>
        public static bool visible { get { return false; } }
        public string text { get; set; } = "";
        public bool active { get; set; }
        /// <summary>
        /// Always true in this stub, so any keyboard counts as finished at once; in Unity it turns
        /// true only when the user closes the keyboard.
        /// </summary>
        public bool done { get { return true; } }
        public static TouchScreenKeyboard Open(string text) { return new TouchScreenKeyboard { text = text ?? "" }; }
        /// <summary>
        /// The keyboard type is ignored in this stub.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) { return Open(text); }
    }
}
