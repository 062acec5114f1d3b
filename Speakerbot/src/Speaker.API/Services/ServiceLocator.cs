/*
 * Resolves the profile editor form on demand from an injected service provider.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

public class ServiceLocator
{
    private readonly IServiceProvider _serviceProvider;

    public ServiceLocator(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Returns null when ProfileEditorForm is not registered.
    /// </summary>
    public ProfileEditorForm GetDeviceForm()  => _serviceProvider.GetService<ProfileEditorForm>();
}
