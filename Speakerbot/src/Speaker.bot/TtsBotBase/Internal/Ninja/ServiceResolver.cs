/*
 * Holds an injected service provider and, on each call, asks it for one fixed service type and
 * casts the result.
 */
using System;

#nullable disable
public class ServiceResolver
{
  private readonly IServiceProvider _serviceProvider;

  public ServiceResolver(IServiceProvider serviceProvider) => this._serviceProvider = serviceProvider;

  public _humsRLy6DngDrgF9Ex68GAMdode ResolveDependency()
  {
    return (_humsRLy6DngDrgF9Ex68GAMdode) this._serviceProvider.GetService(typeof (_humsRLy6DngDrgF9Ex68GAMdode));
  }
}
