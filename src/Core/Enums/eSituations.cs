/// <summary>
/// Situation bit flags; INSIDE_HOLE is another name for InHole (8).
/// </summary>
[System.Flags]
public enum eSituations
{
    None = 0,
    Concealed = 1 << 0,
    Grabbed = 1 << 1,
    Grabbing = 1 << 2,
    InHole = 1 << 3,
    INSIDE_HOLE = InHole
}
