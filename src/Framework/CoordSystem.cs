using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace TALDANEX.CoordSystem
{
    public enum CoordSystemType
    {
        Geographic,
        Projected
    }

    /// <summary>
    /// A coordinate system given by its WKT text, parsed with ProjNET.
    /// </summary>
    public class CoordSystem
    {
        private string m_Data;
        private ProjNet.CoordinateSystems.CoordinateSystem m_System;
        private ProjNet.CoordinateSystems.CoordinateSystem m_TargetSystem;
        private ICoordinateTransformation m_Transformation;

        public string Data
        {
            get { return this.m_Data; }
            set
            {
                this.m_Data = value;
                this.m_System = new CoordinateSystemFactory().CreateFromWkt(value);
                this.m_TargetSystem = null;
            }
        }
        public CoordSystemType CoordSystemType
        {
            get { return this.m_System is GeographicCoordinateSystem ? CoordSystemType.Geographic : CoordSystemType.Projected; }
        }
        /// <summary>
        /// Converts a point from this system into target. With the same Data the point stays.
        /// </summary>
        public void Transform(ref double x, ref double y, ref double z, CoordSystem target)
        {
            if (this.m_Data == target.m_Data)
            {
                return;
            }
            // A layer converts every point of a tile into the same target: the transformation is
            // made once for it.
            if (this.m_TargetSystem != target.m_System)
            {
                this.m_Transformation = new CoordinateTransformationFactory().CreateFromCoordinateSystems(this.m_System, target.m_System);
                this.m_TargetSystem = target.m_System;
            }
            this.m_Transformation.MathTransform.Transform(ref x, ref y, ref z);
        }
    }
}
