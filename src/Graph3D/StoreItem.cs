/*
 * Holds one saved graph: its name, graph type, angle measurement, an optional date and three
 * Function expressions. Public fields and a parameterless constructor let XmlSerializer write and
 * read it. Description is computed from Type and Date and is kept out of the XML by XmlIgnore.
 */
using System;
using System.Xml.Serialization;
using xFunc.Maths;
using xFunc.Maths.Expressions;

namespace Graph3D
{
    public class StoreItem
    {
        #region Fields

        public AngleMeasurement Measurement;

        public FunctionType Type;

        /// <summary>
        /// A null date adds no date to Description. The full constructor never sets it, so it stays
        /// null there.
        /// </summary>
        public DateTime? Date = null;

        public Function ExpressionF;

        public Function ExpressionG;

        public Function ExpressionH;

        #endregion

        #region Constructors

        /// <summary>
        /// Needed by XmlSerializer, which creates an empty instance and then fills its public
        /// fields and properties.
        /// </summary>
        public StoreItem()
        {
            
        }

        /// <summary>
        /// Sets every stored value except Date.
        /// </summary>
        public StoreItem(string name, Function expF, Function expG, Function expH, FunctionType type, AngleMeasurement measurement)
        {
            this.Name = name;
            this.ExpressionF = expF;
            this.ExpressionG = expG;
            this.ExpressionH = expH;
            this.Type = type;
            this.Measurement = measurement;
        }

        #endregion

        #region Properties

        public string Name { get; set; }

        /// <summary>
        /// Recomputed on each read, so it always reflects the current Type and Date.
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get
            {
                var desc = string.Empty;
                // A Type with no matching case leaves desc empty, so only the date part, if
                // present, remains.
                switch (this.Type)
                {
                    case FunctionType.FuncFX:
                        desc = "Cartesian Graph - f(x)";
                        break;
                    case FunctionType.FuncFXY:
                        desc = "Cartesian Graph - f(x,y)";
                        break;
                    case FunctionType.Polar:
                        desc = "Polar Graph - r(θ)";
                        break;
                    case FunctionType.Sphere:
                        desc = "Spherical Graph - r(θ,φ)";
                        break;
                    case FunctionType.FuncUV:
                        desc = "Parametrical Graph (3D)";
                        break;
                    case FunctionType.Param2D:
                        desc = "Parametrical Graph (2D)";
                        break;
                    case FunctionType.Vector2D:
                        desc = "Vectorfield (2D) - F ⃗ (x,y)";
                        break;
                    case FunctionType.Vector3D:
                        desc = "Vectorfield (3D) - F ⃗ (x,y,z)";
                        break;
                    case FunctionType.Implicit3D:
                        desc = "Implicit Surface (3D) - F(x,y,z)";
                        break;
                }

                // The date is added after a spaced dash and formatted with ToShortDateString in
                // the current culture. For example, a polar graph gives "Polar Graph - r(θ)  -  "
                // followed by the short date.
                if (this.Date!= null)
                {
                    desc += "  -  " + this.Date?.ToShortDateString();
                }

                return desc;
            }
        }

        #endregion
    }
}
