using System.Drawing;
using TALDANEX.Types;

namespace TALDANEX.Map.Rendering
{
    public enum RenderableFlag
    {
        All
    }

    public enum RenderPriority
    {
        Subsurface,
        Ocean,
        Terrain,
        Custum
    }

    public class DrawArgs
    {
    }

    /// <summary>
    /// What a 2D layer needs to draw into one tile: the canvas, the range it shows and its
    /// coordinate system.
    /// </summary>
    public class DrawArgs2D : DrawArgs
    {
        private Color m_BackColor;
        private Graphics m_Graphics;

        public DrawArgs2D(Color backColor, Angle angle, Range range, RenderableFlag renderableFlag, CoordSystem.CoordSystem coordSystem)
        {
            this.m_BackColor = backColor;
            this.Range = range;
            this.CoordSystem = coordSystem;
            this.RenderPriority = RenderPriority.Custum;
        }
        public Range Range { get; private set; }
        public CoordSystem.CoordSystem CoordSystem { get; private set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double DisplayScale { get; set; }
        public RenderPriority RenderPriority { get; set; }
        /// <summary>
        /// Setting the canvas clears it to the background colour.
        /// </summary>
        public Graphics Graphics
        {
            get { return this.m_Graphics; }
            set
            {
                this.m_Graphics = value;
                this.m_Graphics.Clear(this.m_BackColor);
            }
        }
    }

    public class Style
    {
        public Color LineColor { get; set; }
        public Color FillColor { get; set; }
        public float LineWidth { get; set; }
    }
}
