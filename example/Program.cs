/*
 * Builds three tile pyramids over the same range and level count taken from the command line: one
 * for a map, one for a catalog holding only that map, and one for the first entry of the map's
 * first sheet. The map and its coordinate system are loaded through the server agent. Each builder
 * is handed its own DOMModel, and after each build a path under the store's blocks folder is
 * printed. One Program instance is the progress sink for all three builds.
 */
using System;
using System.Globalization;
using System.IO;
using TALDANEX.Entities.DataModel;
using TALDANEX.Entities.MapEntities;
using TALDANEX.Server.Agent;
using TALDANEX.Types;

namespace TALDANEX.Build.RasterizeBuilder.Example
{
    /// <summary>
    /// Builds the pyramids of a map, of a catalog holding it and of its first sheet entry.
    /// Arguments: store folder, system ID, map ID, xlow ylow xhigh yhigh, level count.
    /// </summary>
    internal class Program : IProgress
    {
        private static void Main(string[] args)
        {
            Connection tConnection = new Connection(args[0]) { SystemID = args[1] };
            ServerCallAgent tAgent = new ServerCallAgent(tConnection);
            TALDANEX.Entities.MapEntities.Map tMap = tAgent.GetMapFullByMapID(args[2], args[1]);
            // The one system is passed below as both the storage system and the view system, so
            // Transform leaves every point as it is.
            CoordSystem.CoordSystem tCoordSys = new CoordSystem.CoordSystem { Data = tAgent.QueryCoordSysData(tMap.CoordinateSysID) };
            Range tRange = new Range(double.Parse(args[3], CultureInfo.InvariantCulture), double.Parse(args[4], CultureInfo.InvariantCulture),
                double.Parse(args[5], CultureInfo.InvariantCulture), double.Parse(args[6], CultureInfo.InvariantCulture));
            int tLevelCount = int.Parse(args[7]);
            Program tProgress = new Program();

            DOMModel tMapModel = new DOMModel { CellSize = 256, LevelCount = tLevelCount, ModelRange = tRange };
            new VectorMapBuilder(tMap, tMapModel, tRange, tProgress, tCoordSys, tCoordSys, tConnection).Execute();
            Report(tConnection, "map " + tMap.Name, tMapModel);

            MapCatalog tCatalog = new MapCatalog();
            tCatalog.SetAttrByName("NAME", tMap.Name + " catalog");
            tCatalog.Maps.Add(tMap);
            DOMModel tCatalogModel = new DOMModel { ID = "catalog", CellSize = 256, LevelCount = tLevelCount, ModelRange = tRange };
            new VectorMapCatalogBuilder(tCatalog, tCatalogModel, tRange, tProgress, tCoordSys, tConnection).Execute();
            Report(tConnection, "catalog " + tCatalog.Name, tCatalogModel);

            // The first sheet must be a SpatialSheet with at least one entry; otherwise the cast
            // or the index throws.
            SheetEntry tEntry = ((SpatialSheet)tMap.Sheets[0]).SheetEntries[0];
            DOMModel tEntryModel = new DOMModel { CellSize = 256, LevelCount = tLevelCount, ModelRange = tRange };
            new VectorRasterizeBuilder(tEntry, tEntryModel, tRange, tProgress, tCoordSys, tCoordSys, tMap.Scale, tConnection).Execute();
            Report(tConnection, "sheet entry " + tEntry.Name, tEntryModel);
        }
        private static void Report(Connection connection, string what, DOMModel model)
        {
            Console.WriteLine("The tiles of {0} are in {1}", what, Path.Combine(connection.ServerUri, connection.SystemID, "blocks", model.ID));
        }
        /// <summary>
        /// The leading carriage return makes each update overwrite the last one on the same console
        /// line, and the line is ended once all tiles are done.
        /// </summary>
        public void SetProgress(int finished, int total)
        {
            Console.Write("\r{0} of {1} tiles", finished, total);
            if (finished == total)
            {
                Console.WriteLine();
            }
        }
    }
}
