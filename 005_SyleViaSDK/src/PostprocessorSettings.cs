/*
 * Loads postprocessor settings that arrive as an XML string. It copies Description and Common
 * values into fields and keeps the parsed document for later. User-defined parameters are wrapped
 * lazily from Settings/UserDefinedParameters as a PostSettingsProperty tree on first read of
 * Params. Parse fills every field. AssignUserDefinedParameters swaps only the document, and both
 * clear the cached parameters so they are rebuilt from the new XML.
 */
using System;

namespace SyleVia.SDK
{
    using GeneralUtils.STDefLib;
    using System.Xml.Linq;
    using System.Xml.XPath;

    public enum ArcBreakMode
    {
        No,
        Cuts,
        Halfs,
        Quaters
    }

    /// <summary>
    /// Filled from Settings/Common. MaxRadius stays 0 unless MaxCircleRadius is present, because
    /// the constructor does not set it.
    /// </summary>
    public struct ArcSettings
    {
        public ArcBreakMode BreakMode;
        public bool BreakHelix;
        public double Tolerance;
        public double MaxRadius;
    }

    /// <summary>
    /// Represents Postprocessor Settings passed from CAM-System in XML format
    /// </summary>
    public class PostprocessorSettings : Attribute
    {
        private string fSettingsRaw;
        private XDocument fDoc;
        private INamedProperty fParams;
        private string fComments;
        private string fCNCSystem;
        private string fMachineName;
        private string fAuthors;

        private ArcSettings fArcs;
        private string fDecimalSeperator;
        private bool fSkipLoadTLIfNoToolChange;

        /// <summary>
        /// Defaults that stay in force for any element the parsed XML leaves out.
        /// </summary>
        public PostprocessorSettings()
        {
            fDecimalSeperator = ".";

            fArcs.BreakMode = ArcBreakMode.No;
            fArcs.BreakHelix = false;
            fArcs.Tolerance = 0.01;
            fSkipLoadTLIfNoToolChange = true;
        }

        public string Comment
        {
            get { return fComments; }
        }

        public string CNCSystem
        {
            get { return fCNCSystem; }
        }

        public string MachineName
        {
            get { return fMachineName; }
        }

        public string Authors
        {
            get { return fAuthors; }
        }

        public ArcSettings Arcs
        {
            get { return fArcs; }
            set { fArcs = value; }
        }

        public string DecimalSeperator
        {
            get { return fDecimalSeperator; }
            set { fDecimalSeperator = value; }
        }

        public bool SkipLoadTLIfNoToolChange
        {
            get{ return fSkipLoadTLIfNoToolChange; }
            set { fSkipLoadTLIfNoToolChange = value; }
        }

        /// <summary>
        /// Built on first read and then cached. It stays null when no document is loaded or when
        /// the document has no UserDefinedParameters element under Settings.
        /// </summary>
        public INamedProperty Params
        {
            get 
            {
                if ((fParams == null) && (fDoc != null))
                {
                    // The path is relative to the document node, so the root element must be named
                    // Settings.
                    XElement prms = fDoc.XPathSelectElement("Settings/UserDefinedParameters");
                    if (prms != null)
                    {
                        fParams = PostSettingsProperty.Create(prms);
                    }
                }
                return fParams;
            }
        }

        /// <summary>
        /// The raw text is stored before parsing. If XDocument.Parse throws, that text is kept
        /// while fDoc and all other fields keep their earlier values, and false is returned after
        /// logging.
        /// </summary>
        public bool Parse(string SettingsXML)
        {
            fSettingsRaw = SettingsXML;

            try
            {
                XDocument xdSettings = XDocument.Parse(SettingsXML);

                fDoc = xdSettings;
                // Clears the cached tree so the next read of Params wraps the new document.
                fParams = null;

                XElement xSetData;

                xSetData = xdSettings.XPathSelectElement("Settings/Description/Comments");
                if (xSetData != null)
                {
                    fComments = xSetData.Value;
                }

                xSetData = xdSettings.XPathSelectElement("Settings/Description/CNCSystem");
                if (xSetData != null)
                {
                    fCNCSystem = xSetData.Value;
                }

                xSetData = xdSettings.XPathSelectElement("Settings/Description/MachineName");
                if (xSetData != null)
                {
                    fMachineName = xSetData.Value;
                }

                xSetData = xdSettings.XPathSelectElement("Settings/Description/Authors");
                if (xSetData != null)
                {
                    fAuthors = xSetData.Value;
                }

                // Text other than the four mode names leaves the current mode unchanged. For
                // example, "Halfs" selects ArcBreakMode.Halfs, while "Half" changes nothing.
                xSetData = xdSettings.XPathSelectElement("Settings/Common/BreakArcs");
                if (xSetData != null)
                {
                    if (STDef.SameText(xSetData.Value, "No")) 
                        fArcs.BreakMode = ArcBreakMode.No;
                    else if (STDef.SameText(xSetData.Value, "Cuts")) 
                        fArcs.BreakMode = ArcBreakMode.Cuts;
                    else if (STDef.SameText(xSetData.Value, "Halfs")) 
                        fArcs.BreakMode = ArcBreakMode.Halfs;                    
                    else if (STDef.SameText(xSetData.Value, "Quaters")) 
                        fArcs.BreakMode = ArcBreakMode.Quaters;
                }

                xSetData = xdSettings.XPathSelectElement("Settings/Common/BreakHelix");
                if (xSetData != null)
                {
                    if (STDef.SameText(xSetData.Value, "True")) 
                        fArcs.BreakHelix = true;
                    else if (STDef.SameText(xSetData.Value, "False")) 
                        fArcs.BreakHelix = false;
                }

                // Numeric settings are replaced only when STTryStrToFloat succeeds, so bad text
                // keeps the earlier value, such as the default 0.01.
                xSetData = xdSettings.XPathSelectElement("Settings/Common/ArcTolerance");
                if (xSetData != null)
                {
                    double d;
                    if (STDef.STTryStrToFloat(xSetData.Value, out d))
                        fArcs.Tolerance = d;
                }

                xSetData = xdSettings.XPathSelectElement("Settings/Common/MaxCircleRadius");
                if (xSetData != null)
                {
                    double d;
                    if (STDef.STTryStrToFloat(xSetData.Value, out d))
                        fArcs.MaxRadius = d;
                }

                xSetData = xdSettings.XPathSelectElement("Settings/Common/DecimalSeparator");
                if (xSetData != null)
                {
                    fDecimalSeperator = xSetData.Value;
                }

                xSetData = xdSettings.XPathSelectElement("Settings/Common/SkipLoadTLIfNoToolChange");
                if (xSetData != null)
                {
                    if (STDef.SameText(xSetData.Value, "True")) fSkipLoadTLIfNoToolChange = true;
                    else if (STDef.SameText(xSetData.Value, @"False")) fSkipLoadTLIfNoToolChange = false;
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error("Postprocessor settings XML parse error.\r\n" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Replaces only the document used by Params; Description and Common fields stay as they
        /// were.
        /// </summary>
        public bool AssignUserDefinedParameters(string SettingsXML)
        {
            bool result = false;
            try
            {
                XDocument xdSettings = XDocument.Parse(SettingsXML);
                fDoc = xdSettings;
                fParams = null;
                // Set only after a successful parse, so on failure the earlier raw text and
                // document both remain.
                fSettingsRaw = SettingsXML;
                result = true;
            }
            catch (Exception e)
            {
                Log.Error("Postprocessor settings XML parse error.\r\n" + e.Message);
                result = false;
            }
            return result;
        }

    }


}
