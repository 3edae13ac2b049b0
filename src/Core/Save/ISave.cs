/// <summary>
/// Contract for save records that carry a readable and writable version string.
/// </summary>
public interface ISave
{
    string Version { get; set; }
}
