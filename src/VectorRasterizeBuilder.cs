/*
 * Rasterizes a single sheet entry into server blocks. Execute wires a VectorRasterizeReader for
 * the entry to a DOMBlockServerWriter and runs them through ModelBuilder over the given range.
 */
using System;
using TALDANEX.CoordSystem;
using TALDANEX.Entities.MapEntities;
using TALDANEX.Entities.DataModel;
using TALDANEX.Map.Rendering;
using TALDANEX.Server.Agent;
using TALDANEX.Types;

namespace TALDANEX.Build.RasterizeBuilder
{
    public class VectorRasterizeBuilder
    {
        private SheetEntry m_SheetEntry;
        private DOMModel m_dommodel;
        Range m_Range;
        IProgress m_Progress;
        string M_MapName;
        TALDANEX.CoordSystem.CoordSystem m_StorageCoordSys;
        CoordSystem.CoordSystem m_ViewCoordSys;
        double m_mapscale;
        private Connection m_Connection;

        public string MapName
        {
            set
            {
                M_MapName = value;
            }
        }
        public VectorRasterizeBuilder(SheetEntry sheetentry, DOMModel dommodel, Range range, IProgress progress,TALDANEX.CoordSystem.CoordSystem StorageCoordSys, CoordSystem.CoordSystem ViewCoordSys,double mapscale, Connection connection)
        {
            this.m_SheetEntry = sheetentry;
            this.m_dommodel = dommodel;
            // This overwrites the caller's DOMModel ID with the sheet entry's ObjectID, so the
            // written blocks are keyed by the entry.
            this.m_dommodel.ID = this.m_SheetEntry.ObjectID;
            this.m_Range = range;
            this.m_Progress = progress;
            this.m_StorageCoordSys = StorageCoordSys;
            this.m_ViewCoordSys = ViewCoordSys;
            this.m_mapscale = mapscale;
            this.m_Connection = connection;
        }
        public void Execute()
        {
            // Tiles from this reader are drawn in the storage coordinate system and without the
            // scale-window checks that MapReader applies.
            IBlockReader blockReader = new VectorRasterizeReader(m_dommodel, m_SheetEntry, m_StorageCoordSys, m_ViewCoordSys, m_mapscale, m_Connection);
            IBlockWriter blockWriter = new DOMBlockServerWriter(m_Connection, m_dommodel.ID, m_dommodel.CellSize);
            ModelBuilder modelbuilder = new ModelBuilder(m_dommodel, blockReader, blockWriter, m_Range, m_Progress);
            modelbuilder.Excute();

        }
    }
}
