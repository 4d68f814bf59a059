/// <summary>
/// States a world-space element can take, with Normal as the default value.
/// </summary>
[System.Serializable]
public enum TypeOfWorldSpaceState
{
    Normal,
    Full,
    EyeClosed,
    Invisible
}
