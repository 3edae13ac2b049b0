/// <summary>
/// One database type, Global, which equals 0.
/// </summary>
public enum eDatabaseType
{
    Global
}
