using Microsoft.Extensions.DependencyInjection;

namespace BRAVANIA.Plugin.SDK.Registration;

/// <summary>
/// 单例别名注册：让服务类型解析到已注册的实现单例（同一实例）。
/// </summary>
public static class ServiceCollectionAliasExtensions
{
    /// <summary>把 <typeparamref name="TService"/> 注册为已注册单例 <typeparamref name="TImplementation"/> 的别名。</summary>
    public static IServiceCollection AddSingletonAlias<TService, TImplementation>(this IServiceCollection services)
        where TService : class
        where TImplementation : class, TService =>
        services.AddSingleton<TService>(sp => sp.GetRequiredService<TImplementation>());

    /// <summary>以 <paramref name="key"/> 为键，把 <typeparamref name="TService"/> 注册为已注册单例 <typeparamref name="TImplementation"/> 的别名。</summary>
    public static IServiceCollection AddKeyedSingletonAlias<TService, TImplementation>(this IServiceCollection services, object key)
        where TService : class
        where TImplementation : class, TService =>
        services.AddKeyedSingleton<TService>(key, (sp, _) => sp.GetRequiredService<TImplementation>());
}
