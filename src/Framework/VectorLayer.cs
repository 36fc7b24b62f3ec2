/*
 * Draws the vector features of one layer into a tile canvas. Render loads the layer's features by
 * ID from the server on each call. Draw walks each geometry down to polygons, lines and points.
 * ToPixels converts their coordinates from the storage system into the view's system and then onto
 * the tile's pixels. The storage system is held for the layer's whole life, so its cached
 * transformation carries over between calls.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using NetTopologySuite.Geometries;
using TALDANEX.Frame;
using TALDANEX.Frame.Extension;
using TALDANEX.Map.Rendering;
using TALDANEX.Server.Agent;

namespace TALDANEX.Map.Layers
{
    /// <summary>
    /// Draws the features of one layer of the map server, stored in storageCoordSys, with a style.
    /// </summary>
    public class VectorLayer : FrameObject, IRenderable2D
    {
        private TALDANEX.CoordSystem.CoordSystem m_StorageCoordSys;

        public VectorLayer(TALDANEX.CoordSystem.CoordSystem storageCoordSys)
        {
            this.m_StorageCoordSys = storageCoordSys;
        }
        public string SystemID { get; set; }
        public Connection Service { get; set; }
        public Style Style { get; set; }
        public bool ByScale { get; set; }
        public bool Visible { get; set; }
        public string ID { get; set; }

        /// <summary>
        /// A vector layer is custom content: it draws only in the Custum priority pass.
        /// </summary>
        public void Render(DrawArgs2D drawArgs)
        {
            // Hidden layers, and every priority pass other than Custum, return before any feature
            // is loaded.
            if (!this.Visible || drawArgs.RenderPriority != RenderPriority.Custum)
            {
                return;
            }
            // Features are read afresh for each tile drawn; nothing is kept between calls.
            List<Geometry> tFeatures = new ServerCallAgent(this.Service).QueryFeatures(this.ID, this.SystemID);
            for (int i = 0; i < tFeatures.Count; i++)
            {
                this.Draw(tFeatures[i], drawArgs);
            }
        }
        private void Draw(Geometry geometry, DrawArgs2D drawArgs)
        {
            Graphics tGraphics = drawArgs.Graphics;
            // Multi-geometries are collections, so each part is drawn through the same cases; a
            // geometry of any other type is skipped.
            if (geometry is GeometryCollection)
            {
                for (int i = 0; i < geometry.NumGeometries; i++)
                {
                    this.Draw(geometry.GetGeometryN(i), drawArgs);
                }
            }
            else if (geometry is Polygon)
            {
                Polygon tPolygon = (Polygon)geometry;
                // Alternate (even-odd) filling makes the interior rings, added to the same path,
                // cut holes in the exterior ring.
                using (GraphicsPath tPath = new GraphicsPath(FillMode.Alternate))
                using (SolidBrush tBrush = new SolidBrush(this.Style.FillColor))
                using (Pen tPen = new Pen(this.Style.LineColor, this.Style.LineWidth))
                {
                    tPath.AddPolygon(this.ToPixels(tPolygon.ExteriorRing, drawArgs));
                    for (int i = 0; i < tPolygon.NumInteriorRings; i++)
                    {
                        tPath.AddPolygon(this.ToPixels(tPolygon.GetInteriorRingN(i), drawArgs));
                    }
                    // Filling before outlining keeps the outline fully visible over the fill.
                    tGraphics.FillPath(tBrush, tPath);
                    tGraphics.DrawPath(tPen, tPath);
                }
            }
            else if (geometry is LineString)
            {
                using (Pen tPen = new Pen(this.Style.LineColor, this.Style.LineWidth))
                {
                    tGraphics.DrawLines(tPen, this.ToPixels(geometry, drawArgs));
                }
            }
            else if (geometry is NetTopologySuite.Geometries.Point)
            {
                // A point becomes a 4 by 4 pixel disc centred on it, in the line colour.
                PointF tPoint = this.ToPixels(geometry, drawArgs)[0];
                using (SolidBrush tBrush = new SolidBrush(this.Style.LineColor))
                {
                    tGraphics.FillEllipse(tBrush, tPoint.X - 2, tPoint.Y - 2, 4, 4);
                }
            }
        }
        /// <summary>
        /// Converts the points from the storage coordinate system into the view's, then maps the
        /// view's Range onto its Width by Height pixels, y upwards.
        /// </summary>
        private PointF[] ToPixels(Geometry geometry, DrawArgs2D drawArgs)
        {
            Coordinate[] tCoordinates = geometry.Coordinates;
            PointF[] tPoints = new PointF[tCoordinates.Length];
            TALDANEX.Types.Range tRange = drawArgs.Range;
            for (int i = 0; i < tCoordinates.Length; i++)
            {
                double x = tCoordinates[i].X;
                double y = tCoordinates[i].Y;
                double z = 0;
                this.m_StorageCoordSys.Transform(ref x, ref y, ref z, drawArgs.CoordSystem);
                // Map x grows rightwards like pixel columns, but map y grows upwards, so rows are
                // counted down from YHigh; for Range (0,0)-(40,40) on 40 by 40 pixels, the point
                // (30, 5) lands at pixel (30, 35).
                tPoints[i] = new PointF((float)((x - tRange.XLow) / tRange.Width * drawArgs.Width), (float)((tRange.YHigh - y) / tRange.Height * drawArgs.Height));
            }
            return tPoints;
        }
    }
}
