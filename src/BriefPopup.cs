using System;
using UnityEngine;

public class BriefPopup : MonoBehaviour
{
    private Action _onPlayAgain;

    public void Display(Action onPlayAgain)
    {
        gameObject.SetActive(true);
        // Handlers accumulate: each call adds another subscriber and none is ever removed, so
        // every earlier callback fires again on the next play-again.
        _onPlayAgain += onPlayAgain;
    }

    public void UI_OnPlayAgain()
    {
        gameObject.SetActive(false);
        _onPlayAgain?.Invoke();
    }
}
