/*
 * Toggles a Button's interactable state and switches its optional label between its starting color
 * and a disabled color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private Color _textDisabledColor = Color.gray;
    private Color _textNormalColor = Color.white;
    private Button _button;

    void Awake()
    {
        // Captured in Awake so that SetInteractable(true) restores the label's authored color.
        // Without a label, the white default is never used.
        _button = GetComponentInChildren<Button>();
        if (_text != null)
        {
            _textNormalColor = _text.color;
        }
    
    }

    public void SetInteractable(bool enabled)
    { 
        _button.interactable = enabled;
        if (_text != null)
        {
            _text.color = enabled ? _textNormalColor : _textDisabledColor;
        }
    }
}
