/*
 * Drives one stat gauge that drains over time, shows its fill on a UI image and raises _onEmpty
 * when it hits zero. Awake leaves it paused. Initialize resets the value and unpauses it with
 * speed 0, so it drains only after SetSpeed. While the fill ratio is at or below _warningRatio,
 * Update pulses the color and punches the scale at intervals. Going back above the ratio restores
 * the color and kills the tween.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Gauge : MonoBehaviour
{
    [Header("Warning")]
    [SerializeField][Range(0, 1)] private float _warningRatio = 0.2f;
    [SerializeField] private float _warningDelay = 5f;
    [SerializeField] private Color _warningColor = Color.red;
    [SerializeField] private float _warningColorSpeed = 1;

    [Header("Progression")]
    [SerializeField] private CardData.eStats _stats;
    [SerializeField] private float _initialValue;
    [SerializeField] private float _maxValue;
    [SerializeField] private Image _progression = null;

    /// <summary>
    /// Raised with this gauge whenever the value is at or below zero after a change; Update raises
    /// it again on every unpaused frame while the gauge stays empty.
    /// </summary>
    public Action<Gauge> _onEmpty;

    private float _currentValue;
    private float _speed;
    private bool _paused;
    private Color _initialProgressionColor = Color.white;
    private float _currentWarningDelay;

    public CardData.eStats Stats => _stats;
    
    void Awake()
    {
        _paused = true;
        _currentValue = _initialValue;
        Refresh();

        // Captured after Refresh so the warning pulse and the reset above the ratio can return to
        // the inspector color.
        _initialProgressionColor = _progression.color;
    }

    void Update()
    {
        if(_paused == true)
        {
            return;
        }

        // remove value
        _currentValue = Mathf.Clamp(_currentValue - Time.deltaTime * _speed, 0, _maxValue);
        Refresh();

        // check if empty
        if(_currentValue <= 0)
        {
            _onEmpty?.Invoke(this);
        }
        else if((_currentValue / _maxValue) <= _warningRatio)
        {
            // manage delay before warning
            if(_currentWarningDelay > 0)
            {
                // The delay is 0 on first entry into the warning zone, so the first punch fires at
                // once; DisplayWarning then reloads it, e.g. 5 seconds between punches.
                _currentWarningDelay -= Time.deltaTime;
            }

            // trigger warning when 0
            if(_currentWarningDelay <= 0)
            {
                DisplayWarning();
            }

            // refresh color
            RefreshWarningColor();
        }
        else // reset warning color when > ratio
        {
            _progression.color = _initialProgressionColor;
            _currentWarningDelay = 0;

            transform.DOKill();
        }
    }

    public void Initialize()
    {
        _currentValue = _initialValue;
        _paused = false;
        _speed = 0;

        Refresh();
    }

    public void AddAmount(int amount)
    {
        _currentValue = Mathf.Clamp(_currentValue + amount, 0, _maxValue);
        Refresh();

        // check if empty
        if (_currentValue <= 0)
        {
            _onEmpty?.Invoke(this);
        }
    }

    public void SetSpeed(float speed)
    {
        _speed = speed;
    }

    public void Pause(bool paused)
    {
        _paused = paused;
    }

    private void Refresh()
    {
        // update displayed progression
        if (_progression != null && _maxValue > 0)
        {
            // E.g. 30 of 100 gives a fill of 0.3; the guard on _maxValue avoids dividing by zero.
            _progression.fillAmount = _currentValue / _maxValue;
        }
    }

    private void DisplayWarning()
    {
        _currentWarningDelay = _warningDelay;

        // use dotween to punch the ui scale
        transform.DOPunchScale(new Vector3(0.1f, 0.1f), 2f, 2, 1);
    }

    private void RefreshWarningColor()
    {
        float currentTime = Time.time;
        if(_warningColorSpeed > 0)
        {
            // x runs from 0 to 1 and back once every 1/_warningColorSpeed seconds: at time 0,
            // cos(π) = -1 gives x = 0 (initial color), and half a period later x = 1 (warning
            // color).
            float x = 0.5f * Mathf.Cos(_warningColorSpeed * 2 * Mathf.PI * currentTime + Mathf.PI) + 0.5f;
            _progression.color = Color.Lerp(_initialProgressionColor, _warningColor, x);
        }
    }
}
