/*
 * Draws one map as layers of its spatial sheet entries. It works either as a standalone tile
 * reader or as a helper that draws into another reader's Graphics. The constructor walks the map's
 * sheets and their entries once, following the optional SHEETORDER and SPATIALENTRYORDER
 * attributes, and stores one VectorRasterizeReader per entry in m_LayerList. _Render runs Render
 * four times with different RenderPriority values. Render skips entries that are hidden or outside
 * their scale window and passes drawing on to each entry's reader. Read creates the bitmap and
 * DrawArgs2D for one tile and returns the tile as PNG bytes.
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
using TALDANEX.Entities.BaseEntityClass;
using TALDANEX.Frame;
using TALDANEX.Math;
using TALDANEX.Frame.Extension;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace TALDANEX.Build.RasterizeBuilder
{
    public class MapReader : IBlockReader
    {
        //地图配置的过滤参数
        private string m_SystemID;
        private string m_ServerUri;
        private TALDANEX.Entities.DataModel.DOMModel m_DomModel;
        private TALDANEX.Entities.MapEntities.Map m_Map;
        private TALDANEX.CoordSystem.CoordSystem m_StorageCoordSystem;
        private TALDANEX.CoordSystem.CoordSystem m_ViewCoordSystem;

        /// <summary>
        /// Holds one item per sheet entry, in drawing order: items added earlier are drawn first
        /// and end up underneath later ones.
        /// </summary>
        private List<LayerItem> m_LayerList = new List<LayerItem>();

        //额外的参数
        private DrawArgs2D m_DrawArgs2D;
        int m_CellSize;
        private Connection m_Connection;

        /// <summary>
        /// Constructor for builds driven by a DOMModel. m_CellSize stays 0, which tells Read to use
        /// the model's cell size.
        /// </summary>
        public MapReader(DOMModel dommodel, TALDANEX.Entities.MapEntities.Map map, TALDANEX.CoordSystem.CoordSystem StoragecoordSys, TALDANEX.CoordSystem.CoordSystem viewcoordSys, Connection connection)
        {
            this.m_DomModel = dommodel;
            this.m_Map = map;
            this.m_StorageCoordSystem = StoragecoordSys;
            this.m_ViewCoordSystem = viewcoordSys;
            this.m_Connection = connection;
            VisitMap();
        }
        /// <summary>
        /// Constructor without a DOMModel. m_DomModel stays null, and the given CellSize sets the
        /// tile size in Read.
        /// </summary>
        public MapReader(int CellSize, TALDANEX.Entities.MapEntities.Map map, TALDANEX.CoordSystem.CoordSystem StoragecoordSys, TALDANEX.CoordSystem.CoordSystem viewcoordSys, Connection connection)
        {
            this.m_CellSize = CellSize;
            this.m_Map = map;
            this.m_StorageCoordSystem = StoragecoordSys;
            this.m_ViewCoordSystem = viewcoordSys;
            this.m_Connection = connection;
            VisitMap();
        }


        //访问Map
        #region VisitMap 访问Map
        private void VisitMap()
        {
            VisitSheets();
        }
        //访问Sheet(s)
        private void VisitSheets()
        {

            // SHEETORDER lists sheet IDs. When it is set, sheets not listed are dropped and their
            // slots stay null at the end of the array. When it is absent, every sheet is used in
            // stored order. Like SPATIALENTRYORDER, it can be DBNull when it was never set.
            string[] tSheetOrder = this.m_Map.GetAttrByName("SHEETORDER") as string[];

            // The as cast yields null for DBNull or for any value that is not a string array, and
            // null falls through to stored order.
            if (tSheetOrder != null)
            {
                Sheet[] tSheets = new Sheet[this.m_Map.Sheets.Count];
                for (int i = 0; i < this.m_Map.Sheets.Count; i++)
                {
                    tSheets[i] = this.m_Map.Sheets[i];
                }
                int tOrderedCount = 0;
                Sheet[] tSheets2 = new Sheet[this.m_Map.Sheets.Count];
                // Matching copies sheets into tSheets2 in the order of the ID list. IDs that match
                // no sheet are skipped.
                for (int j = 0; j < tSheetOrder.Length; j++)
                {
                    for (int k = 0; k < tSheets.Length; k++)
                    {
                        if (tSheets[k].ObjectID != tSheetOrder[j])
                        {
                            continue;
                        }
                        tSheets2[tOrderedCount] = tSheets[k];
                        tOrderedCount++;

                    }
                }
                // The ordered sheets are visited from last to first. Example: SHEETORDER {S2, S1}
                // over sheets [S1, S2, S3] gives [S2, S1, null]. S1's entries are added first and
                // S2's after, so S2 draws on top, and S3 is left out.
                for (int i = tSheets2.Length - 1; i >= 0; i--)
                {
                    if (tSheets2[i] == null)
                    {
                        continue;
                    }
                    // Only SpatialSheet instances contribute layers; both branches pass over other
                    // sheet kinds.
                    if (tSheets2[i] is SpatialSheet)
                    {
                        SpatialSheet tsheet = (SpatialSheet)tSheets2[i];
                        VisitSpatialSheet(tsheet);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.m_Map.Sheets.Count; i++)
                {
                    if (this.m_Map.Sheets[i] is SpatialSheet)
                    {
                        SpatialSheet tsheet = (SpatialSheet)this.m_Map.Sheets[i];
                        VisitSpatialSheet(tsheet);
                    }
                }
            }
        }
        //访问SpatialSheet
        private void VisitSpatialSheet(SpatialSheet spatialSheet)
        {

            string[] tEntryOrder;
            object tEntryOrderValue = spatialSheet.GetAttrByName("SPATIALENTRYORDER");
            // Both DBNull and null mean no order. Any other value must be a string array, or the
            // cast below throws InvalidCastException.
            if (tEntryOrderValue != DBNull.Value && tEntryOrderValue != null)
            {
                tEntryOrder = (string[])tEntryOrderValue;
            }
            else
            {
                tEntryOrder = null;
            }
            SheetEntry[] tSheetEntry = new SheetEntry[spatialSheet.SheetEntries.Count];
            for (int i = 0; i < spatialSheet.SheetEntries.Count; i++)
            {
                tSheetEntry[i] = spatialSheet.SheetEntries[i];
            }
            SheetEntry[] tSheetEntry2 = new SheetEntry[spatialSheet.SheetEntries.Count];
            if (tEntryOrder != null)
            {
                int tOrderedCount = 0;
                for (int j = 0; j < tEntryOrder.Length; j++)
                {
                    for (int k = 0; k < tSheetEntry.Length; k++)
                    {
                        if (tSheetEntry[k].ObjectID != tEntryOrder[j])
                        {
                            continue;
                        }
                        tSheetEntry2[tOrderedCount] = tSheetEntry[k];
                        tOrderedCount++;

                    }
                }
                // As with sheets, listed entries are added from last to first. The first ID in
                // SPATIALENTRYORDER is therefore drawn last, on top, and unlisted entries get no
                // layer.
                for (int i = tSheetEntry2.Length - 1; i >= 0; i--)
                {
                    SheetEntry tsheetEntry = tSheetEntry2[i];

                    if (tsheetEntry == null)
                    {
                        continue;
                    }
                    // Each entry's reader shares this map's model, storage and view systems and
                    // connection. From here only its Render is used.
                    VectorRasterizeReader tEntryReader = new VectorRasterizeReader(m_DomModel, tsheetEntry, m_StorageCoordSystem, this.m_ViewCoordSystem, m_Map.Scale, this.m_Connection);
                    m_LayerList.Add(new LayerItem(tEntryReader, tsheetEntry));


                }
            }
            else
            {
                // Without an order, entries go in stored order, so the last entry draws on top.
                for (int i = 0; i < spatialSheet.SheetEntries.Count; i++)
                {

                    SheetEntry tsheetEntry = spatialSheet.SheetEntries[i];
                    VectorRasterizeReader tEntryReader = new VectorRasterizeReader(m_DomModel, tsheetEntry, m_StorageCoordSystem, this.m_ViewCoordSystem, m_Map.Scale, this.m_Connection);
                    m_LayerList.Add(new LayerItem(tEntryReader, tsheetEntry));
                }
            }
        }
        #endregion VisitMap end.

        #region _Render 按优先级输出
        /// <summary>
        /// Every layer is walked four times, once per priority from Subsurface to Custum. Whatever
        /// a layer draws in an earlier pass lies under what it draws in a later one. drawArgs keeps
        /// RenderPriority Custum afterwards.
        /// </summary>
        public void _Render(DrawArgs2D drawArgs)
        {
            drawArgs.RenderPriority = RenderPriority.Subsurface;
            Render(drawArgs);
            drawArgs.RenderPriority = RenderPriority.Ocean;
            Render(drawArgs);
            drawArgs.RenderPriority = RenderPriority.Terrain;
            Render(drawArgs);
            drawArgs.RenderPriority = RenderPriority.Custum;
            Render(drawArgs);
        }

        #endregion

        #region Render
        public void Render(DrawArgs2D drawArgs)
        {
            for (int i = 0; i < m_LayerList.Count; i++)
            {

                LayerItem tLayerItem = m_LayerList[i];
                if (!tLayerItem.entry.Visible)
                {
                    continue;
                }
                // Entries with ByScale are drawn only when DisplayScale lies between MinScale and
                // MaxScale, each divided by the map's scale. Example: MinScale 10000, MaxScale
                // 50000 and map Scale 10000 give [1, 5]; DisplayScale 3 draws, and 6 is skipped.
                if (tLayerItem.entry.ByScale)
                {
                    if (tLayerItem.entry.MaxScale / m_Map.Scale < drawArgs.DisplayScale ||
                        tLayerItem.entry.MinScale / m_Map.Scale > drawArgs.DisplayScale)
                    {
                        continue;
                    }
                }
                tLayerItem.reader.Render(drawArgs);
            }
        }
        #endregion

        #region IBlockReader Members
        public byte[] Read(int level, int row, int col, Range range)
        {
            // The model's cell size wins when a model is present; otherwise the size given to the
            // second constructor is used.
            int tCellSize = m_DomModel != null ? m_DomModel.CellSize : m_CellSize;
            m_DrawArgs2D = new DrawArgs2D(Color.White, Angle.Zero, range, RenderableFlag.All, m_ViewCoordSystem);
            m_DrawArgs2D.Height = tCellSize;
            m_DrawArgs2D.Width = tCellSize;
            // Same DisplayScale rule as the catalog reader: the range width against tCellSize
            // pixels, for geographic or projected views only.
            if (m_ViewCoordSystem.CoordSystemType == CoordSystem.CoordSystemType.Geographic)
            {
                m_DrawArgs2D.DisplayScale = new Proportion().GetGeographicProportion(range.Width, tCellSize);
            }
            if (m_ViewCoordSystem.CoordSystemType == CoordSystem.CoordSystemType.Projected)
            {
                m_DrawArgs2D.DisplayScale = new Proportion().GetProjectProportion(range.Width, tCellSize);
            }

            //测试输入时要求输出格式，但又没有给出输出模型
            Bitmap bitmap = null;
            // The two checks match the two constructors. No model means the size came from the
            // cell-size constructor, and m_CellSize 0 means the DOMModel constructor was used.
            if (m_DomModel == null)
            {
                bitmap = new Bitmap(m_CellSize, m_CellSize, PixelFormat.Format32bppArgb);
            }
            if (m_CellSize == 0)
            {
                bitmap = new Bitmap(m_DomModel.CellSize, m_DomModel.CellSize, PixelFormat.Format32bppArgb);
            }
            m_DrawArgs2D.Graphics = System.Drawing.Graphics.FromImage(bitmap);
            m_DrawArgs2D.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // _Render is called rather than Render, so the tile gets all four priority passes.
            _Render(m_DrawArgs2D);
            MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            if (Directory.Exists("e:\\cc"))
            {
                // When the directory exists, the tile is also saved there, named by map name,
                // level, row and column.
                bitmap.Save("e:\\cc\\" + string.Format("{0}-{1}-{2}-{3}", m_Map.Name.Replace(':', '_'), level, row, col) + ".png");
            }
            m_DrawArgs2D.Graphics.Dispose();
            bitmap.Dispose();
            return stream.ToArray();
        }
        #endregion
        #region 类-本地读图

        /// <summary>
        /// Pairs an entry's reader with the entry itself. Render reads the entry's Visible,
        /// ByScale, MinScale and MaxScale before drawing.
        /// </summary>
        class LayerItem
        {
            public VectorRasterizeReader reader;
            public SheetEntry entry = null;
            public LayerItem(VectorRasterizeReader r, SheetEntry e)
            {
                reader = r;
                entry = e;
            }
        }
        #endregion
    }
}
