/*
 * Resolves assemblies the runtime cannot find by loading them from manifest resources of the
 * assembly that contains this loader. Attach subscribes ResolveAssembly to the current AppDomain's
 * AssemblyResolve event at most once. Each request goes through three stages in order: a negative
 * cache, the assemblies already loaded, and then the resource tables filled by the static
 * constructor. Resources whose names end in ".compressed" are inflated with Deflate into memory
 * and loaded as raw bytes, together with symbol bytes when a matching entry exists. Names that
 * fail are stored in nullCache under nullCacheLock, so a later request for the same name returns
 * null at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Serialises reads and writes of nullCache, because AssemblyResolve can be raised on any
        /// thread that is loading an assembly.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Keys are the full requested display names that embedded resources could not satisfy; the
        /// bool value is never read, only key presence matters.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Key format is the lowercase simple name, prefixed with the culture name exactly as
        /// CultureInfo.Name gives it for satellite assemblies, e.g.
        /// "de-DE.sendsupportmessagelocalization.resources"; the value is the manifest resource
        /// name.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same key format as assemblyNames, but only some assemblies have an entry here;
        /// a missing key just means no symbols are loaded.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        [DebuggerStepThrough]
        static string CultureToString(CultureInfo culture)
        {
            // Null becomes "", the same as the invariant culture's Name, so neutral assemblies
            // compare equal whether or not a culture object is present.
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        [DebuggerStepThrough]
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var loadedAssemblies = currentDomain.GetAssemblies();

            foreach (var loadedAssembly in loadedAssemblies)
            {
                var loadedAssemblyName = loadedAssembly.GetName();

                // Matching ignores version and public key token and is case-insensitive, so the
                // first loaded assembly with the same simple name and culture is returned whatever
                // its version.
                var isMatch = string.Equals(loadedAssemblyName.Name, name.Name, StringComparison.OrdinalIgnoreCase)
                              && string.Equals(CultureToString(loadedAssemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.OrdinalIgnoreCase);

                if (isMatch)
                {
                    return loadedAssembly;
                }
            }

            // Null tells ResolveAssembly to try the embedded resources next.
            return null;
        }

        [DebuggerStepThrough]
        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            // Read returns 0 only at the end of the stream, and each pass writes exactly the count
            // that was read, so short reads are handled.
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        [DebuggerStepThrough]
        static Stream LoadStream(string fullName)
        {
            // The executing assembly is the one that carries the embedded resources, so every
            // lookup is made against it.
            var currentAssembly = Assembly.GetExecutingAssembly();

            // The whole inflated payload is copied into a MemoryStream because ReadStream sizes
            // its buffer from Length, which a DeflateStream cannot report.
            if (fullName.EndsWith(".compressed"))
            {
                using (var compressedStream = currentAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    var memoryStream = new MemoryStream();
                    CopyTo(deflateStream, memoryStream);
                    // Rewinds the stream after copying; without this the caller would start
                    // reading at the end and get no bytes.
                    memoryStream.Position = 0;

                    return memoryStream;
                }
            }

            // An uncompressed entry is returned as the raw resource stream, which is null when no
            // resource has that name.
            return currentAssembly.GetManifestResourceStream(fullName);
        }

        [DebuggerStepThrough]
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            // An unknown key yields null, which both callers treat as "not embedded".
            if (resourceNames.TryGetValue(name, out string resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        [DebuggerStepThrough]
        static byte[] ReadStream(Stream stream)
        {
            // The buffer is sized from Length and filled in one Read call, so this relies on a
            // seekable stream such as the MemoryStream returned for compressed entries.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        [DebuggerStepThrough]
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the lookup key. For example, "SendSupportMessageLocalization.resources,
            // Culture=pt-BR" becomes "pt-BR.sendsupportmessagelocalization.resources": the simple
            // name is lowercased and the culture prefix keeps its case.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }

            byte[] assemblyData;
            using (var assemblyStream = LoadStream(assemblyNames, assemblyName))
            {
                // When no assembly resource exists, the method returns at once and symbols are
                // never consulted.
                if (assemblyStream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(assemblyStream);
            }

            // The symbol entry is optional. When present, its bytes are passed to Assembly.Load
            // together with the image so debugging information is available.
            using (var symbolsStream = LoadStream(symbolNames, assemblyName))
            {
                if (symbolsStream != null)
                {
                    var symbolsData = ReadStream(symbolsStream);
                    return Assembly.Load(assemblyData, symbolsData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // Checked first so that names that already failed skip the loaded-assembly scan and
            // the resource lookup.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);
            // An already loaded match is preferred because loading the same bytes again would give
            // a separate Assembly instance with distinct types.
            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // The name is cached before the retargetable Load below, so a nested
                    // AssemblyResolve for the same name string hits the cache and returns null
                    // instead of recursing.
                    nullCache[e.Name] = true;
                }

                // Only references marked Retargetable get a fallback attempt through the normal
                // runtime binder; all other names end with null.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }
            // Null lets the runtime report the load failure to the original caller.
            return assembly;
        }

        /// <summary>
        /// Set to 1 by the first Attach call; it is an int so Interlocked.Exchange can swap it
        /// atomically.
        /// </summary>
        static int isAttached;

        public static void Attach()
        {
            // Exchange stores 1 and returns the previous value, so only the first caller, which
            // sees 0, subscribes the handler, even when calls race.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Runs before any static member is used, so the tables are full before the first resolve.
        /// Keys must follow the format built in ReadFromEmbeddedResources, and Dictionary.Add would
        /// throw on a repeated key.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("ca.sendsupportmessagelocalization.resources", "costura.ca.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("controlzex", "costura.controlzex.dll.compressed");
            symbolNames.Add("controlzex", "costura.controlzex.pdb.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("cs.sendsupportmessagelocalization.resources", "costura.cs.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("de-CH.sendsupportmessagelocalization.resources", "costura.de-CH.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("de-DE.sendsupportmessagelocalization.resources", "costura.de-DE.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("dotnetzip", "costura.dotnetzip.dll.compressed");
            symbolNames.Add("dotnetzip", "costura.dotnetzip.pdb.compressed");
            assemblyNames.Add("es.sendsupportmessagelocalization.resources", "costura.es.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("fr.sendsupportmessagelocalization.resources", "costura.fr.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("hu.sendsupportmessagelocalization.resources", "costura.hu.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("it.sendsupportmessagelocalization.resources", "costura.it.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("ja.sendsupportmessagelocalization.resources", "costura.ja.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("mahapps.metro", "costura.mahapps.metro.dll.compressed");
            assemblyNames.Add("mahapps.metro.iconpacks", "costura.mahapps.metro.iconpacks.dll.compressed");
            symbolNames.Add("mahapps.metro.iconpacks", "costura.mahapps.metro.iconpacks.pdb.compressed");
            symbolNames.Add("mahapps.metro", "costura.mahapps.metro.pdb.compressed");
            assemblyNames.Add("microsoft.threading.tasks", "costura.microsoft.threading.tasks.dll.compressed");
            assemblyNames.Add("microsoft.threading.tasks.extensions.desktop", "costura.microsoft.threading.tasks.extensions.desktop.dll.compressed");
            assemblyNames.Add("microsoft.threading.tasks.extensions", "costura.microsoft.threading.tasks.extensions.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("pl.sendsupportmessagelocalization.resources", "costura.pl.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("pt-BR.sendsupportmessagelocalization.resources", "costura.pt-BR.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("pt-PT.sendsupportmessagelocalization.resources", "costura.pt-PT.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("ru.sendsupportmessagelocalization.resources", "costura.ru.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("sendsupportmessagelocalization", "costura.sendsupportmessagelocalization.dll.compressed");
            symbolNames.Add("sendsupportmessagelocalization", "costura.sendsupportmessagelocalization.pdb.compressed");
            assemblyNames.Add("sharpvectors.converters.wpf", "costura.sharpvectors.converters.wpf.dll.compressed");
            assemblyNames.Add("sharpvectors.core", "costura.sharpvectors.core.dll.compressed");
            assemblyNames.Add("sharpvectors.css", "costura.sharpvectors.css.dll.compressed");
            assemblyNames.Add("sharpvectors.dom", "costura.sharpvectors.dom.dll.compressed");
            assemblyNames.Add("sharpvectors.model", "costura.sharpvectors.model.dll.compressed");
            assemblyNames.Add("sharpvectors.rendering.gdi", "costura.sharpvectors.rendering.gdi.dll.compressed");
            assemblyNames.Add("sharpvectors.rendering.wpf", "costura.sharpvectors.rendering.wpf.dll.compressed");
            assemblyNames.Add("sharpvectors.runtime.wpf", "costura.sharpvectors.runtime.wpf.dll.compressed");
            assemblyNames.Add("sk.sendsupportmessagelocalization.resources", "costura.sk.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("system.io", "costura.system.io.dll.compressed");
            assemblyNames.Add("system.runtime", "costura.system.runtime.dll.compressed");
            assemblyNames.Add("system.threading.tasks", "costura.system.threading.tasks.dll.compressed");
            assemblyNames.Add("system.windows.interactivity", "costura.system.windows.interactivity.dll.compressed");
            assemblyNames.Add("tr.sendsupportmessagelocalization.resources", "costura.tr.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("zh-Hans.sendsupportmessagelocalization.resources", "costura.zh-Hans.sendsupportmessagelocalization.resources.dll.compressed");
            assemblyNames.Add("zh-Hant.sendsupportmessagelocalization.resources", "costura.zh-Hant.sendsupportmessagelocalization.resources.dll.compressed");
        }
    }
}
