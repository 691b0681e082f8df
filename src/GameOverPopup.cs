/*
 * Shows a game-over popup that can fade in and label the reached phase, then hides itself and runs
 * the stored play-again callbacks when its button handler fires.
 */
using System;
using TMPro;
using UnityEngine;

public class GameOverPopup : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _phaseIndexText;

    private Animator _animator;
    private Action _onPlayAgain;

    public void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
    }

    public void Display(bool fadeIn, int phaseIndex, Action onPlayAgain)
    {
        gameObject.SetActive(true);

        // Removing first stops repeated Display calls from registering the same callback twice,
        // while different callbacks still accumulate.
        _onPlayAgain -= onPlayAgain;
        _onPlayAgain += onPlayAgain;

        if (_animator != null && fadeIn)
        {
            _animator.SetTrigger("FadeIn");
        }

        if (_phaseIndexText != null)
        {
            // Index 0 leaves the label blank; index 2 shows "PHASE 3".
            if (phaseIndex > 0)
            {
                _phaseIndexText.text = "PHASE " + (phaseIndex + 1);
            }
            else
            {
                _phaseIndexText.text = "";
            }
        }
    }

    public void UI_OnPlayAgain()
    {
        gameObject.SetActive(false);
        _onPlayAgain?.Invoke();
    }
}
