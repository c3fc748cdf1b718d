/// <summary>
/// Quality of the sprite atlas bundle; the lower-case name is part of the bundle name.
/// </summary>
public enum ResourceQuality
{
    HD
}
