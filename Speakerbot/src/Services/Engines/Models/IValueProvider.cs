/// <summary>
/// Declares two contracts: one returns a value of type T, one reloads.
/// </summary>
public interface IValueProvider<T>
{
    T GetValue();
}

public interface IReloadable
{
    void Reload();
}
