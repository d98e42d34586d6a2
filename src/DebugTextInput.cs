/*
 * Text prompt that is hidden on Awake. Open shows it with a label and starting text, and
 * committing an edit raises the entered text through onTextInputEvent. The close button, if
 * assigned, only hides the panel, and inputText reads the field directly at any time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DebugTextInput: MonoBehaviour
{
    [SerializeField]
    Text header;

    [SerializeField]
    Button buttonClose;

    [SerializeField]
    InputField textInput;

    public class OnTextInputEvent: UnityEvent<string>{}

    public OnTextInputEvent onTextInputEvent = new OnTextInputEvent();

    void Awake()
    {
        RegisterWidgetListeners();
        Close();
    }

    void RegisterWidgetListeners()
    {
        textInput.onEndEdit.AddListener(OnEndEdit);
        
        if (buttonClose != null)
        {
            buttonClose.onClick.AddListener(Close);
        }
    }

    void OnEndEdit(string inputText)
    {
        // A cancelled edit raises nothing, so listeners only receive committed text.
        if (textInput.wasCanceled)
        {
            return;
        }

        onTextInputEvent.Invoke(inputText);
    }

    public string inputText
    {
        get
        {
            return textInput.text;
        }
    }

    /// <returns>false if this widget was opened before and is still active, opens otherwise</returns>
    public bool Open(string label, string initialText="")
    {
        if (gameObject.activeSelf)
        {
            return false;
        }

        // Label and text are set only when the panel was hidden, so a repeated Open keeps what the
        // user typed.
        header.text = label;
        textInput.text = initialText;

        gameObject.SetActive(true);

        return true;
    }
    
    public void Close()
    {
        gameObject.SetActive(false);
    }
}
