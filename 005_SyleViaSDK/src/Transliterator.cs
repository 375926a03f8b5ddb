/*
 * Transliterates text by applying an ordered table of string pairs, each replaced across the whole
 * string in turn. Each pair is applied in its lower-case, upper-case and capitalised forms.
 * Because pairs run in table order, a later pair sees text already rewritten by earlier ones. A
 * static Default table starts as the built-in Russian one and is used when no table is passed.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GeneralUtils.STDefLib;

namespace SyleVia.SDK
{
    /// <summary>
    /// A pair of two strings for transliteration, one source string and replacing one target string
    /// When converting, every occurrence of Original will be replaced by Replacing
    /// </summary>
    public struct TranslitPair
    {
        public string Original;
        public string Replacing;

        public TranslitPair(string original, string replacing)
        {
            Original = original;
            Replacing = replacing;
        }

        /// <summary>
        /// Index 0 is Original and 1 is Replacing. Any other index reads as "" and ignores writes,
        /// which lets Convert loop over both halves with k.
        /// </summary>
        public string this[int index]
        {
            get 
            {
                switch (index)
                {
                    case 0 : return Original;
                    case 1 : return Replacing;
                }
                return "";
            }
            set 
            {
                switch (index)
                {
                    case 0: Original = value; break;
                    case 1: Replacing = value; break;
                }                
            }
        }
    }

    /// <summary>
    /// A list of transliteration pairs
    /// </summary>
    public class TransliterationTable
    {
        private List<TranslitPair> fDictionary;

        public TransliterationTable()
        {
            fDictionary = new List<TranslitPair>();
        }

        /// <summary>
        /// Copies the array's pairs into the list in order; the array itself is not kept.
        /// </summary>
        public TransliterationTable(TranslitPair[] dictionary):this()
        {
            for (int i = 0; i < dictionary.Length; i++)
            {
                fDictionary.Add(dictionary[i]);
            }
        }

        public int Length
        {
            get{ return fDictionary.Count; }
        }

        public TranslitPair this[int index]
        {
            get { return fDictionary[index]; }
        }

        public void AddPair(string original, string replacing)
        {
            fDictionary.Add(new TranslitPair(original, replacing));
        }

        /// <summary>
        /// List.Insert throws when toIndex is negative or greater than Length.
        /// </summary>
        public void InsertPair(int toIndex, string original, string replacing)
        {
            fDictionary.Insert(toIndex, new TranslitPair(original, replacing));
        }

        /// <summary>
        /// Out-of-range indexes are ignored rather than thrown.
        /// </summary>
        public void DeletePair(int index)
        {
            if ((index >= 0) && (index < fDictionary.Count))
                fDictionary.RemoveAt(index);
        }

        /// <summary>
        /// Returns the first match, or -1. AddPair allows duplicates, so later copies are never
        /// found by these searches.
        /// </summary>
        public int IndexOfOriginal(string original)
        {
            for (int i = 0; i < fDictionary.Count; i++)
            {
                if (STDef.SameText(fDictionary[i].Original, original)) return i;
            }
            return -1;
        }

        public int IndexOfReplacing(string replacing)
        {
            for (int i = 0; i < fDictionary.Count; i++)
            {
                if (STDef.SameText(fDictionary[i].Replacing, replacing)) return i;
            }
            return -1;
        }

        public int IndexOf(string original, string replacing)
        {
            for (int i = 0; i < fDictionary.Count; i++)
            {
                var p = fDictionary[i];
                if (STDef.SameText(p.Original, original) && STDef.SameText(p.Replacing, replacing)) return i;
            }
            return -1;
        }
    }

    public static class Transliterator
    {
        /// <summary>
        /// Built once on first read of Russian. Every caller then gets this same instance, so pairs
        /// added to it affect all later conversions.
        /// </summary>
        static TransliterationTable fRussian;

        /// <summary>
        /// Runs before first use, so Default already holds the Russian table when Convert is first
        /// called.
        /// </summary>
        static Transliterator()
        {
            Default = Russian;
        }

        public static TransliterationTable Default { get; set; }
        

        public static string Convert(string source)
        {
            return Convert(source, Default);
        }

        /// <summary>
        /// Every Original must be non-empty and non-null. string.Replace throws ArgumentException
        /// for an empty search string, and ToLower throws on null.
        /// </summary>
        public static string Convert(string source, TransliterationTable table)
        {
            string result = source;

            // Null or empty text is returned as given, and a null table leaves the text unchanged.
            if ((string.IsNullOrEmpty(result)) || (table == null)) return result;
            
            for(int i = 0; i < table.Length; i++)
            {
                var pOriginal = table[i];
                // Each pair is applied in three casings: all lower, all upper, and capitalised.
                // For example, ("щ","shh") covers "щ"→"shh", "Щ"→"SHH", and also "Щ"→"Shh".
                // A capital followed by a lower-case letter takes the capitalised form ("Щука"
                // gives "Shhuka"), other capitals the upper-case one ("ЩУКА" gives "SHHUKA").
                var pLower = new TranslitPair(pOriginal.Original.ToLower(), pOriginal.Replacing.ToLower());
                var pUpper = new TranslitPair(pOriginal.Original.ToUpper(), pOriginal.Replacing.ToUpper());
                var pFirstUpper = new TranslitPair("", "");
                // Builds the capitalised form by upper-casing the first character and lower-casing
                // the rest of each half. For example, ("щ","shh") gives ("Щ","Shh").
                for(int k = 0; k <= 1; k++)
                {
                    if (pOriginal[k].Length >= 1)
                    {
                        pFirstUpper[k] = pOriginal[k][0].ToString().ToUpper();
                        if (pOriginal[k].Length > 1) pFirstUpper[k] = pFirstUpper[k] + pOriginal[k].Substring(1).ToLower();
                    }
                }

                // Lower case goes first, so the later lookahead sees lower-case letters already
                // converted. For "Щука", earlier pairs turn it into "Щuka", and "u" still counts
                // as \p{Ll}.
                result = result.Replace(pLower.Original, pLower.Replacing);
                // Regex.Escape keeps characters in Original from acting as pattern syntax. The
                // lambda keeps a "$" in Replacing from being read as a substitution.
                result = Regex.Replace(result, Regex.Escape(pFirstUpper.Original) + @"(?=\p{Ll})", m => pFirstUpper.Replacing);
                result = result.Replace(pUpper.Original, pUpper.Replacing);
                // For a one-letter Original, the upper-case and capitalised forms are the same, so
                // the previous line has already replaced them all. This step matters only for
                // longer Originals, such as "Ab" not followed by a lower-case letter.
                result = result.Replace(pFirstUpper.Original, pFirstUpper.Replacing);
            }

            return result;
        }

        public static TransliterationTable Russian
        {
            get
            {
                if (fRussian == null)
                {
                    // Every Original here is a single Cyrillic letter and every Replacing is Latin
                    // or empty, so no pair's output is matched by a later pair. The empty
                    // replacements delete ъ and ь in any case.
                    fRussian = new TransliterationTable(new TranslitPair[]
                        {
                            new TranslitPair("а","a"),
                            new TranslitPair("б","b"),
                            new TranslitPair("в","v"),
                            new TranslitPair("г","g"),
                            new TranslitPair("д","d"),
                            new TranslitPair("е","e"),
                            new TranslitPair("ё","yo"),
                            new TranslitPair("ж","zh"),
                            new TranslitPair("з","z"),
                            new TranslitPair("и","i"),
                            new TranslitPair("й","i"),
                            new TranslitPair("к","k"),
                            new TranslitPair("л","l"),
                            new TranslitPair("м","m"),
                            new TranslitPair("н","n"),
                            new TranslitPair("о","o"),
                            new TranslitPair("п","p"),
                            new TranslitPair("р","r"),
                            new TranslitPair("с","s"),
                            new TranslitPair("т","t"),
                            new TranslitPair("у","u"),
                            new TranslitPair("ф","f"),
                            new TranslitPair("х","h"),
                            new TranslitPair("ц","c"),
                            new TranslitPair("ч","ch"),
                            new TranslitPair("ш","sh"),
                            new TranslitPair("щ","shh"),
                            new TranslitPair("ъ",""),
                            new TranslitPair("ы","y"),
                            new TranslitPair("ь",""),
                            new TranslitPair("э","e"),
                            new TranslitPair("ю","yu"),
                            new TranslitPair("я","ya")
                        });
                }
                return fRussian;
            }
        }
    }
}
