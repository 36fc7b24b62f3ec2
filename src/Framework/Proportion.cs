namespace TALDANEX.Math
{
    /// <summary>
    /// Scale denominators of a tile drawn at 96 dpi.
    /// </summary>
    public class Proportion
    {
        private const double EarthRadius = 6378137;
        private const double MetresPerPixel = 0.0254 / 96;

        /// <summary>
        /// The scale of a tile pixels wide that shows width degrees, measured on the equator.
        /// </summary>
        public double GetGeographicProportion(double width, int pixels)
        {
            return this.GetProjectProportion(width * System.Math.PI / 180 * EarthRadius, pixels);
        }
        /// <summary>
        /// The scale of a tile pixels wide that shows width metres.
        /// </summary>
        public double GetProjectProportion(double width, int pixels)
        {
            return width / (pixels * MetresPerPixel);
        }
    }
}
