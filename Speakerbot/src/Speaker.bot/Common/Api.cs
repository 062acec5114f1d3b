/*
 * Holds an injected service provider and looks up CphApi from it on each call; yields null if
 * unregistered.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

public class ServiceLocator2
{
    private readonly IServiceProvider _serviceProvider;

    public ServiceLocator2(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public CphApi ResolveService() => _serviceProvider.GetService<CphApi>();
}
