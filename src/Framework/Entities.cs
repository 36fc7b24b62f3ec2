using System.Collections.Generic;
using TALDANEX.Entities.BaseEntityClass;
using TALDANEX.Map.Rendering;
using TALDANEX.Types;

namespace TALDANEX.Entities.BaseEntityClass
{
    /// <summary>
    /// The base of all entities: an object ID and a table of named attributes.
    /// </summary>
    public class BaseEntity
    {
        private Dictionary<string, object> m_Attributes = new Dictionary<string, object>();

        public string ObjectID { get; set; }
        public string Name
        {
            get { return (string)this.GetAttrByName("NAME"); }
        }
        /// <summary>
        /// The attribute's value, or null when the entity does not have it.
        /// </summary>
        public object GetAttrByName(string name)
        {
            object tValue;
            return this.m_Attributes.TryGetValue(name, out tValue) ? tValue : null;
        }
        public void SetAttrByName(string name, object value)
        {
            this.m_Attributes[name] = value;
        }
    }
}

namespace TALDANEX.Entities.DataModel
{
    /// <summary>
    /// A tile pyramid: level L cuts ModelRange into 2^L by 2^L tiles of CellSize pixels.
    /// </summary>
    public class DOMModel
    {
        public string ID { get; set; }
        public int CellSize { get; set; }
        public Range ModelRange { get; set; }
        public int LevelCount { get; set; }
    }
}

namespace TALDANEX.Entities.MapEntities
{
    public class Map : BaseEntity
    {
        public double Scale { get; set; }
        public string CoordinateSysID { get; set; }
        public List<Sheet> Sheets { get; } = new List<Sheet>();
    }

    public class Sheet : BaseEntity
    {
    }

    public class SpatialSheet : Sheet
    {
        public List<SheetEntry> SheetEntries { get; } = new List<SheetEntry>();
    }

    /// <summary>
    /// One vector layer of a spatial sheet, drawn with its rule group's style.
    /// </summary>
    public class SheetEntry : BaseEntity
    {
        public bool Visible { get; set; }
        public bool ByScale { get; set; }
        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        public MapRuleGroup MapRuleGroup { get; set; }
    }

    public class MapRuleGroup : BaseEntity
    {
        public Style Style { get; set; }
    }

    public class MapCatalog : BaseEntity
    {
        public List<MapCatalog> MapCatalogs { get; } = new List<MapCatalog>();
        public List<Map> Maps { get; } = new List<Map>();
    }
}
