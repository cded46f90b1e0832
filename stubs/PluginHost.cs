// Stand-in for the AtsEx plug-in host's types, which no registry serves: written from the calls
// in src/TrackPos.cs, with only the members that it and the host program (Host.cs) call.
using System;
using BveTypes.ClassWrappers;

namespace AtsEx.PluginHost
{
    public class ScenarioCreatedEventArgs : EventArgs
    {
        public ScenarioCreatedEventArgs(Scenario scenario) => Scenario = scenario;

        public Scenario Scenario { get; }
    }

    public class BveHacker
    {
        public event Action<ScenarioCreatedEventArgs> ScenarioCreated;

        // What the host does once the simulator has loaded a scenario.
        public void CreateScenario(Scenario scenario) => ScenarioCreated?.Invoke(new ScenarioCreatedEventArgs(scenario));
    }
}

namespace AtsEx.PluginHost.Plugins
{
    public enum PluginType { MapPlugin }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginTypeAttribute : Attribute
    {
        public PluginTypeAttribute(PluginType pluginType) => PluginType = pluginType;

        public PluginType PluginType { get; }
    }

    public class PluginBuilder
    {
        public PluginBuilder(BveHacker bveHacker) => BveHacker = bveHacker;

        public BveHacker BveHacker { get; }
    }

    public abstract class AssemblyPluginBase : IDisposable
    {
        protected AssemblyPluginBase(PluginBuilder builder) => BveHacker = builder.BveHacker;

        protected BveHacker BveHacker { get; }

        public abstract void Dispose();

        public abstract TickResult Tick(TimeSpan elapsed);
    }

    public abstract class TickResult { }

    public class MapPluginTickResult : TickResult { }
}
