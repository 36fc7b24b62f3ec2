using System;
using TALDANEX.Map.Rendering;

namespace TALDANEX.Frame
{
    /// <summary>
    /// The base of objects that offer extensions such as IRenderable2D.
    /// </summary>
    public class FrameObject
    {
        /// <summary>
        /// This object when it is of the given type, else null.
        /// </summary>
        public object GetExtension(Type type)
        {
            return type.IsInstanceOfType(this) ? this : null;
        }
    }
}

namespace TALDANEX.Frame.Extension
{
    public interface IRenderable2D
    {
        void Render(DrawArgs2D drawArgs);
    }
}
