namespace TALDANEX.Types
{
    /// <summary>
    /// A rectangle in map units. The corners are fields so that they can be passed by ref.
    /// </summary>
    public class Range
    {
        public double XLow;
        public double YLow;
        public double XHigh;
        public double YHigh;

        public Range(double xLow, double yLow, double xHigh, double yHigh)
        {
            this.XLow = xLow;
            this.YLow = yLow;
            this.XHigh = xHigh;
            this.YHigh = yHigh;
        }
        public double Width
        {
            get { return this.XHigh - this.XLow; }
        }
        public double Height
        {
            get { return this.YHigh - this.YLow; }
        }
    }

    /// <summary>
    /// The rotation of a view. Tiles are drawn unrotated.
    /// </summary>
    public struct Angle
    {
        public static readonly Angle Zero = new Angle();
    }
}
