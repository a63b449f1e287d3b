using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace Bible.Tests
{
    /// <summary>
    /// The runtime here holds a WindowsBase of its own without WPF's dispatcher, so the tests'
    /// stand-in (tests/WpfDispatcher) is loaded beside it, for every test alike.
    /// </summary>
    internal static class WpfDispatcherLoader
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            AssemblyLoadContext wpfContext = new AssemblyLoadContext("WindowsBase stand-in");
            AssemblyLoadContext.Default.Resolving += (context, name) => name.Name == "WindowsBase"
                ? wpfContext.LoadFromAssemblyPath(Path.Combine(Path.GetDirectoryName(typeof(WpfDispatcherLoader).Assembly.Location), "WpfDispatcher", "WindowsBase.dll"))
                : null;
        }
    }
}
