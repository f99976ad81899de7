/// <summary>
/// Time zone kinds for a timestamp, with zero meaning none.
/// </summary>
public enum ETimeZone : int
{
    ETimeZoneNone = 0,
    ETimeZoneUnknown = 1,
    ETimeZoneStandard = 2,
    ETimeZoneDaylight = 3,
}
