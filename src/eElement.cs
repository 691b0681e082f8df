/// <summary>
/// Four card elements; each value gets its own element asset, cost and sequences.
/// </summary>
public enum eElement
{
    Fire,
    Water,
    Earth,
    Air
}
