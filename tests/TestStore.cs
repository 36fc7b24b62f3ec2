using System;
using System.Drawing;
using System.IO;
using ProjNet.CoordinateSystems;
using TALDANEX.Server.Agent;
using Xunit;

namespace TALDANEX.Build.RasterizeBuilder.Tests
{
    /// <summary>
    /// A store folder in the temporary folder with the coordinate systems wgs84 and merc, and the
    /// files that a test gives for system sys. Views are (0,0)-(40,40): a 40 pixel tile shows one
    /// degree a pixel.
    /// </summary>
    public class TestStore : IDisposable
    {
        public readonly Connection Connection;
        public static readonly CoordSystem.CoordSystem Wgs84 = new CoordSystem.CoordSystem { Data = GeographicCoordinateSystem.WGS84.WKT };
        public static readonly CoordSystem.CoordSystem Mercator = new CoordSystem.CoordSystem { Data = ProjectedCoordinateSystem.WebMercator.WKT };

        /// <param name="files">a path under the system's folder, then its text, and so on</param>
        public TestStore(params string[] files)
        {
            this.Connection = new Connection(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"))) { SystemID = "sys" };
            Directory.CreateDirectory(this.Path("coordsys"));
            Directory.CreateDirectory(this.Path("sys/maps"));
            Directory.CreateDirectory(this.Path("sys/features"));
            File.WriteAllText(this.Path("coordsys/wgs84.wkt"), Wgs84.Data);
            for (int i = 0; i < files.Length; i += 2)
            {
                File.WriteAllText(this.Path("sys/" + files[i]), files[i + 1]);
            }
        }
        public string Path(string name)
        {
            return System.IO.Path.Combine(this.Connection.ServerUri, name);
        }
        public Bitmap Tile(string modelID, int level, int row, int col)
        {
            return new Bitmap(new MemoryStream(File.ReadAllBytes(this.Path("sys/blocks/" + modelID + "/" + level + "/" + row + "_" + col + ".png"))));
        }
        public void Dispose()
        {
            Directory.Delete(this.Connection.ServerUri, true);
        }

        /// <summary>
        /// A map in wgs84 with Scale 10; body is the rest of its start tag and its sheets.
        /// </summary>
        public static string MapXml(string id, string body)
        {
            return "<Map ID=\"" + id + "\" NAME=\"" + id + "\" Scale=\"10\" CoordinateSysID=\"wgs84\"" + body + "</Map>";
        }
        /// <summary>
        /// A visible sheet entry drawn in one colour; scale replaces its visibility and scale limits.
        /// </summary>
        public static string Entry(string id, string colour, string scale = "Visible=\"true\" ByScale=\"false\" MinScale=\"0\" MaxScale=\"0\"")
        {
            return "<SheetEntry ID=\"" + id + "\" NAME=\"" + id + "\" " + scale + "><Style LineColor=\"" + colour + "\" FillColor=\"" + colour + "\" LineWidth=\"1\"/></SheetEntry>";
        }
        /// <summary>
        /// A polygon over the whole height of the view from x0 to x1.
        /// </summary>
        public static string Strip(int x0, int x1)
        {
            return string.Format("POLYGON(({0} 0, {1} 0, {1} 40, {0} 40, {0} 0))", x0, x1);
        }
        public static void AssertPixel(Color colour, Bitmap tile, int x, int y)
        {
            Assert.Equal(colour.ToArgb(), tile.GetPixel(x, y).ToArgb());
        }
    }
}
