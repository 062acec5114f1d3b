/*
 * Registers T as transient, plus singleton delegate and IFactory registrations that resolve a
 * fresh T on each call.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

public static class FactoryServiceExtensions
{
    public static void AddFactory<T>(this IServiceCollection services) where T : class
    {
        services.AddTransient<T>();
        services.AddSingleton<Func<T>>(provider => () => provider.GetService<T>());
        services.AddSingleton<IFactory<T>, DelegateFactory<T>>();
    }
}
