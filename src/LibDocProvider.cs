/*
 * Resolves the path of the libdoc executable. An OEM customization value under section "LibDoc",
 * key "ExecutablePath", takes precedence; otherwise the path is built under the component root
 * folder.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.LibManObject;
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Reflection;
using Newtonsoft.Json;

namespace PELTELOR.ElreVia.DocExport
{
	[TypeGuid("{1AE75DB6-1F40-431E-A99F-1C34A7DA78AC}")]
	public class LibDocProvider : ILibDocProvider
	{
		public string ExecutablePath
		{
			get
			{
				if (APEnvironment.Engine.OEMCustomization.HasValue("LibDoc", "ExecutablePath"))
				{
					return (string)APEnvironment.Engine.OEMCustomization.GetValue("LibDoc", "ExecutablePath");
				}
				string versionString = System.Reflection.Assembly.GetAssembly(GetType()).GetName().Version.ToString();
				return System.IO.Path.Combine(PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.RootFolder, "DocScripting", versionString, "libdoc.exe");
			}
		}
	}
}
