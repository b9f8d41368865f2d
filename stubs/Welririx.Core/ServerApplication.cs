// Stand-in for the application server itself: component creation, logging, settings and its base directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Welririx.Core.AccessControl;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.Cass;
using Welririx.Core.Data;
using Welririx.Core.Security;
using Welririx.Property;

namespace Welririx.Core
{
    public static class ServerApplication
    {
        private static readonly Dictionary<Type, Func<IAccessUser, object>> Factories = new Dictionary<Type, Func<IAccessUser, object>>
        {
            { typeof(ITask), user => new BatchTask(user) },
            { typeof(ISchedule), user => new Schedule() },
            { typeof(ITimeSchedule), user => new TimeSchedule() },
            { typeof(IScheduleCollection), user => new ScheduleCollection() },
            { typeof(ITaskLogCollection), user => new TaskLogCollection() },
            { typeof(IBatchProcessingLog), user => new BatchProcessingLog() },
            { typeof(IAddress), user => new USAddress() },
            { typeof(IStreetSuffix), user => new StreetSuffix() },
            { typeof(IContact), user => new Contact() },
            { typeof(IContactCollection), user => new ContactCollection() },
        };

        /// <summary>The program's base directory, where the settings files lie.</summary>
        public static string Path => AppContext.BaseDirectory;

        public static ConfigContext ConfigContext { get; } = new ConfigContext();

        public static T NewComponent<T>(IAccessUser user = null) =>
            (T)Factories[typeof(T)](user ?? UserSecurityService.CurrentUser);

        /// <summary>Creates the component whose class the moniker names, from the loaded assemblies.</summary>
        public static object NewComponent(string moniker) => Activator.CreateInstance(
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(moniker)).First(t => t != null));

        /// <summary>Each user has a single provider here, so there is nothing to switch.</summary>
        public static Result SwitchToProvider(Component component, ProviderType type) => Result.Success;

        public static void LogEntry(string source, ResultSeverity severity, long code, string message) =>
            Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss} {severity} {source}: {message}");
    }

    public class ConfigContext
    {
        /// <summary>Reads the settings file NAME.json from the base directory; only "Cass" is known.</summary>
        public object GetConfig(string name) => name == "Cass"
            ? new CassConfig(JsonSerializer.Deserialize<CassConfigData>(File.ReadAllText(System.IO.Path.Combine(ServerApplication.Path, "Cass.json"))))
            : null;
    }
}

namespace Welririx.Core.ConfigurationNew.Derived.Cass
{
    public class CassSettings
    {
        public string Provider { get; set; }
        public string AssemblyPath { get; set; }
        public string AssemblyName { get; set; }
        public string Moniker { get; set; }
        public bool Enabled { get; set; }
        public string[] ContactTypeArray { get; set; }
    }

    public class CassConfigData
    {
        public CassSettings CassSettings { get; set; }
    }

    public class CassConfig
    {
        public CassConfig(CassConfigData config)
        {
            // A relative assembly path is taken from the program's base directory.
            config.CassSettings.AssemblyPath = Path.Combine(ServerApplication.Path, config.CassSettings.AssemblyPath ?? string.Empty);
            Config = config;
        }

        public CassConfigData Config { get; }
    }
}
