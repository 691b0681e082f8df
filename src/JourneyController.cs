/*
 * Runs the board: drop zones receive cards from the hand, and once every available zone holds one,
 * a phase applies gauge effects and slides the row along. DropZone relays clicks only while marked
 * available, and JourneyController forwards them to HandController through _onTap unless that
 * zone's card is still in flight. HandController answers with PrepareForDrop, GetBackDropZoneCard
 * and DropCard, which keep _currentCards and _currentDroppingZones in step. UI_BeginPhase starts
 * TryMoveCards, which appends the new cards to _cardJourney and applies costs, element runs and
 * phase changes in that order. It then animates the shift, and OnMoveCardComplete ends the phase
 * through _onPhaseDone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Audio;
using DG.Tweening;
using UnityEngine;

public class DropZone : MonoBehaviour
{ 
    /// <summary>
    /// Raised when the mouse is released over this zone's collider after being pressed on it, but
    /// only while the zone is marked available.
    /// </summary>
    public Action<DropZone> _onTap;

    [SerializeField] bool _isAvailable = false;
    public bool IsAvailable => _isAvailable;

    public void OnMouseUpAsButton()
    {
        if (_isAvailable)
        {
            _onTap?.Invoke(this);
        }
    }
}

public class JourneyController : MonoBehaviour
{
    private const float CARD_PAN_DURATION = 4.0f;
    private const float COST_DELAY = 0.5f;
    private const float DELAY_BETWEEN_SEQUENCE_PHASE = 2.0f;
    private const float CHARACTER_CARD_OFFSET = -0.2f;
    private static readonly Vector3 DISCARD_OFFSET = new Vector3(-15, 0, 0);

    public Action<DropZone> _onTap;
    public Action<Card> _onCardDone;
    public Action _onPhaseDone;

    [SerializeField] private List<DropZone> _dropZones = new List<DropZone>();
    [SerializeField] private List<Card> _beginCardPrefabs = new List<Card>();
    /// <summary>
    /// Cards placed this phase, keyed by their zone. A zone missing here is empty.
    /// </summary>
    private Dictionary<DropZone, Card> _currentCards = new Dictionary<DropZone, Card>();
    /// <summary>
    /// Cards on the board in row order, with each index matching a drop-zone index. Entries may be
    /// null.
    /// </summary>
    private List<Card> _cardJourney = new List<Card>(); 

    [SerializeField] private GaugeController _gaugeController;
    [SerializeField] private CharacterController _characterController;
    [SerializeField] private NumberUIController _numberUIController;
    [SerializeField] private ButtonUI _beginPhaseButton;

    [SerializeField] private AudioClip[] m_LaughClips;

    /// <summary>
    /// Zones whose card is still flying from the hand. PrepareForDrop adds them and DropCard
    /// removes them.
    /// </summary>
    private List<DropZone> _currentDroppingZones = new List<DropZone>();
    private Coroutine m_TryMoveCardsCoroutine;
    private int m_MovingCardCount;

    /// <summary>
    /// True while the phase coroutine runs or while any card is still sliding, as counted by
    /// m_MovingCardCount.
    /// </summary>
    public bool IsInTransition => m_TryMoveCardsCoroutine != null || m_MovingCardCount > 0;

    private void Awake()
    {
        for(int i = 0; i < _dropZones.Count; i++)
        {
            _dropZones[i]._onTap += OnSelectDropZone;
        }

        Initialize();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Every card on the board is handed to _onCardDone before the collections are cleared, so the
    /// listener can free it. Cards are not destroyed here.
    /// </summary>
    public void Initialize()
    { 
        // Clear 
        foreach (Card card in _currentCards.Values)
        {
            if (card != null)
            {
                _onCardDone?.Invoke(card);
            }
        }

        _currentCards.Clear();

        for (int i = 0; i < _cardJourney.Count; i++)
        {
            if (_cardJourney[i] != null)
            {
                _onCardDone?.Invoke(_cardJourney[i]);
            }
        }

        _cardJourney.Clear();
        _currentDroppingZones.Clear();  

        _gaugeController?.Initialize();
        _characterController?.Initialize();
        _numberUIController?.Initialize();

        // Place cards on the initially inactive zones 
        for (int i = 0; i < _dropZones.Count; i++)
        {
            // Only zones not marked available start with a card, taken from the prefab at the same
            // index.
            if (!_dropZones[i].IsAvailable)
            {
                Card newCard = i < _beginCardPrefabs.Count && _beginCardPrefabs[i] != null ? 
                    GameObject.Instantiate(_beginCardPrefabs[i]) : 
                    null;

                if (newCard != null)
                {
                    newCard.transform.SetParent(_dropZones[i].transform, false);
                }

                // Added even when null, so slot positions in _cardJourney keep matching zone
                // indices for the shift in TryMoveCards.
                _cardJourney.Add(newCard);
            }
        }

        RefreshBeginPhaseButton();
    }

    public void DropCard(DropZone dropZone, Card card)
    {
        // The world position is kept, so the card stays where its flight ended.
        card.transform.SetParent(dropZone.transform, true);
        _currentCards[dropZone] = card;

        for(int i = 0; i < _currentDroppingZones.Count; i++)
        {
            if (_currentDroppingZones[i] == dropZone)
            {
                _currentDroppingZones.RemoveAt(i);
                break;
            }
        }

        RefreshBeginPhaseButton();
    }

    private void RefreshBeginPhaseButton()
    {
        if (_beginPhaseButton != null)
        {
            _beginPhaseButton.SetInteractable(IsPhaseDone());
        }
    }

    /// <summary>
    /// A running phase coroutine is stopped before a new one starts, so only one runs at a time.
    /// </summary>
    public void UI_BeginPhase()
    {
        if (IsPhaseDone())
        {
            if (m_TryMoveCardsCoroutine != null)
            {
                StopCoroutine(m_TryMoveCardsCoroutine);
            }

            m_TryMoveCardsCoroutine = StartCoroutine(TryMoveCards());
        }
    }

    /// <summary>
    /// Takes this phase's card out of the board map so the hand can reclaim it. Returns null when
    /// the zone is empty.
    /// </summary>
    public Card GetBackDropZoneCard(DropZone dropZone)
    {
        if (_currentCards.ContainsKey(dropZone))
        {
            Card card = _currentCards[dropZone];
            _currentCards.Remove(dropZone);

            return card;
        }

        return null;
    }

    public void PrepareForDrop(DropZone dropZone)
    {
        _currentDroppingZones.Add(dropZone);
    }

    /// <summary>
    /// Taps on a zone whose card is still landing are ignored.
    /// </summary>
    private void OnSelectDropZone(DropZone dropZone)
    {
        if (!_currentDroppingZones.Contains(dropZone))
        {
            _onTap?.Invoke(dropZone);
        }
    }

    private IEnumerator TryMoveCards()
    {
        if (IsPhaseDone())
        {
            if (_gaugeController != null)
            {
                _gaugeController.Pause(true);
            }
             
            // Reset here and raised once per card whose slide starts. OnMoveCardComplete counts
            // down and ends the phase at zero.
            m_MovingCardCount = 0;

            if (_beginPhaseButton != null)
            {
                _beginPhaseButton.SetInteractable(false);
            }
             
            List<Card> newCards = new List<Card>();

            // Ajouter les nouvelles cartes au début
            for (int i = 0; i < _dropZones.Count; i++)
            {
                // IsPhaseDone was just checked, so each available zone holds a card here. These
                // cards join the end of the row in zone order.
                if (_dropZones[i].IsAvailable)
                {
                    _cardJourney.Add(_currentCards[_dropZones[i]]);
                    newCards.Add(_currentCards[_dropZones[i]]);
                }
            }

            // Cleared so the next phase starts with no placed cards; these cards now live only in
            // _cardJourney.
            _currentCards.Clear();

            // Changements de gauges

            yield return ApplyCost(newCards);

            // Patterns (sequence) check sur les cartes dans l'ordre 
            yield return ApplySequence(_cardJourney);

            // Changements d'état de phase
            yield return ApplyPhase();

            // Animations de mouvement des cartes   
            float cardShift = Vector3.Distance(_dropZones[0].transform.position, _dropZones[_dropZones.Count - 1].transform.position);
            
            // Enlever cartes du début
            for (int i = 0; i < _cardJourney.Count; i++)
            {
                // Each card moves back by the number of new cards. With 3 old and 2 new cards,
                // indexes 0 and 1 slide off by the first-to-last zone distance and are then handed
                // to _onCardDone. Indexes 2 to 4 move to slots 0 to 2 and animate to those zones.
                int iShifted = i - newCards.Count;
                if (iShifted < 0)
                {
                    Card card = _cardJourney[i];
                    if (card != null)
                    {
                        Vector3 target = card.transform.position + Vector3.left * cardShift;
                        card.transform.DOMove(target, CARD_PAN_DURATION)
                            .SetEase(Ease.Linear)
                            .OnComplete(() =>
                            {
                                _onCardDone?.Invoke(card);
                            });
                    }
                }
                else
                { 
                    // Writing to a lower index is safe because that slot was already visited and
                    // cleared.
                    _cardJourney[iShifted] = _cardJourney[i];

                    if (_cardJourney[iShifted] != null)
                    {
                        m_MovingCardCount++;
                        _cardJourney[iShifted].transform.DOMove(_dropZones[iShifted].transform.position, CARD_PAN_DURATION)
                            .SetEase(Ease.Linear)
                            .OnComplete(OnMoveCardComplete);
                    }
                }

                // Clearing the old slot leaves the last newCards.Count entries null, which
                // RemoveRange then drops.
                _cardJourney[i] = null;
            }

            _cardJourney.RemoveRange(_cardJourney.Count - newCards.Count, newCards.Count);

            // Résolution
            _characterController.Dom.PlayAnimation(Character.ANIM_WALK);
        }

        // Only the coroutine handle is released here, so IsInTransition stays true until every
        // slide has finished.
        m_TryMoveCardsCoroutine = null;
    }

    /// <summary>
    /// Runs once per finished slide. The last one resumes the gauge, reports the phase done so the
    /// hand refills, and returns the character to idle.
    /// </summary>
    private void OnMoveCardComplete()
    {
        --m_MovingCardCount;
        if (m_MovingCardCount <= 0)
        {
            if (_gaugeController != null)
            {
                _gaugeController.Pause(false);
            } 

            _onPhaseDone?.Invoke();

            _characterController.Dom.PlayAnimation(Character.ANIM_IDLE);
        }
    }

    /// <summary>
    /// True when every available zone holds a card and no card is still in flight.
    /// </summary>
    private bool IsPhaseDone()
    {
        for(int i = 0; i < _dropZones.Count; i++)
        {
            if (_dropZones[i].IsAvailable && !_currentCards.ContainsKey(_dropZones[i]))
            {
                return false;
            }
        }

        return _currentDroppingZones.Count == 0;
    }

    /// <summary>
    /// Looks up the cost of each element of each new card in CardData and applies every listed
    /// stat, pausing COST_DELAY between figures.
    /// </summary>
    private IEnumerator ApplyCost(List<Card> newCards)
    { 
        // Changements de gauges - Coût
        for (int i = 0; i < newCards.Count; i++)
        {
            for (int j = 0; j < newCards[i].Elements.Count; j++)
            {
                CardData.CardElementCost cost = CardManager.Instance.CardData.GetCardElementCost(newCards[i].Elements[j].Element);
                if (cost != null && cost.Stats != null)
                {
                    for (int k = 0; k < cost.Stats.Count; k++)
                    {
                        _gaugeController?.AddGaugeValue(cost.Stats[k].Stats, cost.Stats[k].Value);

                        Debug.Log($"[COST] {newCards[i].Elements[j].Element} - Gauge {cost.Stats[k].Stats.ToString()}: {(cost.Stats[k].Value >= 0 ? "+" : "")} {cost.Stats[k].Value}");
                        _numberUIController.DisplayNumber(cost.Stats[k].Stats, cost.Stats[k].Value, newCards[i].Elements[j].transform.position);
                        yield return new WaitForSeconds(COST_DELAY);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds runs of consecutive cards sharing an unconsumed element. Null cards are skipped, so
    /// they do not break a run. A run ends at the first card lacking its element, or at the end of
    /// the row. For example, with A(fire, water), B(fire), C(water): water [A] ends at B, fire [A,
    /// B] ends at C, and water [C] ends at the row's end.
    /// </summary>
    private IEnumerator ApplySequence(List<Card> cards)
    {
        Dictionary<eElement, List<Card>> patterns = new Dictionary<eElement, List<Card>>();
        List<KeyValuePair<CardData.CardElementSequence, List<Card>>> sequenceRewards = new List<KeyValuePair<CardData.CardElementSequence, List<Card>>>();
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i] == null)
                continue;

            // Get current card elements
            List<eElement> currentElements = new List<eElement>();
            List<CardElement> currentUnconsumedElements = cards[i].GetUnconsumedElements();
            for (int j = 0; j < currentUnconsumedElements.Count; j++)
            {
                currentElements.Add(currentUnconsumedElements[j].Element);
            }
            
            // Clear old sequence that's not included in the new one
            List<eElement> toRemove = new List<eElement>();
            // Ended runs are gathered first and removed after the loop, because the dictionary
            // cannot change while it is being enumerated.
            foreach (eElement element in patterns.Keys)
            {
                if (!currentElements.Contains(element))
                {
                    sequenceRewards.AddRange(TryGiveRewards(element, patterns[element]));
                    toRemove.Add(element);
                }
            }

            for (int l = 0; l < toRemove.Count; l++)
            {
                patterns.Remove(toRemove[l]);
            }

            // Update or add sequence
            for (int j = 0; j < currentElements.Count; j++)
            {
                if (patterns.ContainsKey(currentElements[j]))
                {
                    patterns[currentElements[j]].Add(cards[i]);
                }
                else
                {
                    patterns.Add(currentElements[j], new List<Card>() { cards[i] });
                }
            }
        }

        // Attribution des récompenses
        foreach (eElement element in patterns.Keys)
        {
            sequenceRewards.AddRange(TryGiveRewards(element, patterns[element]));
        }

        patterns.Clear();

        // Rewards are applied in the order the runs ended.
        for (int i = 0; i < sequenceRewards.Count; i++)
        {
            bool needsDelay = false;
            // A rewarded run's element no longer counts toward later runs.
            for (int j = 0; j < sequenceRewards[i].Value.Count; j++)
            {
                sequenceRewards[i].Value[j].SetElementConsumed(sequenceRewards[i].Key.Element);
            }

            // Sequence values
            for (int j = 0; j < sequenceRewards[i].Key.Stats.Count; j++)
            {
                _gaugeController?.AddGaugeValue(sequenceRewards[i].Key.Stats[j].Stats, sequenceRewards[i].Key.Stats[j].Value);

                Debug.Log($"[SEQUENCE] {sequenceRewards[i].Key.Element} - Gauge {sequenceRewards[i].Key.Stats[j].Stats.ToString()}: {(sequenceRewards[i].Key.Stats[j].Value >= 0 ? "+" : "")} {sequenceRewards[i].Key.Stats[j].Value}");
                
                // Numbers are shown only for runs that have cards, placed at the element of the
                // run's last card.
                if (sequenceRewards[i].Value.Count > 0)
                {
                    int lastCardIndex = sequenceRewards[i].Value.Count - 1;
                    _numberUIController.DisplayNumber(sequenceRewards[i].Key.Stats[j].Stats, sequenceRewards[i].Key.Stats[j].Value, sequenceRewards[i].Value[lastCardIndex].GetCardElement(sequenceRewards[i].Key.Element).transform.position);
                    needsDelay = true;
                    yield return new WaitForSeconds(COST_DELAY);
                }
            }
            
            // Character
            if (sequenceRewards[i].Value.Count > 0)
            {
                int lastCardIndex = sequenceRewards[i].Value.Count - 1;
                // Random.Range with ints excludes the upper bound, so each listed character can be
                // chosen.
                string characterID = sequenceRewards[i].Key.Characters[UnityEngine.Random.Range(0,sequenceRewards[i].Key.Characters.Count)];
                Character character = CharacterManager.Instance.LoadCharacter(characterID);
                if (character != null)
                {
                    // Parented to the element of the run's last card and placed
                    // CHARACTER_CARD_OFFSET along z.
                    character.transform.SetParent(sequenceRewards[i].Value[lastCardIndex].GetCardElement(sequenceRewards[i].Key.Element).transform, false);
                    character.transform.localPosition = new Vector3(0, 0, CHARACTER_CARD_OFFSET);
                    character.transform.eulerAngles = Vector3.zero;
                    character.PlayAnimation(Character.ANIM_POP);

                    _characterController.Dom.PlayAnimation(Character.ANIM_HAPPY);

                    // Each bonus of the spawned character also goes to the gauges, with a laugh
                    // sound per figure.
                    for (int j = 0; j < character.StatsBonus.Count; j++)
                    {
                        _gaugeController?.AddGaugeValue(character.StatsBonus[j].Stats, character.StatsBonus[j].Value);

                        Debug.Log($"[CHARACTER] {sequenceRewards[i].Key.Element} - Gauge {character.StatsBonus[j].Stats.ToString()}: {(character.StatsBonus[j].Value >= 0 ? "+" : "")} {character.StatsBonus[j].Value}");
                        _numberUIController.DisplayNumber(character.StatsBonus[j].Stats, character.StatsBonus[j].Value, character.transform.position);
                        needsDelay = true;
                        AudioManager.Instance.PlaySFX(m_LaughClips);
                        yield return new WaitForSeconds(COST_DELAY);
                    }
                }
            }

            // Only a sequence that displayed something waits.
            if (needsDelay)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_SEQUENCE_PHASE);
            }
        }
    }

    /// <summary>
    /// Applies the fixed per-phase stat changes from CardData, showing each one at the character's
    /// position.
    /// </summary>
    private IEnumerator ApplyPhase()
    {
        IReadOnlyList<CardData.StatsValue> stats = CardManager.Instance.CardData.GetPhaseStatusChange();
        if (stats != null)
        {
            for (int i = 0; i < stats.Count; i++)
            {
                _gaugeController?.AddGaugeValue(stats[i].Stats, stats[i].Value);

                Debug.Log($"[PHASE] Gauge {stats[i].Stats.ToString()}: {(stats[i].Value >= 0 ? "+" : "")} {stats[i].Value}");

                _numberUIController.DisplayNumber(stats[i].Stats, stats[i].Value, _characterController.Dom.transform.position);

                yield return new WaitForSeconds(COST_DELAY);
            }
        }
    }

    /// <summary>
    /// Splits a run greedily. CardData gives the sequence for the run's current length, the first
    /// seq.Amount cards are rewarded, and the rest are tried again. For example, with five cards
    /// where length 5 gives Amount 3, cards 0 to 2 are rewarded and then length 2 is looked up; a
    /// null ends the loop.
    /// </summary>
    private List<KeyValuePair<CardData.CardElementSequence, List<Card>>> TryGiveRewards(eElement element, List<Card> cards)
    {
        List<KeyValuePair<CardData.CardElementSequence, List<Card>>> rewards = new List<KeyValuePair<CardData.CardElementSequence, List<Card>>>();
        if (cards.Count > 0)
        {
            bool moveNext = false;
            do
            {
                moveNext = false;
                CardData.CardElementSequence seq = CardManager.Instance.CardData.GetCardElementSequence(element, cards.Count);
                if (seq != null)
                {
                    List<Card> cardsInSequence = new List<Card>();
                    cardsInSequence.AddRange(cards.GetRange(0, seq.Amount));
                    List<Card> remaining = new List<Card>();
                    if (seq.Amount < cards.Count)
                    {
                        remaining.AddRange(cards.GetRange(seq.Amount, cards.Count - seq.Amount));
                    }

                    rewards.Add(new KeyValuePair<CardData.CardElementSequence, List<Card>>(seq, cardsInSequence));

                    // The caller's list is rewritten in place, so it ends up holding only the
                    // cards no sequence took.
                    cards.Clear();
                    cards.AddRange(remaining);
                    if (cards.Count > 0)
                    {
                        moveNext = true;
                    }
                }
            } while (moveNext);
        }

        return rewards;
    }
}
