// Stand-in for the map server: it serves maps, coordinate systems and features from a store
// folder and stores tiles in it. The layout is in the README.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using TALDANEX.Entities.BaseEntityClass;
using TALDANEX.Entities.MapEntities;
using TALDANEX.Map.Rendering;

namespace TALDANEX.Server.Agent
{
    /// <summary>
    /// Stand-in for a map server connection: ServerUri is the store folder.
    /// </summary>
    public class Connection
    {
        public Connection(string serverUri)
        {
            this.ServerUri = serverUri;
        }
        public string ServerUri { get; private set; }
        public string SystemID { get; set; }
    }

    /// <summary>
    /// Stand-in for the map server's calls, read from and written to the store folder.
    /// </summary>
    public class ServerCallAgent
    {
        private Connection m_Connection;

        public ServerCallAgent(Connection connection)
        {
            this.m_Connection = connection;
        }
        /// <summary>
        /// Loads &lt;store&gt;/&lt;systemID&gt;/maps/&lt;mapID&gt;.xml into a full Map.
        /// </summary>
        public TALDANEX.Entities.MapEntities.Map GetMapFullByMapID(string mapID, string systemID)
        {
            XElement tMapElement = XElement.Load(Path.Combine(this.m_Connection.ServerUri, systemID, "maps", mapID + ".xml"));
            TALDANEX.Entities.MapEntities.Map tMap = Load(new TALDANEX.Entities.MapEntities.Map(), tMapElement);
            tMap.Scale = (double)tMapElement.Attribute("Scale");
            tMap.CoordinateSysID = (string)tMapElement.Attribute("CoordinateSysID");
            foreach (XElement tSheetElement in tMapElement.Elements())
            {
                if (tSheetElement.Name == "Sheet")
                {
                    tMap.Sheets.Add(Load(new Sheet(), tSheetElement));
                    continue;
                }
                SpatialSheet tSheet = Load(new SpatialSheet(), tSheetElement);
                foreach (XElement tEntryElement in tSheetElement.Elements("SheetEntry"))
                {
                    SheetEntry tEntry = Load(new SheetEntry(), tEntryElement);
                    tEntry.Visible = (bool)tEntryElement.Attribute("Visible");
                    tEntry.ByScale = (bool)tEntryElement.Attribute("ByScale");
                    tEntry.MinScale = (double)tEntryElement.Attribute("MinScale");
                    tEntry.MaxScale = (double)tEntryElement.Attribute("MaxScale");
                    XElement tStyleElement = tEntryElement.Element("Style");
                    tEntry.MapRuleGroup = new MapRuleGroup();
                    tEntry.MapRuleGroup.Style = new Style();
                    tEntry.MapRuleGroup.Style.LineColor = ColorTranslator.FromHtml((string)tStyleElement.Attribute("LineColor"));
                    tEntry.MapRuleGroup.Style.FillColor = ColorTranslator.FromHtml((string)tStyleElement.Attribute("FillColor"));
                    tEntry.MapRuleGroup.Style.LineWidth = (float)tStyleElement.Attribute("LineWidth");
                    tSheet.SheetEntries.Add(tEntry);
                }
                tMap.Sheets.Add(tSheet);
            }
            return tMap;
        }
        /// <summary>
        /// The WKT text of &lt;store&gt;/coordsys/&lt;coordSysID&gt;.wkt.
        /// </summary>
        public string QueryCoordSysData(string coordSysID)
        {
            return File.ReadAllText(Path.Combine(this.m_Connection.ServerUri, "coordsys", coordSysID + ".wkt"));
        }
        /// <summary>
        /// The features of a layer: &lt;store&gt;/&lt;systemID&gt;/features/&lt;layerID&gt;.wkt, one WKT
        /// geometry a line, in the layer's storage coordinate system.
        /// </summary>
        public List<Geometry> QueryFeatures(string layerID, string systemID)
        {
            WKTReader tReader = new WKTReader();
            List<Geometry> tFeatures = new List<Geometry>();
            foreach (string tLine in File.ReadAllLines(Path.Combine(this.m_Connection.ServerUri, systemID, "features", layerID + ".wkt")))
            {
                if (tLine.Trim().Length > 0)
                {
                    tFeatures.Add(tReader.Read(tLine));
                }
            }
            return tFeatures;
        }
        /// <summary>
        /// Stores a tile as &lt;store&gt;/&lt;systemID&gt;/blocks/&lt;modelID&gt;/&lt;level&gt;/&lt;row&gt;_&lt;col&gt;.png.
        /// </summary>
        public void SaveBlock(string modelID, int level, int row, int col, byte[] data, string systemID)
        {
            string tFolder = Path.Combine(this.m_Connection.ServerUri, systemID, "blocks", modelID, level.ToString());
            Directory.CreateDirectory(tFolder);
            File.WriteAllBytes(Path.Combine(tFolder, row + "_" + col + ".png"), data);
        }
        /// <summary>
        /// Takes ID as the ObjectID and NAME, SHEETORDER and SPATIALENTRYORDER, where present, as
        /// attributes; the orders are lists of IDs separated by spaces.
        /// </summary>
        private static T Load<T>(T entity, XElement element) where T : BaseEntity
        {
            entity.ObjectID = (string)element.Attribute("ID");
            if (element.Attribute("NAME") != null)
            {
                entity.SetAttrByName("NAME", (string)element.Attribute("NAME"));
            }
            foreach (string tOrder in new string[] { "SHEETORDER", "SPATIALENTRYORDER" })
            {
                if (element.Attribute(tOrder) != null)
                {
                    entity.SetAttrByName(tOrder, ((string)element.Attribute(tOrder)).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            return entity;
        }
    }
}
