/*
 * Builds and manages one card. Generate fills each element anchor and each stuff anchor with a
 * prefab drawn by weighted random choice, and the new CardElements join those found among the
 * children in Awake. OnSelect moves the card by an offset from its parent and shows the highlight
 * object; OnDeselect hides it and snaps the card back unless told to keep its position. Lookups
 * and consumption all scan the same _elements list by eElement, and taps reach the _onTap
 * delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Card : MonoBehaviour
{
    [Serializable]
    public class CardElementChoice
    {
        public CardElement ElementPrefab;

        [Range(0.0f, 1.0f)]
        public float Probability = 1.0f;
    }

    [Serializable]
    public class StuffChoice
    {
        public GameObject StuffPrefab;

        [Range(0.0f, 1.0f)]
        public float Probability = 1.0f;
    }

    [Serializable]
    public class CardElementChoiceAnchor
    {
        public Transform Anchor;
        public List<CardElementChoice> ElementPrefabs = new List<CardElementChoice>();
    }

    public Action<Card> _onTap;
    
    [SerializeField]
    private List<CardElementChoiceAnchor> _elementPrefabs = new List<CardElementChoiceAnchor>();

    [SerializeField]
    private List<Transform> _stuffAnchors = new List<Transform>();

    [SerializeField]
    private List<StuffChoice> _stuffPrefabs = new List<StuffChoice>();

    [SerializeField]
    private GameObject _selectedAsset;

    private List<CardElement> _elements = new List<CardElement>();

    public IReadOnlyList<CardElement> Elements
    {
        get
        {
            return _elements;
        }
    }

    private void Awake()
    {
        // Elements already placed in the prefab are registered before Generate adds any, so both
        // kinds count in lookups.
        _elements.AddRange(GetComponentsInChildren<CardElement>());

        if (_selectedAsset != null)
        {
            _selectedAsset.SetActive(false);
        }
    }

    /// <summary>
    /// Unity calls this when the mouse is released over the same collider it was pressed on, so
    /// dragging off the card is not a tap.
    /// </summary>
    public void OnMouseUpAsButton()
    {
        _onTap?.Invoke(this);
    }

    public void Generate()
    {
        List<eElement> elementExcluded = new List<eElement>();

        for (int i = 0; i < _elementPrefabs.Count; i++)
        {
            CardElement elementPrefab = ChooseFromChoice(_elementPrefabs[i].ElementPrefabs, elementExcluded);

            // A null pick means this anchor's choices were empty, all zero-weight or all excluded,
            // so the anchor stays empty.
            if (elementPrefab != null)
            {
                CardElement element = Instantiate(elementPrefab);
                element.transform.SetParent(_elementPrefabs[i].Anchor, false);

                _elements.Add(element);
                // Each chosen element kind is excluded for later anchors, so Generate gives a card
                // at most one element of each kind.
                elementExcluded.Add(elementPrefab.Element);
            }
        }

        for(int i = 0; i < _stuffAnchors.Count; i++)
        {
            GameObject prefab = ChooseFromChoice(_stuffPrefabs);

            if (prefab != null)
            {
                GameObject stuff = Instantiate(prefab);
                stuff.transform.SetParent(_stuffAnchors[i], false);
            }
        }
    }

    public void OnSelect(Vector3 offset)
    {
        // Sets the world position relative to the parent, so the card needs a parent; OnDeselect
        // undoes this by zeroing localPosition.
        transform.position = transform.parent.position + offset;

        if (_selectedAsset != null)
        {
            _selectedAsset.SetActive(true);
        }
    }

    public void OnDeselect(bool preservePosition = false)
    {
        if (!preservePosition)
        { 
            transform.localPosition = Vector3.zero;
        }

        if (_selectedAsset != null)
        {
            _selectedAsset.SetActive(false);
        }
    }

    public void SetElementConsumed(eElement element)
    {
        // Marks every element of that kind, while GetCardElement below returns only the first
        // match.
        for (int i = 0; i < _elements.Count; i++)
        {
            if (_elements[i].Element == element)
            {
                _elements[i].Consumed = true;
            }
        } 
    }

    public CardElement GetCardElement(eElement element)
    {
        for (int i = 0; i < _elements.Count; i++)
        {
            if (_elements[i].Element == element)
            {
                return _elements[i];
            }
        }

        return null;
    }

    public List<CardElement> GetUnconsumedElements()
    {
        List<CardElement> elements = new List<CardElement>();

        for (int i = 0; i < _elements.Count; i++)
        {
            if (!_elements[i].Consumed)
            {
                elements.Add(_elements[i]);
            }
        }

        return elements;
    }

    /// <summary>
    /// Weighted pick among entries with positive weight whose element is not excluded: the draw
    /// falls in [0, total] and the walk returns the first entry whose span [acc, acc + weight]
    /// holds it. With weights 0.5 and 0.25 the total is 0.75; a draw of 0.6 misses [0, 0.5], then
    /// hits [0.5, 0.75] and returns the second. Returns null when nothing is eligible.
    /// </summary>
    private CardElement ChooseFromChoice(List<CardElementChoice> choicePrefabs, List<eElement> elementExcluded)
    {
        float totalValue = 0.0f;

        for (int i = 0; i < choicePrefabs.Count; i++)
        {
            if (!elementExcluded.Contains(choicePrefabs[i].ElementPrefab.Element) && choicePrefabs[i].Probability > 0.0f)
            {
                totalValue += choicePrefabs[i].Probability;
            }
        }

        float randomDraw = UnityEngine.Random.Range(0.0f, totalValue);
        float acc = 0.0f;


        for (int i = 0; i < choicePrefabs.Count; i++)
        {
            if (choicePrefabs[i].Probability > 0.0f && !elementExcluded.Contains(choicePrefabs[i].ElementPrefab.Element))
            {
                // Spans share their end points, so a draw exactly on a boundary goes to the
                // earlier entry.
                if (acc <= randomDraw && (acc + choicePrefabs[i].Probability) >= randomDraw)
                {
                    return choicePrefabs[i].ElementPrefab;
                }
                else
                {
                    acc += choicePrefabs[i].Probability;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same weighted walk without exclusion, so one stuff prefab can fill several anchors.
    /// </summary>
    private GameObject ChooseFromChoice(List<StuffChoice> choicePrefabs)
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
                    return choicePrefabs[i].StuffPrefab;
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
