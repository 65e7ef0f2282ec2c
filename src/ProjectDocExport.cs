using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PELTELOR.ElreVia.DocExport
{
	/// <summary>
	/// Stores the content of a library document (i.e. the text having been exported with the command
	/// "Export documentation" or with the IDocumentation interface).
	/// </summary>
	[DataContract]
	internal class ProjectDocExport
 	{
		#region Properties
		/// <summary>
		/// Header info of the exported document
		/// </summary>
		[DataMember(Order = 0, Name = "FileHeader")] 
		public Dictionary<string, string> FileHeader { get; set; }

		/// <summary>
		/// Object that stores the content of the Project Information of an application.
		/// </summary>
		[DataMember(Order = 1, Name = "ProjectInformation")]
		public Dictionary<string, ProjectInfoValue> ProjectInfos { get; set; }

		/// <summary>
		/// Nodes of an application's project structure
		/// </summary>
		[DataMember(Order = 2, Name = "ProjectStructure")]
		public INode NodePS { get; set; }
		/// <summary>
		/// Dictionary of library nodes, which contain documents that were imported as library references in the application.
		/// </summary>
		[DataMember(Order = 3, Name = "Libraries")]
		public Dictionary<string, LibraryNode> Libraries { get; set; }
		/// <summary>
		/// Dictionary of Data types of an application
		/// </summary>
		[DataMember(Order = 4, Name = "DataTypes")]
		public Dictionary<string, AbstractDataTypeNode> DataTypes { get; set; }
		/// <summary>
		/// Dictionary of InterfaceObjects of an application
		/// </summary>
		[DataMember(Order = 5, Name = "Interfaces")]
		public Dictionary<string, InterfaceObjectNode> InterfaceObjects { get; set; }
		/// <summary>
		/// Dictionary of GlobalObjects of an application
		/// </summary>
		[DataMember(Order = 6, Name = "GlobalObjects")]
		public Dictionary<string, GVLObjectNode> GlobalObjects { get; set; }
		/// <summary>
		/// Dictionary of ProgramOrganizationalUnit objects of an application
		/// </summary>
		[DataMember(Order = 7, Name = "POUs")]
		public Dictionary<string, POUNode> POUs { get; set; }
		/// <summary>
		/// Dictionary of external files of an application
		/// </summary>
		[DataMember(Order = 8, Name = "ExternalFiles")]
		public Dictionary<string, ExternalFile> ExternalFiles { get; set; }

		/// <summary>
		/// Determines whether the ExternalFiles object should be serialized.
		/// </summary>
		/// <returns>True, if the object is not null and not empty, otherwise false.</returns>
		public bool ShouldSerializeExternalFiles()
		{
			// Newtonsoft.Json calls ShouldSerializeExternalFiles by naming convention, so the
			// "ExternalFiles" key is left out when the dictionary is null or empty.
			// DataContractJsonSerializer ignores this method.
			return ExternalFiles != null && ExternalFiles.Count > 0;
		}
		#endregion
	}

	/// <summary>
	/// Stores the content of the project information of a elrevia application. 
	/// Also stores the type of an entry described by Content (e.g. comment, version..) 
	/// </summary>
	[DataContract]
	internal class ProjectInfoValue
	{
		#region public methods
		/// <summary>
		/// The DataMember Name values are the keys in the exported document, so renaming a property
		/// does not change the output. Changing a Name does.
		/// </summary>
		[DataMember(Order = 0, Name = "Content")]
		public string Content { get; set; }
		/// <summary>
		/// Order fixes the sequence of members in the output: Content is always written before
		/// Type.
		/// </summary>
		[DataMember(Order = 1, Name = "Type")]
		public string Type { get; set; }

		/// <summary>
		/// Parameterless constructor kept for deserializers that create the object first and then
		/// set its properties.
		/// </summary>
		public ProjectInfoValue() { }

		public ProjectInfoValue(string stContent, string stType)
		{
			Content = stContent;
			Type = stType;
		}
		#endregion
	}
}
