/// <summary>
/// Gender with Unknown as the default value 0, then male as 1 and female as 2.
/// </summary>
public enum GoogleGender
{
    Unknown = 0,
    Male    = 1,
    Female  = 2
}
