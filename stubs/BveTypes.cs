// Stand-in for the simulator's own types, which no registry serves: written from the calls in
// src/TrackPos.cs. MyTrack follows a route's curves and gradients to find each position.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BveTypes.ClassWrappers
{
    public class Scenario
    {
        public Scenario(Route route) => Route = route;

        public Route Route { get; }
        public UserVehicleLocationManager LocationManager { get; } = new UserVehicleLocationManager();
    }

    public class Route
    {
        public Route(MyTrack myTrack, double drawLimitLocation)
        {
            MyTrack = myTrack;
            DrawLimitLocation = drawLimitLocation;
        }

        public MyTrack MyTrack { get; }
        public double DrawLimitLocation { get; }
    }

    public class UserVehicleLocationManager
    {
        /// <summary>The vehicle's place along the track, in metres.</summary>
        public double Location { get; set; }
    }

    public class Curve
    {
        public Curve(double location, double curvature)
        {
            Location = location;
            Curvature = curvature;
        }

        public double Location { get; }
        /// <summary>1 / radius; positive turns right, 0 is straight.</summary>
        public double Curvature { get; }
    }

    public class CurveList : List<Curve>
    {
        /// <summary>The curve in force at the location: the last one that starts at or before it.</summary>
        public object GoToAndGetCurrent(double location) => this.Last(curve => curve.Location <= location);
    }

    /// <summary>
    /// The track starts at X = Y = Z = 0 heading along +Z; X is sideways, positive to the right,
    /// and Y is height.
    /// </summary>
    public class MyTrack
    {
        private readonly List<double> gradients = new List<double> { 0 };

        /// <param name="changes">{ location, radius (m, 0 straight), gradient (per mille) }, each in force from its location on.</param>
        public MyTrack(IEnumerable<double[]> changes)
        {
            Curves.Add(new Curve(0, 0));
            foreach (var change in changes.OrderBy(change => change[0]))
            {
                Curves.Add(new Curve(change[0], change[1] == 0 ? 0 : 1 / change[1]));
                gradients.Add(change[2]);
            }
        }

        public CurveList Curves { get; } = new CurveList();

        /// <returns>{ X, Y, Z } at the location.</returns>
        public double[] GetPosition(double location)
        {
            double x = 0, y = 0, z = 0, heading = 0;
            for (int i = 0; i < Curves.Count && Curves[i].Location < location; i++)
            {
                double k = Curves[i].Curvature;
                double length = (i + 1 < Curves.Count ? Math.Min(Curves[i + 1].Location, location) : location) - Curves[i].Location;
                if (k == 0)
                {
                    x += length * Math.Sin(heading);
                    z += length * Math.Cos(heading);
                }
                else
                {
                    x += (Math.Cos(heading) - Math.Cos(heading + k * length)) / k;
                    z += (Math.Sin(heading + k * length) - Math.Sin(heading)) / k;
                    heading += k * length;
                }
                y += gradients[i] / 1000 * length;
            }
            return new[] { x, y, z };
        }
    }
}
