/*
 * Holds serialized tables that tie element kinds, element sequences, phases and gauges to stat
 * changes or speeds, and exposes lookups over them. Each lookup scans its list and returns the
 * first matching entry, or null or zero when nothing matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardData : MonoBehaviour
{
    [Serializable]
    public class StatsValue
    {
        public eStats Stats;
        public int Value;
    }

    [Serializable]
    public class CardElementCost
    {
        public eElement Element;
        public List<StatsValue> Stats = new List<StatsValue>();
    }

    [Serializable]
    public class CardElementSequence
    {
        public eElement Element;
        public int Amount;
        public List<StatsValue> Stats = new List<StatsValue>();
        public List<string> Characters = new List<string>();
    }

    [Serializable]
    public class GaugeSpeed
    {
        public eStats Stats;
        public float BeginSpeed;
        public float PhaseIncreaseSpeed;
    }

    public enum eStats
    {
        Hunger = 2,
        Sanity = 3
    }

    [Header("Generator")]
    [SerializeField]
    private CardGenerator _cardGenerator;

    [Header("Card Stats Change")]
    [SerializeField]
    private List<CardElementCost> _cardElementCosts = new List<CardElementCost>();

    [Header("Sequence Stats Change")]
    [SerializeField]
    private List<CardElementSequence> _cardElementSequences = new List<CardElementSequence>();

    [Header("Phase Stats Change")]
    [SerializeField]
    private List<StatsValue> _phaseStatusChange = new List<StatsValue>();

    [Header("Gauge")]
    [SerializeField]
    private List<GaugeSpeed> _gaugeSpeed = new List<GaugeSpeed>();

    public CardGenerator Generator
    {
        get
        {
            return _cardGenerator;
        }
    }

    public CardElementCost GetCardElementCost(eElement element)
    {
        for (int i = 0; i < _cardElementCosts.Count; i++)
        {
            if (_cardElementCosts[i].Element == element)
            {
                return _cardElementCosts[i];
            }
        }

        return null;
    }

    public CardElementSequence GetCardElementSequence(eElement element, int amount)
    {
        // Tries the requested amount first and counts down, so the entry with the largest Amount
        // not above the request wins. With entries for amounts 2 and 4, a request of 3 misses 3
        // and returns the amount-2 entry; a request of 0 or less returns null.
        for (int i = amount; i > 0; i--)
        {
            for (int j = 0; j < _cardElementSequences.Count; j++)
            {
                if (_cardElementSequences[j].Element == element && _cardElementSequences[j].Amount == i)
                {
                    return _cardElementSequences[j];
                }
            }
        }

        return null;
    }

    public IReadOnlyList<StatsValue> GetPhaseStatusChange()
    {
        // AsReadOnly wraps the list, so callers see later changes but cannot edit it.
        return _phaseStatusChange.AsReadOnly();
    }

    public float GetGaugeSpeed(eStats stats, int phaseIndex)
    {
        for (int i = 0; i < _gaugeSpeed.Count; i++)
        {
            if (_gaugeSpeed[i].Stats == stats)
            {
                // Speed grows linearly with phase: BeginSpeed 1.0 and PhaseIncreaseSpeed 0.5 give
                // 2.0 at phase index 2.
                return _gaugeSpeed[i].BeginSpeed + phaseIndex * _gaugeSpeed[i].PhaseIncreaseSpeed;
            }
        }

        // A stat with no gauge entry gets speed zero.
        return 0.0f;
    }
}
