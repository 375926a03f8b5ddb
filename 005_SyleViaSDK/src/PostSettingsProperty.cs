/*
 * Wraps one XML settings element and exposes it through the INamedProperty family of interfaces,
 * so user-defined postprocessor parameters can be read by name. Child wrappers are made on demand
 * by FindChild and GetNextChild, each holding its element and the wrapper that produced it. Only
 * direct child elements named Group or Parameter count as children. Typed reads take the text of a
 * Value child marked Default="True", or else the element's own text, and convert it by the
 * element's Type attribute. The Str, Int, Flt and Bol facets return this object and look up a
 * named node through NamedPropIterator.FindNode.
 */
using System.Xml.Linq;
using GeneralUtils.STDefLib;

namespace SyleVia.SDK
{
    // Refers to an XElement node of postprocessor interface DLL settings XML representation 
    // Used to access settings and user defined parameters defined in XML file
    internal class PostSettingsProperty : INamedProperty, INamedPropertyIndexer, IArrayNamedPropertyIndexer, IFloatNamedPropertyIndexer, IIntegerNamedPropertyIndexer, IBooleanNamedPropertyIndexer, IStringNamedPropertyIndexer
    {
        /// <summary>
        /// The element this wrapper reads. Every value and child lookup goes back to it, so nothing
        /// is cached between calls.
        /// </summary>
        private XElement fXnd;
        /// <summary>
        /// The wrapper that created this one; null for a root made by Create without a parent.
        /// </summary>
        private PostSettingsProperty fParent;

        public PostSettingsProperty(XElement xnd, PostSettingsProperty Parent)
        {
            fXnd = xnd;
            fParent = Parent;
        }

        /// <summary>
        /// Each call builds a new wrapper, so two lookups of the same parameter give different
        /// objects over the same element.
        /// </summary>
        public static INamedProperty Create(XElement xnd, PostSettingsProperty Parent = null)
        {
            return new PostSettingsProperty(xnd, Parent);
        }

        /// <summary>
        /// Checks only direct children, not deeper levels, and returns the first Group or Parameter
        /// whose ID matches Name by STDef.SameText. It returns null when nothing matches. The
        /// result's Parent is this wrapper.
        /// </summary>
        public INamedProperty FindChild(string Name)
        {
            INamedProperty result = null;
            foreach(XElement xnd in fXnd.Elements())
            {
                if(STDef.SameText(xnd.Name.LocalName, "Group") || STDef.SameText(xnd.Name.LocalName, "Parameter"))
                {
                    XAttribute attr = xnd.Attribute("ID");
                    if (attr != null)
                    {
                        if (STDef.SameText(attr.Value, Name))
                        {
                            result = Create(xnd, this);
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Enumerates children one at a time: pass null to get the first, then pass each result
        /// back to get the next, until null. Example: children Group A, a comment, Parameter B
        /// gives A, then B, then null.
        /// </summary>
        public INamedProperty GetNextChild(INamedProperty ChildParam)
        {
            INamedProperty result = null;

            XNode nd = null;
            // A ChildParam that is not a PostSettingsProperty leaves nd null, so the walk ends at
            // once and null is returned.
            if (ChildParam == null)
                nd = fXnd.FirstNode;
            else if (ChildParam is PostSettingsProperty)
                nd = (ChildParam as PostSettingsProperty).fXnd.NextNode;

            // Walks sibling nodes and skips text, comments and elements with other names until a
            // Group or Parameter element is found.
            while (nd != null)
            {
                if (nd.NodeType == System.Xml.XmlNodeType.Element)
                {
                    XElement xnd = (XElement)nd;
                    if (STDef.SameText(xnd.Name.LocalName, "Group") || STDef.SameText(xnd.Name.LocalName, "Parameter"))
                    {
                        result = Create(xnd, this);
                        break;
                    }
                }

                nd = nd.NextNode;
            }

            return result;
        }

        public INamedProperty Parent
        {
            get { return fParent; }
        }

        /// <summary>
        /// Prefers the ID attribute. An element without one, such as a root UserDefinedParameters
        /// element, reports its tag name instead.
        /// </summary>
        public string Name
        {
            get
            {
                string s = "";
                XAttribute attr = fXnd.Attribute("ID");
                if (attr != null)
                    s = attr.Value;
                else
                    s = fXnd.Name.LocalName;
                return s;
            }
        }

        /// <summary>
        /// Lower-cased here, so SimpleType can match "Integer", "INTEGER" and "integer" alike.
        /// </summary>
        private string ParamType
        {
            get
            {
                string s = "";
                XAttribute attr = fXnd.Attribute("Type");
                if (attr != null)
                    s = attr.Value.ToLower();
                return s;
            }
        }

        /// <summary>
        /// True as soon as one Value child exists.
        /// </summary>
        private bool IsEnumerated
        {
            get
            {
                bool result = false;
                foreach (XElement xValue in fXnd.Elements())
                {
                    if (STDef.SameText(xValue.Name.LocalName, "Value"))
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Filename and foldername are read as strings. A missing or unrecognised Type falls to
        /// ptComplexType, which makes the typed getters return their defaults.
        /// </summary>
        public NamedParamType SimpleType
        {
            get
            {
                switch (ParamType)
                {
                    case "complex": return NamedParamType.ptComplexType;
                    case "double":  return NamedParamType.ptDouble;
                    case "integer": return NamedParamType.ptInteger;
                    case "boolean": return NamedParamType.ptBoolean;
                    case "string":  return NamedParamType.ptString;
                    case "filename": return NamedParamType.ptString;
                    case "foldername": return NamedParamType.ptString; 
                    default: return NamedParamType.ptComplexType;
                }              
            }
        }

        /// <summary>
        /// Example: &lt;Parameter Type="Integer"&gt;5&lt;/Parameter&gt; has no Value children, so s
        /// stays null and the element text "5" is returned.
        /// </summary>
        public string ValueAsString
        {
            get
            {
                string s = null;
                foreach (XElement xnd in fXnd.Elements())
                {
                    if (STDef.SameText(xnd.Name.LocalName, "Value"))
                    {
                        // Once any Value child is seen, s is no longer null. If none is marked
                        // Default="True", the result is an empty string and the element text is
                        // not used.
                        s = "";
                        XAttribute attr = xnd.Attribute("Default");
                        if (attr != null)
                        {
                            if (STDef.SameText(attr.Value, "True"))
                            {
                                s = xnd.Value;
                                break;
                            }
                        }                            
                    }
                }
                // XElement.Value joins the text of all descendants. That is why this fallback is
                // used only for simple types.
                if(s == null)
                {
                    switch(this.SimpleType)
                    {
                        case NamedParamType.ptInteger:
                        case NamedParamType.ptFloat:
                        case NamedParamType.ptDouble:
                        case NamedParamType.ptBoolean:
                        case NamedParamType.ptString:
                            s = fXnd.Value;
                            break;
                        default:
                            s = "";
                            break;
                    } 
                }
                return s;
            }
            set
            {
            }
        }

        public double ValueAsDouble
        {
            get
            {
                double d = 0;
                switch (this.SimpleType)
                {
                    case NamedParamType.ptBoolean:
                        if (this.ValueAsBoolean) d = 1; else d = 0;
                        break;
                    case NamedParamType.ptFloat:
                    case NamedParamType.ptDouble:
                        if(!STDef.STTryStrToFloat(this.ValueAsString, out d))
                        {
                            d = 0;
                        }
                        break;
                }
                return d;
            }
            set
            {
            }
        }

        /// <summary>
        /// Unparsable integer text gives 0, because TryParse leaves its out value at 0 on failure.
        /// </summary>
        public int ValueAsInteger
        {
            get
            {
                int n = 0;
                switch (this.SimpleType)
                {
                    case NamedParamType.ptInteger:
                        if(!int.TryParse(this.ValueAsString, out n))
                        {
                            n = 0;
                        }
                        break;
                    case NamedParamType.ptDouble:
                        // Math.Round rounds halves to the even neighbour by default, so 2.5 gives
                        // 2 and 3.5 gives 4.
                        n = (int)System.Math.Round(this.ValueAsDouble);
                        break;
                    case NamedParamType.ptBoolean:
                        if (ValueAsBoolean) n = 1; else n = 0;
                        break;
                }
                return n;
            }
            set
            {
            }
        }

        /// <summary>
        /// A boolean is true only when its text matches "true" by SameText. Numeric types are true
        /// when they are non-zero.
        /// </summary>
        public bool ValueAsBoolean
        {
            get
            {
                bool b = false;
                switch (this.SimpleType)
                {
                    case NamedParamType.ptBoolean:
                        b = STDef.SameText(this.ValueAsString, "true");
                        break;
                    case NamedParamType.ptFloat:
                    case NamedParamType.ptDouble:
                        b = (this.ValueAsDouble != 0.0);
                        break;
                }
                return b;
            }
            set
            {
            }
        }

        INamedProperty INamedPropertyIndexer.this[string PName]
        {
            get
            {
                return NamedPropIterator.FindNode(PName, this);
            }
        }

        /// <summary>
        /// Returns null both when no node is found and when the found node is not an
        /// INamedPropertiesCollection.
        /// </summary>
        INamedPropertiesCollection IArrayNamedPropertyIndexer.this[string PName]
        {
            get
            {
                object prop = NamedPropIterator.FindNode(PName, this);
                var v = prop as INamedPropertiesCollection;
                if (v != null)
                    return v;
                else
                    return null;
            }
        }

        /// <summary>
        /// The typed indexers share one pattern: find the named node, then read it with the
        /// matching ValueAs getter. A missing name gives "", 0, 0.0 or false rather than an
        /// exception.
        /// </summary>
        string IStringNamedPropertyIndexer.this[string PName]
        {
            get
            {
                INamedProperty prm = NamedPropIterator.FindNode(PName, this);
                if (prm != null)
                {
                    return prm.ValueAsString;
                }
                else return "";
            }
            set
            {                

            }
        }

        int IIntegerNamedPropertyIndexer.this[string PName]
        {
            get
            {
                INamedProperty prm = NamedPropIterator.FindNode(PName, this);
                if (prm != null)
                    return prm.ValueAsInteger;
                else
                    return 0;
            }
            set
            {
 
            }
        }

        double IFloatNamedPropertyIndexer.this[string PName]
        {
            get
            {
                INamedProperty prm = NamedPropIterator.FindNode(PName, this);
                if (prm != null)
                    return prm.ValueAsDouble;
                else return 0.0;
            }
            set
            {
            }
        }

        bool IBooleanNamedPropertyIndexer.this[string PName]
        {
            get
            {

                INamedProperty prm = NamedPropIterator.FindNode(PName, this);
                if (prm != null)
                    return prm.ValueAsBoolean;
                else
                    return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// These facets all return this. Writing prop.Int["X"] therefore picks the explicitly
        /// implemented integer indexer on the same object.
        /// </summary>
        public INamedPropertyIndexer Ptr
        {
            get { return this; }
        }

        public IArrayNamedPropertyIndexer Arr
        {
            get { return this; }
        }

        public IStringNamedPropertyIndexer Str
        {
            get { return this; }
        }
        public IIntegerNamedPropertyIndexer Int
        {
            get { return this; }
        }
        public IFloatNamedPropertyIndexer Flt
        {
            get { return this; }
        }
        public IBooleanNamedPropertyIndexer Bol
        {
            get { return this; }
        }
    }
}
