/// <summary>
/// Grid cell that is either filled from one element of type T or hidden.
/// </summary>
public interface IGridCell<T>
{
    void setup(T _oElement);
    void setInvisible();
}
