/*
 * Checks the rasterizing builders, MapReader, ModelBuilder and CoordSystem against a TestStore
 * folder and expected pixel colours. Each builder test writes map XML and WKT features into the
 * store and runs a builder or reader. It then decodes the resulting PNG tile and checks single
 * pixels against the layer styles or White. The class itself also acts as reader, writer and
 * progress sink for ModelBuilder, logging every call into m_Calls so that the order of reads,
 * writes and progress reports can be compared as one list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using TALDANEX.Entities.DataModel;
using TALDANEX.Entities.MapEntities;
using TALDANEX.Map.Rendering;
using TALDANEX.Server.Agent;
using TALDANEX.Types;
using Xunit;
using static TALDANEX.Build.RasterizeBuilder.Tests.TestStore;

namespace TALDANEX.Build.RasterizeBuilder.Tests
{
    /// <summary>
    /// Implements the builder's three interfaces explicitly, so ModelBuilder's calls reach these
    /// methods only through the interfaces.
    /// </summary>
    public class RasterizeTests : IBlockReader, IBlockWriter, IProgress
    {
        /// <summary>
        /// Each call of the three interfaces, in the order ModelBuilder makes them.
        /// </summary>
        private List<string> m_Calls = new List<string>();
        /// <summary>
        /// The model whose range the reader shifts on each read.
        /// </summary>
        private DOMModel m_Model;

        [Fact]
        public void VectorRasterizeBuilderDrawsTheEntryLayer()
        {
            using (TestStore tStore = new TestStore("features/e.wkt", Strip(10, 20) + "\nLINESTRING(0 5, 40 5)\nPOINT(30 30)"))
            {
                SheetEntry tEntry = new SheetEntry { ObjectID = "e", MapRuleGroup = new MapRuleGroup { Style = new Style { FillColor = Color.Red, LineColor = Color.Blue, LineWidth = 3 } } };
                tEntry.SetAttrByName("NAME", "e");
                DOMModel tModel = new DOMModel { CellSize = 40, LevelCount = 2, ModelRange = new Range(0, 0, 40, 40) };
                new VectorRasterizeBuilder(tEntry, tModel, tModel.ModelRange, this, Wgs84, Wgs84, 1, tStore.Connection).Execute();
                Bitmap tTile = tStore.Tile("e", 0, 0, 0);
                AssertPixel(Color.Red, tTile, 15, 20);
                AssertPixel(Color.White, tTile, 5, 20);
                // With CellSize 40 over a 40-unit range, one pixel is one unit and pixel row r
                // shows map y 40 - r: (30, 35) is map (30, 5) on the line, and (30, 10) is the
                // point at (30, 30).
                AssertPixel(Color.Blue, tTile, 30, 35);
                AssertPixel(Color.Blue, tTile, 30, 10);
                // Level 1, row 0 at the top: (20,20)-(40,40) holds the point, (0,0)-(20,20) the strip.
                AssertPixel(Color.Blue, tStore.Tile("e", 1, 0, 1), 20, 20);
                AssertPixel(Color.Red, tStore.Tile("e", 1, 1, 0), 30, 10);
                AssertPixel(Color.White, tStore.Tile("e", 1, 1, 0), 10, 10);
                Assert.False(File.Exists("e:\\cc\\e_0_0_0.png"));
            }
        }

        [Fact]
        public void VectorMapBuilderConvertsFeaturesIntoTheViewSystem()
        {
            using (TestStore tStore = new TestStore("maps/m.xml", MapXml("m", "><SpatialSheet ID=\"s\">" + Entry("a", "Red") + "</SpatialSheet>"), "features/a.wkt", "POLYGON((0 0, 30 0, 30 35, 0 35, 0 0))"))
            {
                TALDANEX.Entities.MapEntities.Map tMap = new ServerCallAgent(tStore.Connection).GetMapFullByMapID("m", "sys");
                // 40 degrees of longitude in metres: latitude 35 is at 37.2 of 40 pixels in Mercator, not at 35.
                DOMModel tModel = new DOMModel { CellSize = 40, LevelCount = 1, ModelRange = new Range(0, 0, 4452779.63, 4452779.63) };
                new VectorMapBuilder(tMap, tModel, tModel.ModelRange, this, Wgs84, Mercator, tStore.Connection).Execute();
                Bitmap tTile = tStore.Tile("m", 0, 0, 0);
                // Without conversion, latitude 35 would fall on pixel row 5 and leave (28, 4)
                // white; in Mercator the polygon's top edge sits between rows 1 and 4, and column
                // 32 lies past its 30 degree east edge.
                AssertPixel(Color.Red, tTile, 28, 4);
                AssertPixel(Color.White, tTile, 28, 1);
                AssertPixel(Color.White, tTile, 32, 20);
            }
        }

        [Fact]
        public void VectorMapCatalogBuilderDrawsNestedCatalogsUnderTheirParentsMaps()
        {
            using (TestStore tStore = new TestStore(
                "maps/m1.xml", MapXml("m1", "><SpatialSheet ID=\"s\">" + Entry("a", "Red") + "</SpatialSheet>"), "features/a.wkt", Strip(0, 20),
                "maps/m2.xml", MapXml("m2", "><SpatialSheet ID=\"s\">" + Entry("b", "Blue") + "</SpatialSheet>"), "features/b.wkt", Strip(10, 30)))
            {
                MapCatalog tChild = new MapCatalog();
                tChild.Maps.Add(new TALDANEX.Entities.MapEntities.Map { ObjectID = "m2" });
                MapCatalog tCatalog = new MapCatalog();
                tCatalog.SetAttrByName("NAME", "root");
                tCatalog.Maps.Add(new TALDANEX.Entities.MapEntities.Map { ObjectID = "m1" });
                tCatalog.MapCatalogs.Add(tChild);
                // The maps are in wgs84 and the view in Mercator: the model range stays as it was given.
                DOMModel tModel = new DOMModel { ID = "cat", CellSize = 40, LevelCount = 1, ModelRange = new Range(0, 0, 4452779.63, 4452779.63) };
                new VectorMapCatalogBuilder(tCatalog, tModel, tModel.ModelRange, this, Mercator, tStore.Connection).Execute();
                Bitmap tTile = tStore.Tile("cat", 0, 0, 0);
                // Column 15 lies in both strips, so red there means the root's own map m1 covers
                // the nested catalog's m2; column 25 is in m2's strip alone.
                AssertPixel(Color.Red, tTile, 15, 20);
                AssertPixel(Color.Blue, tTile, 25, 20);
                AssertPixel(Color.White, tTile, 35, 20);
                // The model range must come out of the build exactly as it went in.
                Assert.Equal(new double[] { 0, 0, 4452779.63, 4452779.63 }, new double[] { tModel.ModelRange.XLow, tModel.ModelRange.YLow, tModel.ModelRange.XHigh, tModel.ModelRange.YHigh });
                Assert.False(File.Exists("e:\\cc\\root-0-0-0.png"));
            }
        }

        [Fact]
        public void MapReaderReadsOneTileWithoutModel()
        {
            using (TestStore tStore = new TestStore("maps/m.xml", MapXml("m", "><SpatialSheet ID=\"s\">" + Entry("a", "Red") + "</SpatialSheet>"), "features/a.wkt", Strip(10, 20)))
            {
                // A SHEETORDER that was never set can come as DBNull: the sheets keep their stored order.
                Bitmap tTile = this.ReadMap(tStore, System.DBNull.Value);
                // The size follows the 40 pixels handed to MapReader, since no DOMModel is given.
                Assert.Equal(new Size(40, 40), tTile.Size);
                AssertPixel(Color.Red, tTile, 15, 20);
                AssertPixel(Color.White, tTile, 5, 20);
                Assert.False(File.Exists("e:\\cc\\m-0-0-0.png"));
            }
        }

        /// <summary>
        /// SHEETORDER and SPATIALENTRYORDER: the first listed draws on top and unlisted ones are
        /// left out; without SPATIALENTRYORDER the stored order holds; a plain sheet is skipped.
        /// </summary>
        [Fact]
        public void SheetsAndEntriesDrawInTheirOrder()
        {
            string tSheets = " SHEETORDER=\"s2 s1 p\"><SpatialSheet ID=\"s1\" SPATIALENTRYORDER=\"b a\">" + Entry("a", "Red") + Entry("b", "Blue") + Entry("c", "Red")
                + "</SpatialSheet><SpatialSheet ID=\"s2\">" + Entry("d", "Lime") + Entry("e", "Magenta")
                + "</SpatialSheet><SpatialSheet ID=\"s3\">" + Entry("f", "Red") + "</SpatialSheet><Sheet ID=\"p\"/>";
            using (TestStore tStore = new TestStore("maps/m.xml", MapXml("m", tSheets), "features/a.wkt", Strip(0, 10), "features/b.wkt", Strip(5, 15), "features/c.wkt", Strip(30, 35),
                "features/d.wkt", Strip(12, 25), "features/e.wkt", Strip(20, 30), "features/f.wkt", Strip(35, 40)))
            {
                Bitmap tTile = this.ReadMap(tStore);
                // Red at 2 is entry a alone. At 7, b covers a because b is listed first. At 13,
                // sheet s2's d covers s1's b. At 22, e, stored after d, covers it. Entry c at 32
                // is not in SPATIALENTRYORDER, and f at 37 belongs to sheet s3, which SHEETORDER
                // leaves out.
                AssertPixel(Color.Red, tTile, 2, 20);
                AssertPixel(Color.Blue, tTile, 7, 20);
                AssertPixel(Color.Lime, tTile, 13, 20);
                AssertPixel(Color.Magenta, tTile, 22, 20);
                AssertPixel(Color.White, tTile, 32, 20);
                AssertPixel(Color.White, tTile, 37, 20);
            }
        }

        /// <summary>
        /// A 40 degree tile of 40 pixels is at about 1:420,000,000; the entry scales are divided by
        /// the map's Scale of 10.
        /// </summary>
        [Fact]
        public void HiddenAndOutOfScaleEntriesAreLeftOut()
        {
            string tSheets = "><SpatialSheet ID=\"s\">" + Entry("hidden", "Red", "Visible=\"false\" ByScale=\"false\" MinScale=\"0\" MaxScale=\"0\"")
                + Entry("inscale", "Red", "Visible=\"true\" ByScale=\"true\" MinScale=\"0\" MaxScale=\"5e9\"")
                + Entry("abovemax", "Red", "Visible=\"true\" ByScale=\"true\" MinScale=\"0\" MaxScale=\"4e9\"")
                + Entry("belowmin", "Red", "Visible=\"true\" ByScale=\"true\" MinScale=\"5e9\" MaxScale=\"1e10\"")
                + Entry("noscale", "Red", "Visible=\"true\" ByScale=\"false\" MinScale=\"5e9\" MaxScale=\"0\"") + "</SpatialSheet>";
            using (TestStore tStore = new TestStore("maps/m.xml", MapXml("m", tSheets), "features/hidden.wkt", Strip(0, 5), "features/inscale.wkt", Strip(5, 10),
                "features/abovemax.wkt", Strip(10, 15), "features/belowmin.wkt", Strip(15, 20), "features/noscale.wkt", Strip(20, 25)))
            {
                Bitmap tTile = this.ReadMap(tStore);
                // With the map's Scale of 10, MaxScale 5e9 becomes 5e8, above the tile's 4.2e8, so
                // inscale draws. MaxScale 4e9 becomes 4e8, below it, so abovemax is left out.
                // MinScale 5e9 becomes 5e8 and leaves belowmin out. Noscale ignores its scales
                // because ByScale is false.
                AssertPixel(Color.White, tTile, 2, 20);
                AssertPixel(Color.Red, tTile, 7, 20);
                AssertPixel(Color.White, tTile, 12, 20);
                AssertPixel(Color.White, tTile, 17, 20);
                AssertPixel(Color.Red, tTile, 22, 20);
            }
        }

        /// <summary>
        /// Only the tiles that overlap the build range are read, with their ranges taken from the
        /// model range as it was at the start, even when a reader changes it.
        /// </summary>
        [Fact]
        public void ModelBuilderReadsOnlyTilesOverlappingTheBuildRange()
        {
            this.m_Model = new DOMModel { LevelCount = 3, ModelRange = new Range(0, 0, 40, 40) };
            // Level 1 keeps only (0,20)-(20,40), because its neighbours only touch the build range
            // at x 20 or y 20 and the overlap test is strict. Level 2 keeps cols 0 and 1 of rows 0
            // and 1, for six tiles in all. The ranges stay on the 0..40 grid even though each read
            // adds 1000 to XLow.
            new ModelBuilder(this.m_Model, this, this, new Range(5, 20, 15, 35), this).Excute();
            Assert.Equal(new List<string> { "read 0 0 0: 0 0 40 40", "write 0 0 0", "1 of 6", "read 1 0 0: 0 20 20 40", "write 1 0 0", "2 of 6",
                "read 2 0 0: 0 30 10 40", "write 2 0 0", "3 of 6", "read 2 0 1: 10 30 20 40", "write 2 0 1", "4 of 6",
                "read 2 1 0: 0 20 10 30", "write 2 1 0", "5 of 6", "read 2 1 1: 10 20 20 30", "write 2 1 1", "6 of 6" }, this.m_Calls);
        }

        [Fact]
        public void CoordSystemTransformsBetweenGeographicAndProjected()
        {
            double x = 10, y = 30, z = 0;
            Wgs84.Transform(ref x, ref y, ref z, Mercator);
            // 10 degrees of longitude on the equator is 10 * pi / 180 * 6378137 = 1113194.91
            // metres.
            Assert.Equal(1113194.91, x, 2);
            Assert.Equal(3503549.84, y, 2);
            // Converting back must restore the degrees to six decimal places.
            Mercator.Transform(ref x, ref y, ref z, Wgs84);
            Assert.Equal(10, x, 6);
            Assert.Equal(30, y, 6);
        }

        /// <summary>
        /// Map m's tile (0,0)-(40,40), read with a MapReader of 40 pixels and no DOMModel; a
        /// sheetOrder other than null replaces the map's SHEETORDER.
        /// </summary>
        private Bitmap ReadMap(TestStore store, object sheetOrder = null)
        {
            // The map is loaded afresh for each call, so the SHEETORDER set below affects only
            // this read.
            TALDANEX.Entities.MapEntities.Map tMap = new ServerCallAgent(store.Connection).GetMapFullByMapID("m", "sys");
            if (sheetOrder != null)
            {
                tMap.SetAttrByName("SHEETORDER", sheetOrder);
            }
            return new Bitmap(new MemoryStream(new MapReader(40, tMap, Wgs84, Wgs84, store.Connection).Read(0, 0, 0, new Range(0, 0, 40, 40))));
        }

        byte[] IBlockReader.Read(int level, int row, int col, Range range)
        {
            // Logs the tile and the range it was handed.
            this.m_Calls.Add(string.Format("read {0} {1} {2}: {3} {4} {5} {6}", level, row, col, range.XLow, range.YLow, range.XHigh, range.YHigh));
            // Shifts the live model range so the test shows ModelBuilder works from its own copy.
            this.m_Model.ModelRange.XLow += 1000;
            // ModelBuilder passes whatever is read straight to Write, null included.
            return null;
        }
        void IBlockWriter.Write(int level, int row, int col, byte[] data)
        {
            this.m_Calls.Add(string.Format("write {0} {1} {2}", level, row, col));
        }
        void IProgress.SetProgress(int finished, int total)
        {
            this.m_Calls.Add(finished + " of " + total);
        }
    }
}
