using System;
using System.Diagnostics;
using GeneralUtils.STDefLib;

// This file contains common functions which should be implemented in C#

namespace SyleVia.SDK
{
    /// <summary>
    /// Helper functions for postprocessor scripts.
    /// </summary>
    public static class CommonFuncs
    {
        /// <summary>
        /// Creates an InpNumber object from a string representation of a number
        /// </summary>
        public static InpNumber Num(string str)
        {
            double value;
            // Text that does not parse as a number quietly gives 0 rather than an error.
            if (STDef.STTryStrToFloat(str, out value))
                return new InpNumber(value);
            return new InpNumber(0);
        }

        public static string CurDate()
        {
            // Uses local time and the current culture's short date format, so the text differs
            // between systems.
            DateTime x = DateTime.Now;
            x = x.Date;
            return x.ToShortDateString();
        }

        public static string CurTime()
        {
            return DateTime.Now.ToLongTimeString();
        }

        public static string CurISODate()
        {
            // Local time with a literal Z suffix, although the value is not converted to UTC.
            return DateTime.Now.ToString("yyyy-MM-ddTHH\\:mm\\:ss.fffZ");
        }

        /// <summary>
        /// Print a message
        /// </summary>
        public static void Print(params object[] args)
        {
            string str = "";
            // Null arguments are skipped; with a null array nothing at all is written.
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] != null)
                        str += args[i].ToString();
                }
                System.Diagnostics.Trace.WriteLine(str);
            }
        }

        #region InputBox

        public static IInputBoxFactory InputBoxFactory { get; set; }

        /// <summary>
        /// Create an instance of IInputBox (creation is invoked from InputBoxFactory)
        /// </summary>
        public static IInputBox CreateInputBox()
        {
            IInputBoxFactory inputBoxFactory = InputBoxFactory;
            // Returns null when no factory has been set.
            return inputBoxFactory?.CreateInputBox();
        }

        /// <summary>
        /// Show an input box to edit a value
        /// </summary>
        public static void InputBox(string caption, ref string value)
        {
            // The value goes through a local copy because a ref parameter cannot be captured by
            // the setter lambda.
            string v = value;
            // With no factory set, ibox is null and the next call throws NullReferenceException.
            IInputBox ibox = CreateInputBox();
            ibox.AddStringProp(caption, v, (newValue) => { v = newValue; });
            ibox.Show();
            // The caller's value changes only if the box called the setter while Show ran;
            // otherwise it is written back unchanged.
            value = v;
        }

        /// <summary>
        /// Show an input box to edit a value
        /// </summary>
        public static void InputBox(string caption, ref string value, params string[] possibleValues)
        {
            string v = value;
            IInputBox ibox = CreateInputBox();
            ibox.AddStringProp(caption, v, (newValue) => { v = newValue; }, possibleValues);
            ibox.Show();
            value = v;
        }

        /// <summary>
        /// Show an input box to edit a value
        /// </summary>
        public static void InputBox(string caption, ref double value)
        {
            double v = value;
            IInputBox ibox = CreateInputBox();
            ibox.AddDoubleProp(caption, v, (newValue) => { v = newValue; });
            ibox.Show();
            value = v;
        }

        /// <summary>
        /// Show an input box to edit a value
        /// </summary>
        public static void InputBox(string caption, ref double value, params double[] possibleValues)
        {
            double v = value;
            IInputBox ibox = CreateInputBox();
            ibox.AddDoubleProp(caption, v, (newValue) => { v = newValue; }, possibleValues);
            ibox.Show();
            value = v;
        }

        /// <summary>
        /// Show an input box to edit a value
        /// </summary>
        public static void InputBox(string caption, ref int value)
        {
            int v = value;
            IInputBox ibox = CreateInputBox();
            ibox.AddIntegerProp(caption, v, (newValue) => { v = newValue; });
            ibox.Show();
            value = v;
        }

        /// <summary>
        /// Show an input box to edit a value
        /// </summary>
        public static void InputBox(string caption, ref int value, params int[] possibleValues)
        {
            int v = value;
            IInputBox ibox = CreateInputBox();
            ibox.AddIntegerProp(caption, v, (newValue) => { v = newValue; }, possibleValues);
            ibox.Show();
            value = v;
        }

        /// <summary>
        /// Show an input box to edit a value
        /// </summary>
        public static void InputBox(string caption, ref bool value)
        {
            bool v = value;
            IInputBox ibox = CreateInputBox();
            ibox.AddBooleanProp(caption, v, (newValue) => { v = newValue; });
            ibox.Show();
            value = v;
        }

        /// <summary>
        /// Show an input box to edit a value
        /// </summary>
        public static void InputBox(string caption, ref bool value, params bool[] possibleValues)
        {
            bool v = value;
            IInputBox ibox = CreateInputBox();
            ibox.AddBooleanProp(caption, v, (newValue) => { v = newValue; }, possibleValues);
            ibox.Show();
            value = v;
        }

        #endregion

        #region Interpretation and Tests modes

        /// <summary>
        /// Tri-state cache: 0 means not yet read, -1 absent, 1 present, so the command line is
        /// scanned only once.
        /// </summary>
        static private int fIsReverseInterpretation = 0;
        static private int fIsTestsMode = 0;

        /// <summary>
        /// Reverse interpretation mode
        /// </summary>
        static public bool IsReverseInterpretation
        {
            get
            {
                if (fIsReverseInterpretation == 0)
                {
                    // Set to -1 before scanning so that later calls skip the scan even when the
                    // flag is missing.
                    fIsReverseInterpretation = -1; // default - no -reverseinterpretation
                    string[] cmdArgs = Environment.GetCommandLineArgs();
                    if (cmdArgs != null)
                    {
                        foreach (string arg in cmdArgs)
                        {
                            // Flag matching uses STDef.SameText and must cover the whole argument.
                            if (STDef.SameText(arg, "-reverseinterpretation"))
                            {
                                fIsReverseInterpretation = 1;
                                break;
                            }
                        }
                    }
                }
                return fIsReverseInterpretation > 0;
            }
        }

        static public bool IsTestsMode
        {
            get
            {
                if (fIsTestsMode == 0)
                {
                    fIsTestsMode = -1; // default - no -test
                    string[] cmdArgs = Environment.GetCommandLineArgs();
                    if (cmdArgs != null)
                    {
                        foreach (string arg in cmdArgs)
                        {
                            if (STDef.SameText(arg, "-test"))
                            {
                                fIsTestsMode = 1;
                                break;
                            }
                        }
                    }
                }
                return fIsTestsMode > 0;
            }
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        static public bool DoNotShowWindowsInNonUserStartupMode { get; set; } = true;

        #endregion
    }
}
