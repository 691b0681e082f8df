/*
 * Exposes a serialized, read-only offset of the kind Card.OnSelect takes.
 */
using UnityEngine;

public class HandCardAnchor : MonoBehaviour
{
    [SerializeField]
    private Vector3 _selectedCardOffset = new Vector3(0.0f, 0.7f, -0.1f);

    public Vector3 SelectedCardOffset
    {
        get
        {
            return _selectedCardOffset;
        }
    }
}
