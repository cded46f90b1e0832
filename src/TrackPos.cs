/*
 * Draws a live track map for the BVE map plugin: a plan view and a height profile, each with a red
 * marker at the player's train. When a scenario is created, TrackPosController samples the route's
 * track every 25 m into TrackPlot. TrackPlot works out the scale factors and draws both base
 * images once. About once a second, Tick stores the train's position and curvature in TrackPlot,
 * asks for fresh marker bitmaps, and hands them to Form2, which paints them stacked.
 */
using BveTypes.ClassWrappers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AtsEx.PluginHost.Plugins;
namespace TrackPos
{
    [PluginType(PluginType.MapPlugin)]
    public class TrackPosController : AssemblyPluginBase
    {
        Form2 form = new Form2();
        TrackPlot trackPlot = new TrackPlot();
        /// <summary>
        /// Route track and location manager are kept from the scenario so that Tick can query them;
        /// they stay null until OnScenarioCreated runs.
        /// </summary>
        private MyTrack myTrack;

        private TimeSpan ticsInterval;

        /// <summary>
        /// Game time accumulated in TimeSpan ticks since the last marker redraw.
        /// </summary>
        private long tickelapsed = 0;
        private UserVehicleLocationManager userVehicleLoc;

        public TrackPosController(PluginBuilder builder) : base(builder)
        {
            BveHacker.ScenarioCreated += OnScenarioCreated;
        }

        private void OnScenarioCreated(AtsEx.PluginHost.ScenarioCreatedEventArgs e)
        {
            myTrack = e.Scenario.Route.MyTrack;
            userVehicleLoc = e.Scenario.LocationManager;

            // The order here matters. getTrackPos must run first, because both draw methods read
            // its samples and scale factors. The form's bitmaps must be set before Show, because
            // OnPaint draws them without a null check. Sampling stops 9000 m short of
            // DrawLimitLocation.
            trackPlot.getTrackPos(e.Scenario.Route.MyTrack, e.Scenario.Route.DrawLimitLocation - 9000);

            trackPlot.drawTrack();
            trackPlot.drawTrackVert();
            form.bmp_plane = trackPlot.drawVehiclePos();
            form.bmp_vert = trackPlot.drawVehiclePosVert();
            form.Show();
        }

        /// <summary>
        /// Detaches the event handler and closes the form, disposing it and its bitmaps.
        /// </summary>
        public override void Dispose()
        {
            BveHacker.ScenarioCreated -= OnScenarioCreated;
            form.Dispose();
            form.bmp_plane?.Dispose();
            form.bmp_vert?.Dispose();
        }

        public override TickResult Tick(TimeSpan elapsed)
        {
            tickelapsed += elapsed.Ticks;

            // The marker updates about once a second, not every frame.
            if(tickelapsed > TimeSpan.TicksPerSecond)
            {
                var trackPos = myTrack.GetPosition(userVehicleLoc.Location);
                // GoToAndGetCurrent returns the track curve in effect at the train's location, and
                // its curvature is used for the radius label.
                var trackCurve = (Curve)myTrack.Curves.GoToAndGetCurrent(userVehicleLoc.Location);
                trackPlot.setVehiclePos(trackPos[0], trackPos[1], trackPos[2], userVehicleLoc.Location, trackCurve.Curvature);
                // Each draw call returns a new Bitmap owned by the caller, so the previous one is
                // disposed before it is replaced. Refresh then repaints the form with the new
                // images.
                form.bmp_plane.Dispose();
                form.bmp_plane = trackPlot.drawVehiclePos();
                form.bmp_vert.Dispose();
                form.bmp_vert = trackPlot.drawVehiclePosVert();
                form.Refresh();
                ticsInterval = elapsed;
                tickelapsed = 0;
            }



            return new MapPluginTickResult();
        }


    }
    class Form2 : Form
    {
        public Form2()
        {
            this.BackColor = SystemColors.Window;
            this.Size = new Size(260, 400);
            this.Text = "TrackPos";
        }
        public Bitmap bmp_plane { get; set; }
        public Bitmap bmp_vert { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The plan view fills the top 255 px and the profile is drawn below it, starting at y
            // = 255.
            e.Graphics.DrawImage(bmp_plane, 0, 0);
            e.Graphics.DrawImage(bmp_vert, 0, 255);

        }
    }
    class TrackPlot
    {
        private double min_X;
        private double min_Y;
        private double min_Z;
        private double min_dist;
        private double max_X;
        private double max_Y;
        private double max_Z;
        private double max_dist;
        private double center_X;
        private double center_Y;
        private double center_Z;
        private double center_dist;

        private double vehiclepos_X;
        private double vehiclepos_Y;
        private double vehiclepos_Z;
        private double vehiclepos_kp;
        private double vehiclepos_curvature;

        /// <summary>
        /// Each entry holds distance, X, Y and Z, in that order. The draw methods read them by
        /// these indices.
        /// </summary>
        private List<List<double>> trackPosList = new List<List<double>>();

        private List<double> trackPos_X = new List<double>();
        private List<double> trackPos_Y = new List<double>();
        private List<double> trackPos_Z = new List<double>();
        private List<double> trackPos_dist = new List<double>();

        private double magnif = 1.0;
        private double magnif_vert_h = 1.0;
        private double magnif_vert_v = 1.0;

        private Bitmap trackimg = new Bitmap(255, 255);
        private Bitmap trackimg_vert = new Bitmap(255, 65);


        /// <summary>
        /// Samples from 0 in 25 m steps while below lastpos, so a lastpos of 10000 gives distances
        /// 0 to 9975. If lastpos is 0 or less, no samples are taken and Min throws
        /// InvalidOperationException.
        /// </summary>
        public void getTrackPos(MyTrack myTrack, double lastpos)
        {
            for (double i = 0; i < lastpos; i += 25)
            {
                trackPosList.Add(new List<double> { i, myTrack.GetPosition(i)[0], myTrack.GetPosition(i)[1], myTrack.GetPosition(i)[2]});
                trackPos_dist.Add(i);
                trackPos_X.Add(myTrack.GetPosition(i)[0]);
                trackPos_Y.Add(myTrack.GetPosition(i)[1]);
                trackPos_Z.Add(myTrack.GetPosition(i)[2]);
            }
            min_X = trackPos_X.Min();
            min_Y = trackPos_Y.Min();
            min_Z = trackPos_Z.Min();
            min_dist = trackPos_dist.Min();
            max_X = trackPos_X.Max();
            max_Y = trackPos_Y.Max();
            max_Z = trackPos_Z.Max();
            max_dist = trackPos_dist.Max();

            center_X = (min_X + max_X) / 2.0;
            center_Y = (min_Y + max_Y) / 2.0;
            center_Z = (min_Z + max_Z) / 2.0;
            center_dist = (min_dist + max_dist) / 2.0;

            // The plan view's scale comes from the larger of the X and Z spans, which maps it to
            // 200 px. For example, an X span of 1000 m and a Z span of 4000 m give a magnif of
            // 0.05.
            if (max_X - min_X > max_Z - min_Z)
            {
                magnif = 200 / (max_X - min_X);
            }
            else
            {
                magnif = 200 / (max_Z - min_Z);
            }

            // Distance maps onto 200 px across and height onto 50 px; a perfectly flat line has no
            // height span and is drawn at the bottom.
            magnif_vert_h = 200 / (max_dist - min_dist);
            magnif_vert_v = max_Y > min_Y ? 50 / (max_Y - min_Y) : 0;
        }

        /// <summary>
        /// Replaces only the list the draw methods iterate over. The min, max and scale fields stay
        /// as getTrackPos last computed them.
        /// </summary>
        public void setTrackPosList(List<List<double>> trackPosList_v)
        {
            trackPosList= trackPosList_v;
        }

        public void setVehiclePos(double x, double y, double z, double kp, double curvature)
        {
            vehiclepos_X = x;
            vehiclepos_Y = y;
            vehiclepos_Z = z;
            vehiclepos_kp= kp;
            vehiclepos_curvature = curvature;
        }
        /// <summary>
        /// Draws the route once onto the persistent trackimg. Z runs left to right from min_Z, and
        /// X is centred on y = 100. Starting with previous equal to the first sample makes the
        /// first segment zero-length.
        /// </summary>
        public void drawTrack()
        {
            Graphics g = Graphics.FromImage(trackimg);
            Pen p1 = new Pen(Color.Blue, 1);

            var previous = trackPosList[0];

            foreach (var trackPos in trackPosList)
            {
                //平面図描画
                g.DrawLine(p1, (float)((previous[3] - min_Z) * magnif), (float)((previous[1] - center_X) * magnif) + 100, (float)((trackPos[3] - min_Z) * magnif), (float)((trackPos[1] - center_X) * magnif) + 100);

                previous = trackPos;

            }
            p1.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// In the profile, distance runs from min_dist along x. Height is inverted, so min_Y sits
        /// at y = 55 and max_Y at y = 5 once scaled by 50 px.
        /// </summary>
        public void drawTrackVert()
        {
            Graphics g = Graphics.FromImage(trackimg_vert);
            Pen p1 = new Pen(Color.Blue, 1);

            var previous = trackPosList[0];

            foreach (var trackPos in trackPosList)
            {
                //縦断図描画
                g.DrawLine(p1, (float)((previous[0] - min_dist) * magnif_vert_h), (float)(55 - (previous[2] - min_Y) * magnif_vert_v), (float)((trackPos[0] - min_dist) * magnif_vert_h), (float)(55 - (trackPos[2] - min_Y) * magnif_vert_v));

                previous = trackPos;

            }
            p1.Dispose();
            g.Dispose();
        }

        public Bitmap drawVehiclePos()
        {
            Graphics g;
            // The marker is drawn on a copy, so trackimg keeps only the route and each call starts
            // from a clean base.
            Bitmap bmp_v = new Bitmap(trackimg);
            g = Graphics.FromImage(bmp_v);
            Pen p2 = new Pen(Color.Red, 2);
            Font fnt = new Font("MS UI Gothic", 9);

            //平面図描画
            g.DrawEllipse(p2, (float)((vehiclepos_Z - min_Z) * magnif) - 1, (float)((vehiclepos_X - center_X) * magnif) + 100 - 1, 2, 2);
            // The label is anchored at the marker's top-left corner and shows the distance and the
            // radius, which is taken as 1 / curvature.
            g.DrawString(string.Format("KP: {0:#.#}\nR: {1:#.#}", vehiclepos_kp, (1 / vehiclepos_curvature)), fnt, Brushes.Black, (float)((vehiclepos_Z - min_Z) * magnif) - 1, (float)((vehiclepos_X - center_X) * magnif) + 100 - 1);
            p2.Dispose();
            fnt.Dispose();
            g.Dispose();
            return bmp_v;
        }
        public Bitmap drawVehiclePosVert()
        {
            //縦断図描画
            Graphics g;
            Bitmap bmp_v = new Bitmap(trackimg_vert);
            g = Graphics.FromImage(bmp_v);
            Pen p2 = new Pen(Color.Red, 2);
            Font fnt = new Font("MS UI Gothic", 9);


            // The marker uses the same distance and height mapping as drawTrackVert, so it lies on
            // the drawn profile line.
            g.DrawEllipse(p2, (float)((vehiclepos_kp - min_dist) * magnif_vert_h) - 1, (float)(55 - (vehiclepos_Y - min_Y) * magnif_vert_v) - 1, 2, 2);
            g.DrawString(string.Format("GR: {0:#.#}", 0d), fnt, Brushes.Black, (float)((vehiclepos_kp - min_dist) * magnif_vert_h) - 1, (float)(55 - (vehiclepos_Y - min_Y) * magnif_vert_v) - 1);
            p2.Dispose();
            fnt.Dispose();
            g.Dispose();
            return bmp_v;
        }
    }
}
