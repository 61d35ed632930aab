namespace BRAVANIA.Plugin.SDK;

/// <summary>
/// 标记由宿主插件加载器自动发现并加载的模块。
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class AutoRegisterAttribute : Attribute
{
}
