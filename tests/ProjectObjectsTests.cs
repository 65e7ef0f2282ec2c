/*
 * Checks that a plain project is exported only when DocExportProject is switched on, whether by
 * command-line switch, OEM setting or project information. Also checks how the project's objects
 * are named and where the documentation generator is looked for.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using PELTELOR.ElreVia.Engine;
using PELTELOR.ElreVia.LibManObject;
using Xunit;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.DocExport.Tests
{
    /// <summary>
    /// DocExportProject: plain projects and the objects under devices and applications; and the
    /// path of the documentation generator.
    /// </summary>
    public class ProjectObjectsTests
    {
        [Fact]
        public void PlainProjectIsRefusedWhileDocExportProjectIsOff()
        {
            // Without any of the three sources, the export throws with the invalid-project-type
            // message.
            var ex = Assert.Throws<InvalidOperationException>(() => TestHost.Export(TestHost.Start("--noUI"), TestHost.Data("Plant.project")));
            Assert.Equal(Resources.Error_Internal_InvalidProjectType, ex.Message);
        }

        [Theory]
        [InlineData("switch")]
        [InlineData("oem")]
        [InlineData("information")]
        public void ApplicationObjectsAreExportedWithDeviceAndApplicationPrefix(string stSource)
        {
            // --other is passed where the switch is not, so only the chosen source turns the
            // export on.
            HostEngine engine = TestHost.Start("--noUI", stSource == "switch" ? "--docExportProject" : "--other");
            string stProject = TestHost.Data("Plant.project");
            if (stSource == "oem")
            {
                engine.OEM.SetValue("LibDoc", "DocExportProject", "true");
            }
            else if (stSource == "information")
            {
                // A copy of the project gets the key inserted after each <Info> tag, so the shared
                // test data stays as it is.
                stProject = Path.Combine(TestHost.NewFolder(), "Plant.project");
                File.WriteAllText(stProject, File.ReadAllText(TestHost.Data("Plant.project"))
                    .Replace("<Info>", "<Info>\n    <Bool Key=\"DocExportProject\">true</Bool>"));
            }
            JObject doc = TestHost.Export(engine, stProject);
            // Objects under an application get the device and application names as a prefix, as in
            // Dev_App_PLC_PRG, while FB_Pool is listed under its bare name.
            Assert.Equal("fbPool", (string)doc["POUs"]["Dev_App_PLC_PRG"]["Variables"][0]["Name"]);
            Assert.Equal("Program", (string)doc["POUs"]["Dev_App_PLC_PRG"]["ObjectType"]);
            Assert.Equal("nPool", (string)doc["POUs"]["FB_Pool"]["Variables"][0]["Name"]);
            // The second top-level structure node is the device folder, which holds the
            // application folder and its objects.
            JToken device = doc["ProjectStructure"]["Content"][1];
            Assert.Equal("Dev", (string)device["Folder"]);
            Assert.Equal("App", (string)device["Content"][0]["Folder"]);
            Assert.Equal("POUs.Dev_App_PLC_PRG", (string)device["Content"][0]["Content"][0]["Object"]);
        }

        [Fact]
        public void LibDocExecutableIsTheOemValueOrBesideTheHost()
        {
            HostEngine engine = TestHost.Start("--noUI");
            ILibDocProvider provider = CM.Singleton.GetInstance<ILibDocProvider>();
            string stVersion = typeof(DeclarationModel).Assembly.GetName().Version.ToString();
            // By default the path is the host's bin folder, then DocScripting, then the assembly's
            // version, then libdoc.exe. An OEM value set afterwards is returned by the same
            // provider.
            Assert.Equal(Path.Combine(TestHost.BinFolder, "DocScripting", stVersion, "libdoc.exe"), provider.ExecutablePath);
            engine.OEM.SetValue("LibDoc", "ExecutablePath", "/opt/libdoc/libdoc.exe");
            Assert.Equal("/opt/libdoc/libdoc.exe", provider.ExecutablePath);
        }
    }
}
