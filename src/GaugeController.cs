/*
 * Groups the child Gauge components so callers can initialize, pause, feed and set speeds for all
 * of them by stat, and turns any gauge emptying into a single _onDeath event carrying that gauge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GaugeController : MonoBehaviour
{
    public Action<Gauge> _onDeath;

    private List<Gauge> _gauges = new List<Gauge>();
    
    private void Awake()
    {
        _gauges.Clear();
        // Gauges are collected only here, so gauges added as children later are not managed.
        _gauges.AddRange(GetComponentsInChildren<Gauge>());

        // register all on empty
        for(int i = 0; i < _gauges.Count; i++)
        {
            _gauges[i]._onEmpty += OnGaugeEmpty;
        }
    }

    public void Initialize()
    {
        for(int i = 0; i < _gauges.Count; i++)
        {
            _gauges[i].Initialize();
        }
    }

    public void AddGaugeValue(CardData.eStats stats, int amount)
    {
        var gauge = GetGauge(stats);

        if(gauge != null)
        {
            gauge.AddAmount(amount);
        }
    }

    public void UpdateSpeed(int phaseIndex)
    {
        for(int i = 0; i < _gauges.Count; i++)
        {
            // Each gauge's drain speed comes from the card data for its own stat at the given
            // phase index.
            _gauges[i].SetSpeed(CardManager.Instance.CardData.GetGaugeSpeed(_gauges[i].Stats, phaseIndex));
        }
    }

    public void Pause(bool paused)
    {
        for (int i = 0; i < _gauges.Count; i++)
        {
            _gauges[i].Pause(paused);
        }
    }

    private Gauge GetGauge(CardData.eStats stats)
    {
        for (int i = 0; i < _gauges.Count; i++)
        {
            // Returns the first gauge with a matching stat; with none, AddGaugeValue does nothing.
            if (_gauges[i].Stats == stats)
            {
                return _gauges[i];
            }
        }

        return null;
    }

    private void OnGaugeEmpty(Gauge gauge)
    {
        _onDeath?.Invoke(gauge);
    }
}
