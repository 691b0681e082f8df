/*
 * Manages the player's hand of cards on fixed anchors and sends them to the board's drop zones
 * through JourneyController. Anchors are gathered once, and the _cards dictionary maps each filled
 * anchor to its card, so an anchor missing from it is free. A tap on a card toggles the selection.
 * A drop-zone tap relayed by the journey flies the selected card there, and if the zone is already
 * filled, its card is first taken back into the hand. When the journey reports a phase done, the
 * hand is refilled from CardManager, and finished or cleared cards go back to CardManager by name
 * and are destroyed.
 */
using System;
using System.Collections.Generic;
using Common.Audio;
using DG.Tweening;
using UnityEngine;

public class HandController : MonoBehaviour
{
    /// <summary>
    /// Shifts both Bezier control points 4 units along z, bending the drop path away from a
    /// straight line.
    /// </summary>
    private static readonly Vector3 DROP_HAND_BEZIER_HANDLE = new Vector3(0, 0, -4.0f);
    private const float DROP_HAND_DURATION = 0.5f;
    private const float DROP_HAND_SCALE = 1.2f;
    private static readonly Vector3 HAND_CARD_SCALE = new Vector3(0.65f, 0.65f, 0.65f);
    private static readonly Vector3 SHAKE = new Vector3(0, 0, -0.5f);
    private const float SHAKE_DURATION = 0.3f;
    private const float DROP_ROTATION = 3.0f;

    private static readonly Vector3 DROP_OFFSET = new Vector3(0, 0, -0.05f);

    private List<HandCardAnchor> _cardAnchors = new List<HandCardAnchor>();
    private Dictionary<HandCardAnchor, Card> _cards = new Dictionary<HandCardAnchor, Card>();
    /// <summary>
    /// Raised after a phase ends, before the hand is refilled.
    /// </summary>
    public Action _onPhaseBegin;

    [SerializeField] private JourneyController _journeyController;
    [SerializeField] private Transform m_Camera;
    private Card _selectedCard;
    /// <summary>
    /// Set by OnDead; while it is true, taps on cards and zones are ignored.
    /// </summary>
    private bool _isDead;

    [SerializeField] private AudioClip[] m_CardSelectClips;
    [SerializeField] private AudioClip m_CardDropStartClip;
    [SerializeField] private AudioClip m_CardDropEndClip;
    [SerializeField] private AudioClip m_AddCardsClip;

    private void Awake()
    {
        _cardAnchors.Clear();
        _cardAnchors.AddRange(this.GetComponentsInChildren<HandCardAnchor>());

        if (_journeyController != null)
        {
            // Subscribed once here. The journey relays drop-zone taps, returns finished cards and
            // reports phase ends.
            _journeyController._onTap += OnCardDrop;
            _journeyController._onCardDone += OnCardDone;
            _journeyController._onPhaseDone += OnPhaseDone;
        }
    }

    /// <summary>
    /// Resets the journey first, which hands its board cards to OnCardDone, then empties the hand
    /// and deals a full one.
    /// </summary>
    public void Initialize()
    {
        _isDead = false;

        if (_journeyController != null)
        { 
            _journeyController.Initialize();
        }

        Clear();
        AddMissingCards(); 
    }

    public void OnDead()
    {
        _isDead = true;
    }

    /// <summary>
    /// Only empty anchors get a card. A null from CardManager leaves the anchor empty until the
    /// next refill.
    /// </summary>
    private void AddMissingCards()
    {
        for (int i = 0; i < _cardAnchors.Count; i++)
        {
            if (!_cards.ContainsKey(_cardAnchors[i]))
            {
                Card newCard = CardManager.Instance.LoadCard();
                if (newCard != null)
                {
                    newCard.transform.SetParent(_cardAnchors[i].transform, false);
                    newCard.transform.localScale = Vector3.zero;
                    // Staggered pop-in: the card on anchor 3 starts growing from zero after 0.3 s
                    // and reaches HAND_CARD_SCALE 0.2 s later.
                    newCard.transform.DOScale(HAND_CARD_SCALE, 0.2f).SetDelay(i * 0.1f);
                    newCard._onTap += OnCardSelect;

                    _cards.Add(_cardAnchors[i], newCard);
                }
            }
        }

        AudioManager.Instance.PlaySFX(m_AddCardsClip);
    }

    private void OnCardSelect(Card card)
    {
        if (_isDead)
            return;

        // Tapping the selected card again clears the selection; tapping any other card replaces
        // it.
        if (_selectedCard != card)
        {
            // Select new card
            AudioManager.Instance.PlaySFX(m_CardSelectClips);
            _selectedCard = card;
        }
        else
        {
            // Deselect card
            _selectedCard = null;
        }

        // Every hand card is refreshed, so only the selected one is raised by its anchor's offset.
        foreach (KeyValuePair<HandCardAnchor, Card> cardDisplay in _cards)
        {
            if (cardDisplay.Value == _selectedCard)
            {
                cardDisplay.Value.OnSelect(cardDisplay.Key.SelectedCardOffset);
            }
            else
            {
                cardDisplay.Value.OnDeselect(false);
            }
        }
    }

    /// <summary>
    /// Taps are dropped while dead or while the journey is moving cards. With a card selected, any
    /// card already in the zone is taken back first, then the selected card leaves the hand and
    /// flies there. With no card selected, the tap only takes the zone's card back.
    /// </summary>
    private void OnCardDrop(DropZone dropZone)
    {
        if (_isDead || (_journeyController != null && _journeyController.IsInTransition))
        {
            return; // No input
        }

        if (_selectedCard != null)
        {
            if (_journeyController != null)
            {
                HandCardAnchor availableAnchor = FindFirstAvailableAnchor();
                // When no anchor is free, the zone's card stays where it is.
                if (availableAnchor != null)
                {
                    Card newCard = _journeyController.GetBackDropZoneCard(dropZone);
                    if (newCard != null)
                    {
                        newCard.transform.SetParent(availableAnchor.transform, false);
                        newCard.transform.localScale = HAND_CARD_SCALE;
                        newCard.transform.localEulerAngles = Vector3.zero;

                        newCard._onTap += OnCardSelect;
                        _cards.Add(availableAnchor, newCard);
                    }
                }

                Card cardToDrop = _selectedCard;
                cardToDrop.OnDeselect(true);

                // Removing inside the foreach works only because the loop breaks right after.
                foreach (HandCardAnchor anchor in _cards.Keys)
                {
                    if (_cards[anchor] == _selectedCard)
                    {
                        _cards[anchor]._onTap -= OnCardSelect;
                        _cards.Remove(anchor);
                        break;
                    }
                }

                _selectedCard = null;
                // Marks the zone as busy, so further taps on it are ignored and the phase cannot
                // begin until DropCard runs.
                _journeyController.PrepareForDrop(dropZone);

                // DOTween's cubic Bezier path takes a waypoint followed by its two control points.
                // The first control point is near the card's start and the second is above the
                // landing point.
                Vector3[] path = new Vector3[3];
                path[0] = dropZone.transform.position + DROP_OFFSET;
                path[1] = cardToDrop.transform.position + DROP_HAND_BEZIER_HANDLE;
                path[2] = path[0] + DROP_HAND_BEZIER_HANDLE;
                cardToDrop.transform.DOPath(path, DROP_HAND_DURATION, PathType.CubicBezier)
                    .SetEase(Ease.InQuad)
                    .OnComplete(() =>
                    {
                        OnCardDropComplete(dropZone, cardToDrop);
                    });
                // Spins the card to a random tilt between -3 and 3 degrees around z during the
                // flight.
                cardToDrop.transform.DORotate(new Vector3(0, 0, UnityEngine.Random.Range(-DROP_ROTATION, DROP_ROTATION)), DROP_HAND_DURATION);
                cardToDrop.transform.DOScale(Vector3.one, DROP_HAND_DURATION);
                AudioManager.Instance.PlaySFX(m_CardDropStartClip);
            }
        }
        else
        {
            HandCardAnchor availableAnchor = FindFirstAvailableAnchor();
            if (availableAnchor != null)
            {
                Card newCard = _journeyController.GetBackDropZoneCard(dropZone);
                if (newCard != null)
                {
                    newCard.transform.SetParent(availableAnchor.transform, false);
                    newCard.transform.localScale = HAND_CARD_SCALE;
                    newCard.transform.localEulerAngles = Vector3.zero;

                    newCard._onTap += OnCardSelect;
                    _cards.Add(availableAnchor, newCard);
                }
            }
        }
    }

    private HandCardAnchor FindFirstAvailableAnchor()
    {
        for (int i = 0; i < _cardAnchors.Count; i++)
        {
            if (!_cards.ContainsKey(_cardAnchors[i]))
            {
                return _cardAnchors[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Landing chain: the camera shakes, then OnPunchComplete places the card in the zone, which
    /// clears its busy mark.
    /// </summary>
    private void OnCardDropComplete(DropZone dropZone, Card card)
    {
        m_Camera.DOPunchRotation(SHAKE, SHAKE_DURATION)
            .OnComplete(() =>
            {
                OnPunchComplete(dropZone, card);
            });

        AudioManager.Instance.PlaySFX(m_CardDropEndClip);
    }

    private void OnPunchComplete(DropZone dropZone, Card card)
    {
        if (card != null && _journeyController != null)
        {
            _journeyController.DropCard(dropZone, card);
        }
    }

    /// <summary>
    /// Called for cards the journey no longer needs. The card's name is what CardManager uses to
    /// free it.
    /// </summary>
    private void OnCardDone(Card card)
    {
        CardManager.Instance.SetCardAvailable(card.name);
        GameObject.Destroy(card.gameObject);
    }

    private void OnPhaseDone()
    {
        _onPhaseBegin?.Invoke();
        AddMissingCards();
    }

    /// <summary>
    /// Returns every hand card to CardManager before destroying it, then empties the map.
    /// </summary>
    private void Clear()
    {
        foreach(Card card in _cards.Values)
        {
            CardManager.Instance.SetCardAvailable(card.name);
            GameObject.Destroy(card.gameObject);
        }

        _cards.Clear();
    }
}
