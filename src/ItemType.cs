/// <summary>
/// Six item kinds; Generic is value zero and so is the default.
/// </summary>
public enum ItemType
{
    Generic,
    Flashlight,
    Lighter,
    Log,
    Cassette,
    OpenBox,
}
