using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AtsEx.PluginHost;
using AtsEx.PluginHost.Plugins;
using BveTypes.ClassWrappers;
using Xunit;

namespace TrackPos.Tests
{
    public class TrackPosControllerTests : IDisposable
    {
        // Straight, rising 10 per mille; DrawLimitLocation 12000 m leaves 0 to 2975 m sampled, so the
        // plan and the profile take 200 px for 2975 m, and the profile 50 px for 29.75 m of height.
        const string Straight = "0 0 10\n12000 0 0";
        const double Scale = 200 / 2975.0, HeightScale = 50 / 29.75;

        readonly BveHacker bveHacker = new BveHacker();
        Scenario scenario;

        TrackPosController Load(string route)
        {
            scenario = Host.ReadRoute(route.Split('\n'));
            return new TrackPosController(new PluginBuilder(bveHacker));
        }

        static Form2 Window() => Application.OpenForms.OfType<Form2>().SingleOrDefault(form => form.Visible && form.Text == "TrackPos");

        static bool Near(Bitmap bitmap, double x, double y, Color color) =>
            Enumerable.Range(-2, 5).Any(dx => Enumerable.Range(-2, 5).Any(dy =>
            {
                int px = (int)Math.Round(x) + dx, py = (int)Math.Round(y) + dy;
                if (px < 0 || py < 0 || px >= bitmap.Width || py >= bitmap.Height) return false;
                var pixel = bitmap.GetPixel(px, py);
                return Math.Abs(pixel.R - color.R) + Math.Abs(pixel.G - color.G) + Math.Abs(pixel.B - color.B) < 120;
            }));

        public void Dispose()
        {
            foreach (var form in Application.OpenForms.OfType<Form2>().ToList()) form.Close();
        }

        [Fact]
        public void ScenarioStartOpensTheWindowWithTheTrackOnBothViews()
        {
            Load(Straight);
            bveHacker.CreateScenario(scenario);

            var window = Window();
            Assert.NotNull(window);
            Assert.True(Near(window.bmp_plane, 1000 * Scale, 100, Color.Blue));
            Assert.True(Near(window.bmp_vert, 1000 * Scale, 55 - 10 * HeightScale, Color.Blue));
        }

        [Fact]
        public void MarkerMovesToTheVehicleOnceASecondHasGathered()
        {
            var plugin = Load(Straight);
            bveHacker.CreateScenario(scenario);
            scenario.LocationManager.Location = 2000;

            Assert.IsType<MapPluginTickResult>(plugin.Tick(TimeSpan.FromSeconds(0.6)));
            var window = Window();
            Assert.True(Near(window.bmp_plane, 0, 100, Color.Red));
            Assert.False(Near(window.bmp_plane, 2000 * Scale, 100, Color.Red));

            plugin.Tick(TimeSpan.FromSeconds(0.6));
            Assert.False(Near(window.bmp_plane, 0, 100, Color.Red));
            Assert.True(Near(window.bmp_plane, 2000 * Scale, 100, Color.Red));
            Assert.True(Near(window.bmp_vert, 2000 * Scale, 55 - 20 * HeightScale, Color.Red));
        }

        [Fact]
        public void AfterDisposeANewScenarioOpensNoWindow()
        {
            Load(Straight).Dispose();
            bveHacker.CreateScenario(scenario);

            Assert.Null(Window());
        }

        [Fact]
        public void PlanIsScaledByTheXSpanWhenItIsTheWider()
        {
            // A quarter circle of 1000 m to the right, then straight along +X up to the last sample
            // at 3550 m: the X span is 2979.2 m against 1000 m of Z, its centre at 100 px.
            var plugin = Load("0 1000 5\n1570.8 0 5\n12575 0 0");
            bveHacker.CreateScenario(scenario);

            // The end of the curve, X = Z = 1000 m, 489.6 m short of the centre.
            double end = 1000 * 200 / 2979.2;
            Assert.True(Near(Window().bmp_plane, end, end, Color.Blue));

            // The marker at the last sample stays inside the 255 px image.
            scenario.LocationManager.Location = 3550;
            plugin.Tick(TimeSpan.FromSeconds(1.1));
            Assert.True(Near(Window().bmp_plane, end, 200, Color.Red));
        }

        [Fact]
        public void FlatRouteDrawsItsProfileAtTheBottom()
        {
            Load("0 0 0\n12000 0 0");
            bveHacker.CreateScenario(scenario);

            Assert.True(Near(Window().bmp_vert, 1000 * Scale, 55, Color.Blue));
        }
    }
}
