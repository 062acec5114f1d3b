/*
 * Gets the PageCacheForm from an injected IServiceProvider; if the provider returns null,
 * GetPageCacheForm returns null too.
 */
using System;

public class ServiceLocator
{
	private readonly IServiceProvider serviceProvider;

	public ServiceLocator(IServiceProvider serviceProvider)
	{
		this.serviceProvider = serviceProvider;
	}

	public PageCacheForm GetPageCacheForm()
	{
		return (PageCacheForm)serviceProvider.GetService(typeof(PageCacheForm));
	}
}
