/*
 * Lazily created singleton that loads card prefabs and CardData from Resources when it wakes.
 * LoadCard prefers a card from the CardData generator and falls back to a shuffled pool of loaded
 * prefabs, moving each handed-out prefab to an in-use list until SetCardAvailable returns it by
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardManager : MonoBehaviour
{
    private const string CardsPath = "Cards";
    private const string CardDataPrefabPath = "Data/CardData";
    private const string CardGeneratorPrefabPath = "Data/CardGenerator";

    private static CardManager _instance;

    public static CardManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // AddComponent runs Awake at once, so the new manager has its cards and data
                // loaded before it is returned.
                _instance = new GameObject("CardManager").AddComponent<CardManager>();
            }

            return _instance;
        }
    }

    public CardData CardData
    {
        get;
        private set;
    }

    private List<Card> _cardPrefabs = new List<Card>();
    private List<Card> _cardPoolAvailablePrefabs = new List<Card>();
    private List<Card> _cardPoolInUsePrefabs = new List<Card>();

    private void Awake()
    {
        LoadCards();
        LoadCardData();
    }

    private void OnDestroy()
    {
        // Clearing the static lets the next Instance access build a fresh manager.
        _instance = null;
    }

    public Card LoadCard()
    {
        if (this.CardData.Generator != null)
        {
            Card newCard = this.CardData.Generator.GenerateCard();

            if (newCard != null)
            {
                return newCard;
            }
        }

        if (_cardPoolAvailablePrefabs.Count > 0)
        {
            Card prefab = _cardPoolAvailablePrefabs[0];
            _cardPoolAvailablePrefabs.RemoveAt(0);
            _cardPoolInUsePrefabs.Add(prefab);

            Card card = Instantiate(prefab);
            // Instantiate appends (Clone) to names; restoring the prefab name lets
            // SetCardAvailable match this card later.
            card.name = prefab.name;

            return card;
        }

        // Reached once every pooled prefab is in use.
        return null;
    }

    public void SetCardAvailable(string cardName)
    {
        for (int i = 0; i < _cardPoolInUsePrefabs.Count; i++)
        {
            if (_cardPoolInUsePrefabs[i].name == cardName)
            {
                // Returned prefabs go to the back, after those not yet handed out.
                _cardPoolAvailablePrefabs.Add(_cardPoolInUsePrefabs[i]);
                _cardPoolInUsePrefabs.RemoveAt(i);
                break;
            }
        }
    }

    private void LoadCards()
    {
        _cardPrefabs.Clear();
        _cardPrefabs.AddRange(Resources.LoadAll<Card>(CardsPath));

        _cardPoolAvailablePrefabs.Clear();
        // Each card draws one random key, so the order is a consistent shuffle.
        _cardPoolAvailablePrefabs.AddRange(_cardPrefabs.OrderBy(card => UnityEngine.Random.Range(0f, 1f)));

        _cardPoolInUsePrefabs.Clear();
    }

    private void LoadCardData()
    {
        this.CardData = Resources.Load<CardData>(CardDataPrefabPath);
    }
}
