/// <summary>
/// Contract for objects with a readable and writable string ID.
/// </summary>
public interface IIdentifiable
{
    string ID { get; set; }
}
