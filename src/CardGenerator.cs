/*
 * Picks one card template by weight, instantiates it and calls Generate on the copy so its
 * elements and stuff are filled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardGenerator : MonoBehaviour
{
    [Serializable]
    public class CardTemplateChoice
    {
        public Card CardPrefab;

        [Range(0.0f, 1.0f)]
        public float Probability = 1.0f;
    }

    [SerializeField]
    private List<CardTemplateChoice> _cardTemplates = new List<CardTemplateChoice>();

    public Card GenerateCard()
    {
        CardTemplateChoice choice = ChooseFromChoice(_cardTemplates);

        // Generate runs on the new instance, so the prefab itself is never filled.
        Card card = Instantiate(choice.CardPrefab);
        card.Generate();

        return card;
    }

    /// <summary>
    /// Same weighted walk as Card's pickers: each positive-weight template owns a span of the drawn
    /// range, and the result is null when no template has positive weight.
    /// </summary>
    private CardTemplateChoice ChooseFromChoice(List<CardTemplateChoice> choicePrefabs)
    {
        float totalValue = 0.0f;

        for (int i = 0; i < choicePrefabs.Count; i++)
        {
            if (choicePrefabs[i].Probability > 0.0f)
            {
                totalValue += choicePrefabs[i].Probability;
            }
        }

        float randomDraw = UnityEngine.Random.Range(0.0f, totalValue);
        float acc = 0.0f;


        for (int i = 0; i < choicePrefabs.Count; i++)
        {
            if (choicePrefabs[i].Probability > 0.0f)
            {
                if (acc <= randomDraw && (acc + choicePrefabs[i].Probability) >= randomDraw)
                {
                    return choicePrefabs[i];
                }
                else
                {
                    acc += choicePrefabs[i].Probability;
                }
            }
        }

        return null;
    }
}
