using System.Collections.Generic;
using TALDANEX.Entities.DataModel;
using TALDANEX.Server.Agent;
using TALDANEX.Types;

namespace TALDANEX.Build.RasterizeBuilder
{
    /// <summary>
    /// Gives the PNG bytes of one tile of the pyramid.
    /// </summary>
    public interface IBlockReader
    {
        byte[] Read(int level, int row, int col, Range range);
    }

    /// <summary>
    /// Stores the bytes of one tile of the pyramid.
    /// </summary>
    public interface IBlockWriter
    {
        void Write(int level, int row, int col, byte[] data);
    }

    /// <summary>
    /// Told after each tile how many of all the tiles are done. The caller hands it in.
    /// </summary>
    public interface IProgress
    {
        void SetProgress(int finished, int total);
    }

    /// <summary>
    /// Builds a tile pyramid: level L cuts the model range into 2^L by 2^L tiles, row 0 at the
    /// top and col 0 at the left. Every tile that overlaps the build range is read and written.
    /// </summary>
    public class ModelBuilder
    {
        private DOMModel m_DOMModel;
        private IBlockReader m_Reader;
        private IBlockWriter m_Writer;
        private Range m_Range;
        private IProgress m_Progress;

        public ModelBuilder(DOMModel dommodel, IBlockReader reader, IBlockWriter writer, Range range, IProgress progress)
        {
            this.m_DOMModel = dommodel;
            this.m_Reader = reader;
            this.m_Writer = writer;
            this.m_Range = range;
            this.m_Progress = progress;
        }
        public void Excute()
        {
            // The model range is copied once: a reader may write into DOMModel.ModelRange.
            Range tModelRange = new Range(this.m_DOMModel.ModelRange.XLow, this.m_DOMModel.ModelRange.YLow, this.m_DOMModel.ModelRange.XHigh, this.m_DOMModel.ModelRange.YHigh);
            List<int[]> tTiles = new List<int[]>();
            List<Range> tRanges = new List<Range>();
            for (int level = 0; level < this.m_DOMModel.LevelCount; level++)
            {
                int tCount = 1 << level;
                double tWidth = tModelRange.Width / tCount;
                double tHeight = tModelRange.Height / tCount;
                for (int row = 0; row < tCount; row++)
                {
                    for (int col = 0; col < tCount; col++)
                    {
                        Range tTile = new Range(tModelRange.XLow + col * tWidth, tModelRange.YHigh - (row + 1) * tHeight, tModelRange.XLow + (col + 1) * tWidth, tModelRange.YHigh - row * tHeight);
                        if (tTile.XLow < this.m_Range.XHigh && tTile.XHigh > this.m_Range.XLow && tTile.YLow < this.m_Range.YHigh && tTile.YHigh > this.m_Range.YLow)
                        {
                            tTiles.Add(new int[] { level, row, col });
                            tRanges.Add(tTile);
                        }
                    }
                }
            }
            for (int i = 0; i < tTiles.Count; i++)
            {
                int[] tTile = tTiles[i];
                this.m_Writer.Write(tTile[0], tTile[1], tTile[2], this.m_Reader.Read(tTile[0], tTile[1], tTile[2], tRanges[i]));
                this.m_Progress.SetProgress(i + 1, tTiles.Count);
            }
        }
    }

    /// <summary>
    /// Stores each tile on the map server under the model's ID.
    /// </summary>
    public class DOMBlockServerWriter : IBlockWriter
    {
        private Connection m_Connection;
        private string m_ModelID;
        private int m_CellSize;

        public DOMBlockServerWriter(Connection connection, string modelID, int cellSize)
        {
            this.m_Connection = connection;
            this.m_ModelID = modelID;
            this.m_CellSize = cellSize;
        }
        public void Write(int level, int row, int col, byte[] data)
        {
            new ServerCallAgent(this.m_Connection).SaveBlock(this.m_ModelID, level, row, col, data, this.m_Connection.SystemID);
        }
    }
}
