/*
 * Represents one element on a card and shows its stamp object while it is consumed; both Awake and
 * every Consumed assignment refresh the stamp.
 */
using UnityEngine;

public class CardElement : MonoBehaviour
{
    [SerializeField]
    private eElement m_Element;

    [SerializeField]
    private GameObject _stamp;

    private bool _consumed = false;

    public eElement Element
    {
        get
        {
            return m_Element;
        }
    }

    public bool Consumed
    {
        get
        {
            return _consumed;
        }
        set
        {
            _consumed = value;

            Refresh();
        }
    }

    void Awake()
    {
        Refresh();
    }

    private void Refresh()
    {
        if (_stamp != null)
        {
            _stamp.SetActive(_consumed);
        }
    }
}
