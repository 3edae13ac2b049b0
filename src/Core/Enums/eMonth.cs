/// <summary>
/// Months numbered from January as zero, so December is eleven.
/// </summary>
public enum eMonth
{
    January,
    February,
    March,
    April,
    May,
    June,
    July,
    August,
    September,
    October,
    November,
    December
}
