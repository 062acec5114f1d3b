/*
 * Registers T as transient and exposes it lazily, both as a Func<T> and as an IValueSource<T>
 * whose Resolve calls that Func.
 */
using Microsoft.Extensions.DependencyInjection;

public static class LazyServiceExtensions {
    public static void AddLazyTransient<T>(this IServiceCollection services) where T : class {
        services.AddTransient<T>();
        services.AddSingleton<IValueSource<T>, DelegateResolver<T>>();
        // The Func captures the root provider, so each call resolves a new transient T there.
        services.AddSingleton(p => new System.Func<T>(() => p.GetService<T>()));
    }
}

public class DelegateResolver<T> : IValueSource<T> {
    private readonly System.Func<T> _factory;

    public DelegateResolver(System.Func<T> factory) {
        _factory = factory;
    }

    public T Resolve() {
        return _factory();
    }
}
