/*
 * Popup that hides itself and runs its registered callbacks when play-again is pressed.
 */
using System;
using UnityEngine;

public class BriefPopup : MonoBehaviour
{
    private Action _onPlayAgain;

    public void Display(Action onPlayAgain)
    {
        gameObject.SetActive(true);
        // Removing first keeps repeated Display calls from registering the same callback twice.
        _onPlayAgain -= onPlayAgain;
        _onPlayAgain += onPlayAgain;
    }

    public void UI_OnPlayAgain()
    {
        gameObject.SetActive(false);
        _onPlayAgain?.Invoke();
    }
}
