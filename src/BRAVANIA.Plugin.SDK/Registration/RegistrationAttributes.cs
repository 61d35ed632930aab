namespace BRAVANIA.Plugin.SDK.Registration;

/// <summary>
/// 标记：宿主加载器按单例把该类注册为 <typeparamref name="TService"/>。
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class SingletonAttribute<TService> : Attribute
{
}

/// <summary>
/// 标记：宿主加载器以 <see cref="Name"/> 为键把该类注册为 <typeparamref name="TService"/>。
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class NamedAttribute<TService>(string name) : Attribute
{
    public string Name { get; } = name;
}
