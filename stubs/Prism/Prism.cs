// Prism.Core 的替身（本机的包源不提供 Prism.Core）：只含本插件与宿主用到的成员。
// 宿主创建 ContainerExtension；注册交给 Microsoft.Extensions.DependencyInjection，首次解析时建容器。
using Microsoft.Extensions.DependencyInjection;

namespace Prism.Ioc
{
    /// <summary>容器注册端。</summary>
    public interface IContainerRegistry
    {
    }

    /// <summary>容器解析端。</summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);

        /// <summary>按名称（Keyed 服务键）解析。</summary>
        object Resolve(Type type, string name);
    }

    /// <summary>可注册、可解析，并可导入 IServiceCollection 的容器。</summary>
    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
        void Populate(IServiceCollection services);
    }

    /// <summary>基于 Microsoft.Extensions.DependencyInjection 的容器。</summary>
    public class ContainerExtension : IContainerExtension
    {
        private readonly IServiceCollection _services = new ServiceCollection();
        private ServiceProvider? _provider;

        private ServiceProvider Provider => _provider ??= _services.BuildServiceProvider();

        public void Populate(IServiceCollection services)
        {
            foreach (var descriptor in services) _services.Add(descriptor);
        }

        /// <summary>
        /// An unregistered type throws the InvalidOperationException of GetRequiredService here,
        /// whereas Prism's container extensions wrap resolution failures in
        /// ContainerResolutionException.
        /// </summary>
        public object Resolve(Type type) => Provider.GetRequiredService(type);

        public object Resolve(Type type, string name) => Provider.GetRequiredKeyedService(type, name);
    }
}

namespace Prism.Modularity
{
    using Prism.Ioc;

    /// <summary>Prism 模块：宿主加载后先 RegisterTypes，再 OnInitialized。</summary>
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }
}
