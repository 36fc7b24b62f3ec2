/*
 * Two tile readers turn map content into PNG bytes, one block at a time. MapCatalogReader flattens
 * a catalog tree into a list of maps when it is constructed. Then, for every tile, it fetches each
 * map and that map's coordinate system from the server, wraps the map in a MapReader and draws it
 * onto the tile's one bitmap. VectorRasterizeReader draws a single sheet entry through a
 * VectorLayer. Both readers create a DrawArgs2D and a bitmap in each Read call, encode the bitmap
 * as PNG into memory, and dispose the Graphics and bitmap before returning the bytes.
 */
using TALDANEX.CoordSystem;
using TALDANEX.Entities.DataModel;
using TALDANEX.Entities.MapEntities;
using TALDANEX.Map.Layers;
using TALDANEX.Map.Rendering;
using TALDANEX.Server.Agent;
using TALDANEX.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TALDANEX.Entities.BaseEntityClass;
using TALDANEX.Frame;
using TALDANEX.Frame.Extension;

namespace TALDANEX.Build.RasterizeBuilder
{
    public class MapCatalogReader: IBlockReader
    {
        private DOMModel m_Dommodel;
        private MapCatalog m_MapCatalog;
        private DrawArgs2D m_DrawArgs2D;
        int m_CellSize;
        private Connection m_Connection;
        private ServerCallAgent m_ServerCallAgent;
        private CoordSystem.CoordSystem m_ViewCoordSys;
        /// <summary>
        /// Flat list of maps from the whole catalog tree, filled once by VisitMapCatalog in the
        /// constructor. Render uses only each item's ObjectID, to fetch the full map.
        /// </summary>
        private List<TALDANEX.Entities.MapEntities.Map> m_MapList = new List<TALDANEX.Entities.MapEntities.Map>();
        public MapCatalogReader(DOMModel dommodel, MapCatalog mapCatalog, Range range,CoordSystem.CoordSystem ViewCoordSys, Connection connection)
        {
            this.m_ViewCoordSys = ViewCoordSys;
            this.m_Dommodel = dommodel;
            this.m_MapCatalog = mapCatalog;
            this.m_Connection = connection;
            m_ServerCallAgent = new ServerCallAgent(m_Connection);
            VisitMapCatalog(m_MapCatalog);
        }
        public void Render(DrawArgs drawArgs)
        {
            for (int i = 0; i < m_MapList.Count; i++)
            {
                // The full map and its coordinate system text are fetched from the server on every
                // call, so each tile costs two server calls per map in the list.
                TALDANEX.Entities.MapEntities.Map aMap = m_ServerCallAgent.GetMapFullByMapID(m_MapList[i].ObjectID, m_Connection.SystemID);
                double tZLow = 0;
                double tZHigh = 0;
                string tdata = m_ServerCallAgent.QueryCoordSysData(aMap.CoordinateSysID);
                CoordSystem.CoordSystem tcoord = new CoordSystem.CoordSystem();
                tcoord.Data = tdata;
                // Transform receives copies of the model range corners by ref, so the shared
                // DOMModel range keeps its values.
                double tXLow = this.m_Dommodel.ModelRange.XLow;
                double tYLow = this.m_Dommodel.ModelRange.YLow;
                double tXHigh = this.m_Dommodel.ModelRange.XHigh;
                double tYHigh = this.m_Dommodel.ModelRange.YHigh;
                tcoord.Transform(ref tXLow, ref tYLow, ref tZLow, this.m_ViewCoordSys);
                tcoord.Transform(ref tXHigh, ref tYHigh, ref tZHigh, this.m_ViewCoordSys);
                // The map's own coordinate system, rebuilt from its Data string, becomes the
                // storage system for every sheet entry that MapReader creates.
                MapReader mapReader = new MapReader(this.m_Dommodel, aMap, tcoord, m_ViewCoordSys, m_Connection);
                // drawArgs must really be a DrawArgs2D, or this cast throws InvalidCastException.
                // All maps draw onto the same Graphics, so maps later in m_MapList paint over
                // earlier ones.
                mapReader._Render((TALDANEX.Map.Rendering.DrawArgs2D)drawArgs);
            }
        }
        /// <summary>
        /// The walk is depth-first, and child catalogs are added before the catalog's own maps.
        /// Example: a root holding map A and a child catalog holding map B yields [B, A], so A
        /// draws on top of B.
        /// </summary>
        private void VisitMapCatalog(MapCatalog mapCatalog)
        {
            for (int i = 0; i < mapCatalog.MapCatalogs.Count; i++)
            {
                VisitMapCatalog(mapCatalog.MapCatalogs[i]);
            }
            for (int j = 0; j < mapCatalog.Maps.Count; j++)
            {
                m_MapList.Add(mapCatalog.Maps[j]);
            }
        }
        #region 实现IBlockReader接口
        public byte[] Read(int level, int row, int col, Range range)
        {
            // Each tile gets a new DrawArgs2D, sized to the model's cell size in pixels and bound
            // to the view coordinate system.
            m_DrawArgs2D = new DrawArgs2D(Color.White, Angle.Zero, range, RenderableFlag.All, m_ViewCoordSys);
            m_DrawArgs2D.Height = m_Dommodel.CellSize;
            m_DrawArgs2D.Width = m_Dommodel.CellSize;
            // DisplayScale comes from the tile range's width against its pixel width. For a view
            // system that is neither geographic nor projected, this method leaves it unset.
            if (m_ViewCoordSys.CoordSystemType == CoordSystem.CoordSystemType.Geographic)
            {
                m_DrawArgs2D.DisplayScale = new TALDANEX.Math.Proportion().GetGeographicProportion(range.Width, m_Dommodel.CellSize);
            }
            if (m_ViewCoordSys.CoordSystemType == CoordSystem.CoordSystemType.Projected)
            {
                m_DrawArgs2D.DisplayScale = new TALDANEX.Math.Proportion().GetProjectProportion(range.Width, m_Dommodel.CellSize);
            }
            Bitmap bitmap = null;
            if (m_CellSize == 0)
            {
                bitmap = new Bitmap(m_Dommodel.CellSize, m_Dommodel.CellSize, PixelFormat.Format32bppArgb);
            }
            m_DrawArgs2D.Graphics = System.Drawing.Graphics.FromImage(bitmap);
            m_DrawArgs2D.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Render(m_DrawArgs2D);
            MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            // When this directory exists, every tile is also written there as a PNG named by the
            // catalog's NAME attribute, level, row and column, with colons in the name replaced by
            // underscores.
            if (Directory.Exists("e:\\cc"))
            {
                bitmap.Save("e:\\cc\\" + string.Format("{0}-{1}-{2}-{3}", m_MapCatalog.GetAttrByName("NAME").ToString().Replace(':', '_'), level, row, col) + ".png");
            }
            m_DrawArgs2D.Graphics.Dispose();
            bitmap.Dispose();
            return stream.ToArray();
        }
        #endregion
    }

    /// <summary>
    /// Draws one sheet entry as a vector layer. Inside MapReader only Render is used, drawing into
    /// the map's shared Graphics; Read draws the entry alone onto its own tile.
    /// </summary>
    public class VectorRasterizeReader : IBlockReader
    {
        private DOMModel m_DOMModel;
        private SheetEntry m_SheetEntry;
        private VectorLayer vectorLayer;
        private CoordSystem.CoordSystem m_StoragecoordSys;
        private DrawArgs2D m_DrawArgs2D;
        private CoordSystem.CoordSystem m_ViewCoordSys;
        private Connection m_Connection;
        public VectorRasterizeReader(DOMModel dommodel, SheetEntry sheetentry,CoordSystem.CoordSystem StoragecoordSys, CoordSystem.CoordSystem viewCoordSys,double mapscale, Connection connection)
        {
            this.m_DOMModel = dommodel;
            this.m_SheetEntry = sheetentry;
            this.m_StoragecoordSys = StoragecoordSys;
            this.m_ViewCoordSys = viewCoordSys;
            this.m_Connection = connection;
            // The layer works in the storage coordinate system. It reaches the server through a
            // new Connection built from the same ServerUri and is tagged with the caller's
            // SystemID.
            this.vectorLayer = new VectorLayer(StoragecoordSys);
            this.vectorLayer.SystemID = m_Connection.SystemID;
            this.vectorLayer.Service = new TALDANEX.Server.Agent.Connection(m_Connection.ServerUri);
            this.vectorLayer.Style = m_SheetEntry.MapRuleGroup.Style;
            // The layer's own scale check is turned off. When this reader sits inside MapReader,
            // MapReader.Render checks the entry's MinScale and MaxScale instead.
            this.vectorLayer.ByScale = false;
            this.vectorLayer.Visible = true;
            this.vectorLayer.ID = this.m_SheetEntry.ObjectID;
        }
        public void Render(DrawArgs2D  DrawArgs2D)
        {
            IRenderable2D re = this.vectorLayer.GetExtension(typeof(IRenderable2D)) as IRenderable2D;
            re.Render(DrawArgs2D);
        }
        #region 实现IBlockReader接口
        public byte[] Read(int level, int row, int col, Range range)
        {
            // Unlike the other readers, these draw arguments use the storage coordinate system,
            // and neither DisplayScale nor antialiasing is set.
            m_DrawArgs2D = new DrawArgs2D(Color.White, Angle.Zero, range, RenderableFlag.All, m_StoragecoordSys);
            m_DrawArgs2D.Height = m_DOMModel.CellSize;
            m_DrawArgs2D.Width = m_DOMModel.CellSize;
            Bitmap bitmap = new Bitmap(m_DOMModel.CellSize, m_DOMModel.CellSize, PixelFormat.Format32bppArgb);
            m_DrawArgs2D.Graphics = System.Drawing.Graphics.FromImage(bitmap);
            Render(m_DrawArgs2D);
            MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            if (Directory.Exists("e:\\cc"))
            {
                bitmap.Save("e:\\cc\\" + string.Format("{0}_{1}_{2}_{3}", m_SheetEntry.Name, level, row, col).Replace(':', '_') + ".png");
            }
            m_DrawArgs2D.Graphics.Dispose();
            bitmap.Dispose();
            return stream.ToArray();
        }
        #endregion
    }
}
