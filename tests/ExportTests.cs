/*
 * Exports the DocLib library through a newly started host and checks each section of the JSON
 * document. The sections are the project structure, the libraries, the project information and
 * file header, the external files, object source, and contributions from other plug-ins. One test
 * registers a contributor that adds to an existing topic and adds a new one, and checks that both
 * merge into the document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PELTELOR.ElreVia.Core;
using Xunit;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.DocExport.Tests
{
    /// <summary>
    /// IJSONDocExport.Export on a library: the sections of the document.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Each call starts a new host with --noUI; a null externals path is passed on as it is.
        /// </summary>
        private static JObject ExportDocLib(string stExternals = null)
        {
            return TestHost.Export(TestHost.Start("--noUI"), TestHost.Data("DocLib.library"), stExternals);
        }

        [Fact]
        public void StructureGivesAbsoluteNamesAndLeavesOutExcludedObjects()
        {
            JObject doc = ExportDocLib();
            JArray content = (JArray)doc["ProjectStructure"]["Content"];
            Assert.Equal("Types", (string)content[0]["Folder"]);
            Assert.Equal("The data types", (string)content[0]["Doc"]);
            Assert.Equal("DataTypes.ST_Point", (string)content[0]["Content"][0]["Object"]);
            // Two top-level folders whose names begin with Helpers must come out as two distinct
            // names, each beginning with Helpers_.
            string[] helpers = content.Select(n => (string)n["Folder"]).Where(n => n != null && n.StartsWith("Helpers")).ToArray();
            Assert.Equal(2, helpers.Distinct().Count());
            Assert.All(helpers, n => Assert.StartsWith("Helpers_", n));
            JToken motor = content.First(n => (string)n["Object"] == "POUs.FB_Motor");
            // Object names are absolute dotted paths, running from the section through the POU and
            // member down to the accessor.
            Assert.Equal("POUs.FB_Motor.Properties.P_Speed.Accessors.Set", (string)motor["Content"][2]["Content"][1]["Object"]);
            // An excluded object is absent from both the structure and the POUs section.
            Assert.DoesNotContain("FB_Excluded", doc["ProjectStructure"].ToString());
            Assert.Null(doc["POUs"]["FB_Excluded"]);
        }

        [Fact]
        public void LibrariesInformationAndHeaderDescribeTheLibrary()
        {
            JObject doc = ExportDocLib();
            // A resolved library is keyed by name, version and company. A placeholder is keyed by
            // its placeholder name, and its default resolution uses the same key form.
            JToken baseLib = doc["Libraries"]["BaseLib, 1.0.0.0 (ACME)"];
            Assert.Equal("BaseLib", (string)baseLib["Name"]);
            Assert.Equal("1.0.0.0", (string)baseLib["Version"]);
            Assert.Equal("ACME", (string)baseLib["Company"]);
            Assert.Equal("Base", (string)baseLib["Namespace"]);
            Assert.True((bool)baseLib["QualifiedOnly"]);
            Assert.True((bool)baseLib["SystemLibrary"]);
            Assert.True((bool)baseLib["TopLevelNode"]);
            JToken util = doc["Libraries"]["Util"];
            Assert.Equal("Util", (string)util["Placeholder"]);
            Assert.Equal("UtilLib, 2.1.0.0 (ACME)", (string)util["DefaultResolution"]);
            // The resolver's GUID is passed through as text.
            Assert.Equal("0d5e1c7a-0000-4000-8000-0000000000aa", (string)util["ResolverGuid"]);
            Assert.Equal("16", (string)util["Parameters"]["nSize"]["Value"]);
            Assert.False((bool)util["QualifiedOnly"]);

            JToken info = doc["ProjectInformation"];
            // Each information entry gives its value as text, with a Type that names its kind.
            // Categories are joined by a pipe.
            Assert.Equal("version", (string)info["Version"]["Type"]);
            Assert.Equal("1.2.3.4", (string)info["Version"]["Content"]);
            Assert.Equal("bool", (string)info["Released"]["Type"]);
            Assert.Equal("7", (string)info["Build"]["Content"]);
            Assert.Equal("Drives|Motors", (string)info["LibraryCategories"]["Content"]);
            Assert.Equal("date", (string)info["LastModificationDateTime"]["Type"]);

            Assert.Equal("DocLib.library", (string)doc["FileHeader"]["libraryFile"]);
            // Header values are strings, so the flag is the text True.
            Assert.Equal("True", (string)doc["FileHeader"]["primaryProject"]);
            Assert.Equal("2.0.0.0", (string)doc["FileHeader"]["version"]);
        }

        [Fact]
        public void ExternalFilesAreWrittenUnderTheExternalsFolder()
        {
            // The externals folder sits inside a new folder, so the written files can be read back
            // from there.
            string stExternals = Path.Combine(TestHost.NewFolder(), "externals");
            JObject doc = ExportDocLib(stExternals);
            Assert.Equal("readme.txt", (string)doc["ExternalFiles"]["Readme"]["Filename"]);
            Assert.False((bool)doc["ExternalFiles"]["Readme"]["Embedded"]);
            // The non-embedded readme gives the absolute path of its source file. LostFile has no
            // entry at all.
            Assert.EndsWith("Data/readme.txt", (string)doc["ExternalFiles"]["Readme"]["AbsolutePath"]);
            Assert.True((bool)doc["ExternalFiles"]["Logo"]["Embedded"]);
            Assert.Null(doc["ExternalFiles"]["LostFile"]);
            Assert.Equal("Read me first.\n", File.ReadAllText(Path.Combine(stExternals, "readme.txt")));
            Assert.Equal("LOGO", File.ReadAllText(Path.Combine(stExternals, "logo.bin")));
        }

        [Fact]
        public void ObjectsKeepTheirSourceUnlessTheHostDeniesItsExport()
        {
            JObject doc = ExportDocLib();
            Assert.StartsWith("{attribute 'reflection'}", (string)doc["POUs"]["FB_Motor"]["STDeclaration"]);
            Assert.Equal("sState := 'running';", (string)doc["POUs"]["FB_Motor"]["STImplementation"]);
            // FB_Secret's variables are exported, but the host denies its source text, so both
            // source keys are absent.
            JToken secret = doc["POUs"]["FB_Secret"];
            Assert.Equal("nHidden", (string)secret["Variables"][0]["Name"]);
            Assert.Null(secret["STDeclaration"]);
            Assert.Null(secret["STImplementation"]);
        }

        private class Contribution : IDocumentationContribution
        {
            public string Topic { get; set; }
            public string Content { get; set; }
            /// <summary>
            /// This is initialized here so the object initializer below can add to it. That
            /// initializer calls Add on the existing dictionary and does not create one.
            /// </summary>
            public IDictionary<Guid, string> ProjectRelationships { get; set; } = new Dictionary<Guid, string>();
        }

        /// <summary>
        /// A plug-in that documents the empty object "Lost".
        /// </summary>
        private class Contributor : IDocumentationContributor
        {
            public bool CanContributeForObject(int nProjectHandle, Guid objectGuid)
            {
                // Declines every object, so all of this contributor's content comes from
                // CollectContributions.
                return false;
            }

            public IList<IDocumentationContribution> CollectContributions(int nProjectHandle, string stExternalsPath)
            {
                IProject project = CM.Singleton.GetInstance<IProjects>().GetProjectByHandle(nProjectHandle);
                // Finds the root object named Lost; First throws if the project has none.
                Guid lost = ((ObjectManager.HostProject)project).RootObjects.First(o => o.Name == "Lost").ObjectGuid;
                return new IDocumentationContribution[]
                {
                    new Contribution { Topic = "POUs", Content = "{\"POUs\": {\"FB_Motor\": {\"Visu\": \"yes\"}}}" },
                    new Contribution { Topic = "Visualizations", Content = "{\"Visualizations\": {\"V_Main\": {}}}", ProjectRelationships = { { lost, "Visualizations.V_Main" } } },
                };
            }
        }

        [Fact]
        public void ContributionsMergeIntoATopicOrAddOne()
        {
            var engine = TestHost.Start("--noUI");
            // The contributor is registered after the host starts and before the export.
            CM.Singleton.Register(new Contributor());
            JObject doc = TestHost.Export(engine, TestHost.Data("DocLib.library"));
            // Merging into an existing topic adds Visu to FB_Motor and keeps Name. A new topic
            // becomes its own section, and its relationship links it into the structure.
            Assert.Equal("yes", (string)doc["POUs"]["FB_Motor"]["Visu"]);
            Assert.Equal("FB_Motor", (string)doc["POUs"]["FB_Motor"]["Name"]);
            Assert.NotNull(doc["Visualizations"]["V_Main"]);
            Assert.Contains("Visualizations.V_Main", doc["ProjectStructure"].ToString(Formatting.None));
        }
    }
}
