/*
 * Runs xUnit facts over the postprocessor SDK: NC word formatting and change tracking, block
 * assembly with counting words, named-property path lookup, CL data array indexing and Cyrillic
 * transliteration. Host interfaces are faked with a DispatchProxy subclass that passes each call's
 * member name and arguments to a lambda, so property reads arrive as accessor names such as
 * get_Item. CLDArrayIndexing sets the static Log.Receiver and clears it in a finally block, so
 * later facts do not write to its list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SyleVia.SDK;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The postprocessor SDK (005) and the example postprocessor. One class, so the SDK's statics
    /// (decimal separator, files manager, log receiver) are not shared by tests running at once.
    /// </summary>
    [Collection("SyleVia statics")]
    public class SdkTests
    {
        /// <summary>The host side (storages, CLData, log) as DispatchProxy fakes answering by member name.</summary>
        public class Fake : DispatchProxy
        {
            /// <summary>
            /// Its return value becomes the result of the proxied call, so members the lambda does
            /// not handle answer null.
            /// </summary>
            public Func<string, object[], object> Handler;
            protected override object Invoke(MethodInfo m, object[] a) => Handler(m.Name, a);

            public static T Of<T>(Func<string, object[], object> handler)
            {
                // The cast goes through object because T is an unconstrained generic and cannot be
                // cast to Fake directly.
                T p = Create<T, Fake>();
                ((Fake)(object)p).Handler = handler;
                return p;
            }
        }

        /// <summary>
        /// The default value is 0, and v is formatted directly.
        /// </summary>
        static string Word(string format, double v)
        {
            var w = new NumericNCWord(format, 0);
            return w.ToString(v);
        }

        [Fact]
        public void NumericWordFormatting()
        {
            // The separator is static, so it is set here to make the expected strings use a dot.
            NumericNCWord.DecimalSeparator = ".";
            Assert.Equal("X-12.346", Word("X{-####.###}", -12.3456));
            // -0.0004 rounds to zero at three decimals, and the minus sign is not written, giving
            // X0.
            Assert.Equal("X0", Word("X{-####.###}", -0.0004));
            // Without '-' in the format, the sign of -12 is dropped.
            Assert.Equal("X12", Word("X{####.###}", -12));
            Assert.Equal("X+5", Word("X{+####.###}", 5));
            Assert.Equal("N0007", Word("N{0000}", 7));
            Assert.Equal("X1.500", Word("X{-4.000}", 1.5));
            Assert.Equal("X10.", Word("X{-4!###}", 10));
            Assert.Equal("X10.0", Word("X{-4!0##}", 10));
            // 1.5 is expected as 1500, the thousandths written without a point.
            Assert.Equal("X1500", Word("X{-4_000}", 1.5));
            Assert.Equal("F100MM", Word("F{####}MM", 100));
            Assert.Equal("M", Word("M", 3));
            Assert.Throws<EPostprocessorException>(() => new NumericNCWord("", 0));
        }

        [Fact]
        public void NumericWordDefaultAndChanges()
        {
            var x = new NumericNCWord("X{-4.3}", 5);
            Assert.Equal(5, (double)x);
            // A word still at its default leaves the block empty.
            Assert.Equal("", new NCBlock(null, x).Form());
            // 5.0004 and 5 count as the same value at three decimals.
            x.v = 5.0004;
            Assert.True(x.ValuesSame);
            Assert.Equal(NCWordState.Unchanged, x.State);
            x.v = 6;
            Assert.True(x.ValuesDiffer);
            Assert.Equal(NCWordState.Changed, x.State);
            // The value returns to 5, but the state stays Changed.
            x.RestoreDefaultValue(true);
            Assert.Equal(5, x.v);
            Assert.Equal(NCWordState.Changed, x.State);
            // After Reset the word is unstable, so setting 5 again, the same value, still reports
            // Changed.
            x.Reset();
            Assert.True(x.Unstable);
            Assert.Equal(NCWordState.Unchanged, x.State);
            x.v = 5;
            Assert.Equal(NCWordState.Changed, x.State);

            // A manual word stays Unchanged when set and is written only after Show; both Form
            // calls below give G1.
            var manual = new NumericNCWord("G", "", NCWordSign.No, NCWordDecPoint.No, 2, 0, 3, false);
            manual.v = 1;
            Assert.Equal(NCWordState.Unchanged, manual.State);
            var b = new NCBlock(null, manual);
            manual.Show();
            Assert.Equal("G1", b.Form());
            Assert.Equal("G1", b.Form());
            manual.RestoreDefaultValue(false);
            Assert.Equal(3, manual.v);
        }

        [Fact]
        public void BlockFormSkipsUnchangedWords()
        {
            var n = new CountingNCWord("N{0000}", 10, 10, 1);
            var x = new NumericNCWord("X{-4.3}", 0);
            var y = new NumericNCWord("Y{-4.3}", 0);
            var z = new NumericNCWord("Z{-4.3}", 0);
            var b = new NCBlock(null, n, x, y, z);
            // The disabled Z is never written, though its value changes.
            z.State = NCWordState.Disabled;
            x.v = 1; y.v = 2; z.v = 3;
            Assert.Equal("N0010 X1 Y2", b.Form());
            x.v = 3; y.v = 2;
            // Y keeps 2, so it is left out, and N moves on to 20.
            Assert.Equal("N0020 X3", b.Form());
            // With no changed word the block is empty and the counter does not advance; the next
            // number is N0030.
            Assert.Equal("", b.Form());
            y.v = 7;
            Assert.Equal("N0030 Y7", b.Form());

            // The empty string joins the words with nothing, they appear in argument order, and
            // the shared counter goes on to 40.
            var tail = new NCBlock(null, "", x, n);
            x.v = 4;
            Assert.Equal("X4N0040", tail.Form());
        }

        [Fact]
        public void CountingWord()
        {
            // The third block is expected as N90 again: after 95 the counter returns to its start
            // rather than writing 100.
            var n = new CountingNCWord("N{00}", 90, 5, 1);
            var x = new NumericNCWord("X{-4.3}", 0);
            var b = new NCBlock(null, n, x);
            var lines = new List<string>();
            for (int i = 1; i <= 3; i++) { x.v = i; lines.Add(b.Form()); }
            Assert.Equal(new[] { "N90 X1", "N95 X2", "N90 X3" }, lines);

            // A number goes on every second block; the blocks between are padded with spaces, as
            // in "   X5".
            var every2 = new CountingNCWord("N{####}", 1, 1, 2, true);
            b = new NCBlock(null, every2, x);
            lines.Clear();
            for (int i = 4; i <= 7; i++) { x.v = i; lines.Add(b.Form()); }
            Assert.Equal(new[] { "N1 X4", "   X5", "N2 X6", "   X7" }, lines);

            // Zero writes no number and leaves the counter at 1.
            var never = new CountingNCWord("N{####}", 1, 1, 0);
            b = new NCBlock(null, never, x);
            x.v = 8;
            Assert.Equal("X8", b.Form());
            Assert.Equal(1, never.v);
        }

        [Fact]
        public void NamedPropertyPaths()
        {
            INamedProperty Leaf(string v) => Fake.Of<INamedProperty>((m, a) => m == "get_ValueAsString" ? v : null);
            INamedProperty Item(string id) => Fake.Of<INamedProperty>((m, a) => m == "FindChild" && (string)a[0] == "ID" ? Leaf(id) : null);
            var items = new[] { Item("Roughing"), Item("Finishing") };
            // The collection holds two items keyed by their ID child, and TopItem answers 1.
            var ops = Fake.Of<INamedPropertiesCollection>((m, a) => m switch
            {
                "get_Item" => items[(int)a[0]],
                "get_TopItem" => 1,
                "get_CollectionKeyField" => "ID",
                _ => null
            });
            var root = Fake.Of<INamedProperty>((m, a) => m == "FindChild" && (string)a[0] == "Operation" ? ops : null);
            // "finishing" matches the ID "Finishing" regardless of case.
            Assert.Same(items[1], NamedPropIterator.FindNode("Operation(finishing)", root));
            Assert.Same(items[0], NamedPropIterator.FindNode("Operation(0)", root));
            // Index 2 is past the two items and yields null.
            Assert.Null(NamedPropIterator.FindNode("Operation(2)", root));
            Assert.Equal("Finishing", NamedPropIterator.FindNode("Operation(1).ID", root).ValueAsString);
            Assert.Null(NamedPropIterator.FindNode("Tool.ID", root));
        }

        [Fact]
        public void CLDArrayIndexing()
        {
            var log = new List<string>();
            // Each logged message, the call's second argument, is collected so the failed lookups
            // can be counted.
            Log.Receiver = Fake.Of<IPostprocessingLogReceiver>((m, a) => { log.Add((string)a[1]); return null; });
            try
            {
                // Filled as the host's reader fills it: its index 0 is the array's 1.
                var cld = new SyleVia.App.TCLDArray();
                var names = (STInpCLDataInterface.IInpCLDArrayNamesReceiver)cld;
                // The names fill indices 0 to 2, which the array reads as 1 to 3.
                cld.SetInitNamesProc(() =>
                {
                    names.SetCount(3);
                    foreach (var (i, name) in new[] { (0, "Mode"), (1, "Radius"), (2, "Sub") }) names.SetName(i, name);
                });
                cld.SetCount(3);
                // Index 3 lies beyond the count of 3, so 99 is never readable.
                foreach (var (i, v) in new[] { (0, 71), (1, 2.5), (2, 58), (3, 99) }) cld.SetValue(i, v);
                Assert.Equal(3, cld.Count);
                Assert.Equal(71, (int)cld[1]);
                Assert.Equal(2.5, (double)cld["radius"]);
                Assert.True(cld["Sub"] == 58);
                // Index 0, index 4 and the unknown name each read 0 and log one message, three in
                // all.
                Assert.Equal(0, (double)cld[0]);
                Assert.Equal(0, (double)cld[4]);
                Assert.Equal(0, (double)cld["None"]);
                Assert.Equal(3, log.Count);
                cld.Clear();
                Assert.Equal(0, cld.Count);
            }
            finally { Log.Receiver = null; }
        }

        [Fact]
        public void Transliteration()
        {
            Assert.Equal("Privet, mir", Transliterator.Convert("Привет, мир"));
            // Щ becomes SHH in an all-capital word and Shh in a capitalised one.
            Assert.Equal("obyom SHHI", Transliterator.Convert("объём ЩИ"));
            Assert.Equal("Shhuka, SHHUKA", Transliterator.Convert("Щука, ЩУКА"));
            // A null table leaves the text unchanged.
            Assert.Equal("Привет", Transliterator.Convert("Привет", null));
            var t = new TransliterationTable();
            t.AddPair("ä", "ae");
            t.AddPair("ae", "x");
            // The expected result is "x", not "ae".
            Assert.Equal("x", Transliterator.Convert("ä", t));
            // The lookup ignores case: "AE" is found at index 1.
            Assert.Equal(1, t.IndexOfOriginal("AE"));
        }
    }
}
