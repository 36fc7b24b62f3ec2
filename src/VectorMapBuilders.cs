/*
 * Two builders set up and run a tiling job that rasterizes vector map content into blocks written
 * to the server. VectorMapCatalogBuilder reads from a whole catalog through MapCatalogReader;
 * VectorMapBuilder reads from a single map through MapReader. Each Execute pairs its reader with a
 * DOMBlockServerWriter for the model's ID and cell size. It then hands both, with the range and
 * progress sink, to ModelBuilder.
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
    public class VectorMapCatalogBuilder
    {
        private MapCatalog m_MapCatalog;
        private DOMModel m_Dommodel;
        Range m_Range;
        IProgress m_IProgress;
        string M_MapName;
        TALDANEX.CoordSystem.CoordSystem m_ViewCoordSys;
        private Connection m_Connection;

        public string MapName
        {
            set
            {
                M_MapName = value;
            }
        }
        public VectorMapCatalogBuilder(MapCatalog mapCatalog, DOMModel dommodel, Range range, IProgress iprogress,TALDANEX.CoordSystem.CoordSystem ViewcoordSys, Connection connection)
        {
            this.m_MapCatalog = mapCatalog;
            this.m_Dommodel = dommodel;
            this.m_Range = range;
            this.m_IProgress = iprogress;
            this.m_ViewCoordSys = ViewcoordSys;
            this.m_Connection = connection;
        }
        public void Execute()
        {
            // The catalog builder keeps the DOMModel ID it was given, so blocks are written under
            // that ID.
            IBlockReader blockReader = new MapCatalogReader(m_Dommodel, m_MapCatalog, m_Range, m_ViewCoordSys, m_Connection);
            IBlockWriter blockWriter = new DOMBlockServerWriter(m_Connection, m_Dommodel.ID, m_Dommodel.CellSize);
            ModelBuilder modelbuilder = new ModelBuilder(m_Dommodel, blockReader, blockWriter, m_Range, m_IProgress);
            modelbuilder.Excute();

        }
    }

    public class VectorMapBuilder
    {
        private TALDANEX.Entities.MapEntities.Map m_Map;
        private DOMModel m_Dommodel;
        Range m_Range;
        IProgress m_IProgress;
        string M_MapName;
        CoordSystem.CoordSystem m_StoreageCoordSys;
        TALDANEX.CoordSystem.CoordSystem m_ViewCoordSys;
        private Connection m_Connection;
        public string MapName
        {
            set
            {
                M_MapName = value;
            }
        }
        public VectorMapBuilder(TALDANEX.Entities.MapEntities.Map map, DOMModel dommodel, Range range, IProgress iprogress,TALDANEX.CoordSystem.CoordSystem StoreageCoordSys,TALDANEX.CoordSystem.CoordSystem viewCoordSys, Connection connection)
        {
            this.m_Map = map;
            this.m_Dommodel = dommodel;
            // This changes the caller's DOMModel: its ID becomes the map's ObjectID, which Execute
            // then passes to the block writer as the target.
            this.m_Dommodel.ID = this.m_Map.ObjectID;
            this.m_Range = range;
            this.m_IProgress = iprogress;
            this.m_StoreageCoordSys = StoreageCoordSys;
            this.m_ViewCoordSys = viewCoordSys;
            this.m_Connection = connection;
        }
        public void Execute()
        {
            // MapReader's DOMModel constructor is used here, so tiles take the model's cell size.
            IBlockReader mapReader = new MapReader(m_Dommodel, m_Map, m_StoreageCoordSys, m_ViewCoordSys, m_Connection);
            IBlockWriter blockWriter = new DOMBlockServerWriter(m_Connection, m_Dommodel.ID, m_Dommodel.CellSize);
            ModelBuilder modelbuilder = new ModelBuilder(m_Dommodel, mapReader, blockWriter, m_Range, m_IProgress);
            modelbuilder.Excute();

        }
    }
}
