using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CarePlanApp.Tests;

/// <summary>
/// Makes the program's settings (App.config, copied as CarePlanApp.Tests.dll.config) the test
/// host's configuration, as CarePlanApp.exe.config is the program's. Mono's System.Web, once
/// HttpUtility is first used (HTMLUtil), switches the configuration system to one that reads the
/// process's exe configuration, here the test host's; so System.Web is started first and the
/// client configuration system is put back afterwards.
/// </summary>
internal static class TestSetup
{
    [ModuleInitializer]
    internal static void UseTheProgramsSettings()
    {
        System.Web.HttpUtility.HtmlEncode(string.Empty);
        var setup = (AppDomainSetup)typeof(AppDomain).GetMethod("getSetup", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(AppDomain.CurrentDomain, null)!;
        setup.ConfigurationFile = typeof(TestSetup).Assembly.Location + ".config";
        var clientSystem = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem")!;
        typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, Activator.CreateInstance(clientSystem, true));
    }
}
