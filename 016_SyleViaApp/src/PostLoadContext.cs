/*
 * Loads plugin assemblies into a collectible load context and resolves their dependencies. A main
 * file is either an ordinary path or a container path handled by TFileContainerExplorer. For an
 * ordinary path, an AssemblyDependencyResolver built from that file finds managed and native
 * dependencies. For a container path, managed dependencies are read from the container as
 * "<name>.dll" into memory. Load failures are logged and turned into null results rather than
 * thrown.
 */
using SyleVia.App;
using SyleVia.SDK;
using Geometry;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace SyleVia.App
{
    internal class PostLoadContext : AssemblyLoadContext
    {
        private AssemblyDependencyResolver fResolver;
        private string fMainFile;

        /// <summary>
        /// Builds the resolver only on the first call; later calls return the existing instance.
        /// </summary>
        private AssemblyDependencyResolver CreateResolver(string fileName)
        {
            if (null == fResolver)
                fResolver = new AssemblyDependencyResolver(fileName);
            return fResolver;
        }

        /// <summary>
        /// Collectible, so the context and its assemblies can be unloaded. A container path gets no
        /// resolver, which sends Load to the container branch.
        /// </summary>
        public PostLoadContext(string MainFile) : 
            base(isCollectible: true)
        {
            fMainFile = MainFile;
            if (!TFileContainerExplorer.IsContainerPath(MainFile))
                CreateResolver(MainFile);
        }

        /// <summary>
        /// Returns null for an empty name or any failure. A container path is read whole into a
        /// MemoryStream, and the assembly is loaded from that stream.
        /// </summary>
        public Assembly? LoadFromFile(string fileName)
        {
            Assembly? result = null;
            if (string.IsNullOrEmpty(fileName))
                return result;
            try
            {
                if (TFileContainerExplorer.IsContainerPath(fileName))
                {
                    using (MemoryStream? assemblyStream = TFileContainerExplorer.LoadFile(fileName))
                    {
                        if (null != assemblyStream)
                            result = LoadFromStream(assemblyStream);
                    }
                }
                else
                    result = LoadFromAssemblyPath(fileName);
            }
            catch (Exception ex)
            {
                result = null;
                InpLog.Error(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// A null result lets the runtime fall back to the default context. The resolver is tried
        /// first; the container lookup runs only when no resolver path was found and the main file
        /// lives in a container.
        /// </summary>
        protected override Assembly? Load(AssemblyName assemblyName)
        {
            Assembly? result = null;
            try
            {
                string assemblyPath = "";
                if (null != fResolver)
                    assemblyPath = fResolver.ResolveAssemblyToPath(assemblyName);
                if (!string.IsNullOrEmpty(assemblyPath))
                    result = LoadFromAssemblyPath(assemblyPath);
                else if(TFileContainerExplorer.IsContainerPath(fMainFile))
                {
                    // Joins what ExtractContainerFileName returns for the main file with the
                    // requested simple name plus ".dll".
                    string assemblyFile = TFileContainerExplorer.ExtractContainerFileName(fMainFile,"") + "/" + assemblyName.Name + ".dll";
                    using (MemoryStream? assemblyStream = TFileContainerExplorer.LoadFile(assemblyFile))
                    {
                        if (null != assemblyStream)
                            result = LoadFromStream(assemblyStream);
                    }
                }
            }
            catch (Exception ex)
            {
                result = null;
                InpLog.Error(ex.Message);
            }
            return result;
        }

        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            if (null != fResolver)
            {
                string libraryPath = fResolver.ResolveUnmanagedDllToPath(unmanagedDllName);
                if (libraryPath != null)
                    return LoadUnmanagedDllFromPath(libraryPath);
            }

            // IntPtr.Zero leaves the native library to the runtime's default probing, which is
            // always the case for container plugins.
            return IntPtr.Zero;
        }
    }
}
