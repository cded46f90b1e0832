// Stand-in for the simulator and its AtsEx host, which can't be had here: it does the host's
// part and no more. Usage: mono Host.exe ROUTE PLUGIN.dll [km/h]
// ROUTE holds lines "location radius gradient" (m, m with right positive and 0 straight, per
// mille), each in force from its location on; '#' lines are comments; the last line's location
// is the route's end and its DrawLimitLocation.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AtsEx.PluginHost.Plugins;
using BveTypes.ClassWrappers;

namespace AtsEx.PluginHost
{
    public static class Host
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var scenario = ReadRoute(File.ReadLines(args[0]));
            double metresPerSecond = (args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 100) / 3.6;

            var bveHacker = new BveHacker();
            var plugins = Assembly.LoadFrom(args[1]).GetTypes()
                .Where(type => type.IsSubclassOf(typeof(AssemblyPluginBase)) && !type.IsAbstract
                    && type.GetCustomAttribute<PluginTypeAttribute>()?.PluginType == PluginType.MapPlugin)
                .Select(type => (AssemblyPluginBase)Activator.CreateInstance(type, new PluginBuilder(bveHacker)))
                .ToList();
            bveHacker.CreateScenario(scenario);

            var clock = Stopwatch.StartNew();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var elapsed = clock.Elapsed;
                clock.Restart();
                scenario.LocationManager.Location += metresPerSecond * elapsed.TotalSeconds;
                plugins.ForEach(plugin => plugin.Tick(elapsed));
                if (scenario.LocationManager.Location > scenario.Route.DrawLimitLocation)
                {
                    timer.Stop();
                    plugins.ForEach(plugin => plugin.Dispose());
                    Application.Exit();
                }
            };
            timer.Start();
            Application.Run();
        }

        public static Scenario ReadRoute(IEnumerable<string> lines)
        {
            var changes = lines.Select(line => line.Trim()).Where(line => line != "" && !line.StartsWith("#"))
                .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray())
                .ToList();
            return new Scenario(new Route(new MyTrack(changes), changes.Last()[0]));
        }
    }
}
