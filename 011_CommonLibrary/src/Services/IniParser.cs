/*
 * Reads INI manifests with the ini-parser library. The main manifest maps module names to paths
 * for a build, and each module manifest yields a RemoteModule. Loading a module also calls
 * WebService to create a download link and then to query its size, so it needs network access.
 * Parsing errors are rethrown, wrapped with the build or module name and the path.
 */
using CommonLibrary.Models;
using IniParser;
using IniParser.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CommonLibrary.Services
{
    public class IniParser
    {

        public static Dictionary<string, string> GetModulesNamesAndPaths(string build, string mainManifestFullPath)
        {
            // These checks run before the try block, so their exceptions surface unwrapped. An
            // empty string also raises ArgumentNullException.
            if (string.IsNullOrEmpty(build)) throw new ArgumentNullException("build");
            if (string.IsNullOrEmpty(mainManifestFullPath)) throw new ArgumentNullException("mainManifestFullPath");
            if (!File.Exists(mainManifestFullPath)) throw new FileNotFoundException($"Main manifest file not found, path - {mainManifestFullPath}");

            Dictionary<string, string> modulesWithPath = new Dictionary<string, string>();

            try
            {
                FileIniDataParser iniParser = new FileIniDataParser();
                IniData moduleData = iniParser.ReadFile(mainManifestFullPath);

                // Build "Pro" selects the section Modules_Pro.
                KeyDataCollection selecteditionModules = moduleData.Sections["Modules_" + build];

                if (selecteditionModules == null)
                {
                    // Falls back to the first section whose name starts with Modules_. First
                    // throws when no such section exists, and the catch wraps that exception.
                    string selecteditionName = moduleData.Sections.First(x => x.SectionName.StartsWith("Modules_")).SectionName;
                    selecteditionModules = moduleData.Sections[selecteditionName];
                }

                foreach (KeyData key in selecteditionModules)
                {
                    modulesWithPath.Add(key.KeyName, key.Value);
                }
            }
            catch(Exception e)
            {
                throw new Exception($"Failed to parse main manifest file, build - {build}, file path - {mainManifestFullPath}", e);
            }

            return modulesWithPath;
        }

        public static async Task<RemoteModule> LoadModuleFromManifest(BaseSettings settings, string moduleName, string moduleManifestFullPath)
        {
            try
            {
                RemoteModule module = new RemoteModule { Name = moduleName };

                FileIniDataParser iniParser = new FileIniDataParser();
                IniData moduleData = iniParser.ReadFile(moduleManifestFullPath);

                foreach (SectionData section in moduleData.Sections)
                {
                    var sectionId = section.SectionName.ToString();

                    switch (sectionId)
                    {

                        // FullPath comes from the settings, not the manifest. The link must be
                        // generated before the HEAD request that reads its size, and a missing
                        // Content-Length becomes 0. long.Parse throws on a missing or non-numeric
                        // size.
                        case "bin64":
                            module.Hash = section.Keys["MD5"];
                            module.ExtractedSize = long.Parse(section.Keys["size"]);
                            module.FullPath = settings.InstallFileLocation;
                            module.Url = await WebService.GenerateTempLinkAsync(settings.LinkGeneratorKey, settings.ApiPublicUrl, settings.ServerContainer, module.FullPath);
                            module.Size = await WebService.GetRemoteModuleSize(module.Url) ?? 0;
                            break;

                        case "common":
                            module.Version = section.Keys["version"];
                            break;

                        case "build":
                            module.TimestampStr = section.Keys["Timestamp"];
                            break;

                        // Unlisted sections are ignored. Properties of absent sections keep their
                        // defaults, such as an empty Hash and Url or a null Version.
                        default:
                            break;
                    }
                }

                return module;
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to load module from manifest, module name - {moduleName}, manifest path - {moduleManifestFullPath}", e);
            }
        }


    }
}
