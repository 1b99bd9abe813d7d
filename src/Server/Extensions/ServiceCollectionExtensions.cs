using Microsoft.Extensions.DependencyInjection;
using System;
using Talrenia.EmailNote.Angular.Interfaces;
using Talrenia.EmailNote.Angular.Logic;


namespace Talrenia.EmailNote.Angular.Extensions;

/// <summary>
/// Every overload registers IEmailNoteLogic as scoped, so one logic instance serves one request.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers Email Note services with the dependency injection container
    /// </summary>
    /// <typeparam name="TKey">The type of primary key used by the entities</typeparam>
    /// <param name="services">The service collection</param>
    /// <returns>The service collection for chaining</returns>
    public static IServiceCollection AddEmailNoteServices<TKey>(this IServiceCollection services)
        where TKey : struct, IEquatable<TKey>
    {
        // Register the default email note logic implementation
        services.AddScoped<IEmailNoteLogic<TKey>, BaseEmailNoteLogic<TKey>>();
                
        return services;
    }
    
    /// <summary>
    /// Registers Email Note services with a custom logic implementation
    /// </summary>
    /// <typeparam name="TKey">The type of primary key used by the entities</typeparam>
    /// <typeparam name="TLogic">The type of the custom logic implementation</typeparam>
    /// <param name="services">The service collection</param>
    /// <returns>The service collection for chaining</returns>
    public static IServiceCollection AddEmailNoteServices<TKey, TLogic>(this IServiceCollection services)
        where TKey : struct, IEquatable<TKey>
        where TLogic : class, IEmailNoteLogic<TKey>
    {
        // Register the custom email note logic implementation
        services.AddScoped<IEmailNoteLogic<TKey>, TLogic>();
                
        // Calling more than one overload adds another registration; resolving a single
        // IEmailNoteLogic uses the last one added.
        return services;
    }
    
    /// <summary>
    /// Registers Email Note services with configuration options
    /// </summary>
    /// <typeparam name="TKey">The type of primary key used by the entities</typeparam>
    /// <param name="services">The service collection</param>
    /// <param name="configureOptions">Configuration options</param>
    /// <returns>The service collection for chaining</returns>
    public static IServiceCollection AddEmailNoteServices<TKey>(
        this IServiceCollection services, 
        Action<EmailNoteServiceOptions> configureOptions)
        where TKey : struct, IEquatable<TKey>
    {
        // Configure options if provided
        var options = new EmailNoteServiceOptions();
        // A null delegate leaves the defaults in place. The one options instance is registered as
        // a singleton and shared by all requests. This overload always registers the default
        // logic, so custom logic with options needs a separate registration.
        configureOptions?.Invoke(options);
        
        // Register options as a singleton
        services.AddSingleton(options);
        
        // Register the default email note logic implementation
        return services.AddEmailNoteServices<TKey>();
    }
}
