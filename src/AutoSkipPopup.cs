/*
 * Shows a popup that closes itself after _maximumTime seconds, or earlier through UI_Skip once
 * _minimumTime has passed, and then runs the callback given to Display.
 */
using System;
using UnityEngine;

public class AutoSkipPopup : MonoBehaviour
{
    [SerializeField] private float _minimumTime;
    [SerializeField] private float _maximumTime;

    private bool _isActive = false;
    private float _currentTime;
    private Action _onClose;

    public void Update()
    {
        if (!_isActive)
        {
            return;
        }

        _currentTime += Time.deltaTime;

        if (_currentTime >= _maximumTime)
        {
            Close();
        }
    }

    public void Display(Action onCompleted)
    {
        this.gameObject.SetActive(true);
        _isActive = true;
        _currentTime = 0f;
        _onClose = onCompleted;
    }

    /// <summary>
    /// A skip before _minimumTime is ignored. With 1 and 5 seconds, a tap at 0.6 s does nothing and
    /// a tap at 1.2 s closes the popup.
    /// </summary>
    public void UI_Skip()
    {
        if (_currentTime >= _minimumTime)
        {
            Close();
        }
    }

    private void Close()
    {
        this.gameObject.SetActive(false);
        _isActive = false;
        _onClose?.Invoke();
    }
}
