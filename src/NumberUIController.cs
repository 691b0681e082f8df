/*
 * Pools NumberUI instances. DisplayNumber takes one from the available list or instantiates the
 * prefab, places it and starts its tween. When the tween completes, the instance is hidden and
 * returned to the available list. Initialize stops every number still in use and returns all of
 * them at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class NumberUIController : MonoBehaviour
{
    [SerializeField] private NumberUI _numberPrefab = null;

    private List<NumberUI> _numbersAvailablePool = new List<NumberUI>();
    private List<NumberUI> _numbersInUsedPool = new List<NumberUI>();

    public void Initialize()
    {
        // deactivate used pool and add to available
        for(int i = 0; i < _numbersInUsedPool.Count; i++)
        {
            _numbersInUsedPool[i].Stop();
            _numbersInUsedPool[i].gameObject.SetActive(false);

            // Stop kills the tween before its completion callback can run, so each instance is
            // returned here only and not again by OnNumberDone.
            _numbersAvailablePool.Add(_numbersInUsedPool[i]);
        }

        _numbersInUsedPool.Clear();
    }

    public void DisplayNumber(CardData.eStats stats, int amount, Vector3 position)
    {
        var number = GetNumber(stats, amount, position);
        number.Begin(OnNumberDone);
    }

    private void OnNumberDone(NumberUI number)
    {
        number.gameObject.SetActive(false);
        if (_numbersInUsedPool.Contains(number) == true)
        {
            _numbersInUsedPool.Remove(number);
        }
        _numbersAvailablePool.Add(number);
    }

    private NumberUI GetNumber(CardData.eStats stats, int amount, Vector3 position)
    {
        NumberUI number = null;

        if(_numbersAvailablePool.Count > 0)
        {
            number = _numbersAvailablePool[0];
            _numbersAvailablePool.RemoveAt(0);
            number.gameObject.SetActive(true);
        }
        else if(_numberPrefab != null)
        {
            number = Instantiate(_numberPrefab);
            number.transform.SetParent(this.transform, false);
        }

        _numbersInUsedPool.Add(number);
        // Only x and y come from the caller; z keeps the number's own depth, and Initialize then
        // adds its random offset on top.
        number.transform.position = new Vector3(position.x, position.y, number.transform.position.z);
        number.Initialize(stats, amount);

        return number;
    }
}
