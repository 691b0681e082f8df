/*
 * Card subclass that adds nothing; it behaves exactly like Card.
 */
using UnityEngine;

public class CardTemplate : Card
{
}
