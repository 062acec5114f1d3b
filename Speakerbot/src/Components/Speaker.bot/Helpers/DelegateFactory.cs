/*
 * Wraps a delegate as an IFactory, calling it anew on each GetValue.
 */
using System;

public class DelegateFactory<T> : IFactory<T>
{
    private readonly Func<T> _factory;

    public DelegateFactory(Func<T> factory)
    {
        _factory = factory;
    }

    public T GetValue()
    {
        return _factory();
    }
}
