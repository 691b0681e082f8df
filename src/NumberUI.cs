/*
 * A floating number with a stat icon. Initialize jitters its position and fills in the icon and
 * text. Begin tweens it by _movementOffset and reports back when the tween completes, and Stop
 * kills the tween so that report never comes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

public class NumberUI : MonoBehaviour
{
    [Serializable]
    public class StatsIcon
    {
        public CardData.eStats Stats;
        public Sprite Sprite;
    }

    [SerializeField] private TextMeshPro _text = null;
    [SerializeField] private SpriteRenderer _icon = null;
    [SerializeField] private Vector2 _initialOffset = Vector2.zero;
    [SerializeField] private Vector3 _movementOffset = Vector3.zero;
    [SerializeField] private float _movementDuration = 1;
    [SerializeField] private List<StatsIcon> _statsIcons = new List<StatsIcon>();

    public void Initialize(CardData.eStats stats, int amount)
    {
        // set random offset
        transform.position += new Vector3(UnityEngine.Random.Range(-_initialOffset.x, _initialOffset.x), UnityEngine.Random.Range(-_initialOffset.y, _initialOffset.y), 0);

        SetIcon(stats);
        SetText(amount);
    }

    public void Begin(Action<NumberUI> onCompleted)
    {
        // use DoTween to move it and call On Complete at the end
        transform.DOMove(transform.position + _movementOffset, _movementDuration).OnComplete(() =>
        {
            onCompleted?.Invoke(this);
        });
    }

    public void Stop()
    {
        transform.DOKill();
    }

    private void SetIcon(CardData.eStats stats)
    {
        if(_icon != null)
        {
            // Takes the first entry matching the stat; with no match the icon keeps whatever
            // sprite it already had, which may be from an earlier use.
            for(int i = 0; i < _statsIcons.Count; i++)
            {
                if(_statsIcons[i].Stats == stats)
                {
                    _icon.sprite = _statsIcons[i].Sprite;
                    break;
                }
            }
        }
    }

    private void SetText(int amount)
    {
        if(_text != null)
        {
            // E.g. 5 gives "+ 5" and -3 gives " -3"; zero counts as positive.
            _text.text = ((amount >= 0) ? "+" : "") + " " + amount.ToString();
        }
    }
}
