/*
 * Produces the JSON documentation of a project. Export checks the handle and project type,
 * rebuilds and compiles through Build, runs ProjectAnalyzer over the project structure and copies
 * its collections into a ProjectDocExport, which is serialized with Newtonsoft.Json. Contributions
 * from documentation contributors first pass name relationships to the analyzer and are then
 * merged into the serialized JSON by topic. A concurrent library change, a serialization error or
 * a failed contribution is reported through the message service instead of thrown, leaving an
 * empty or unmerged result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DocExport
{
	/// <summary>
	/// Implementierung des ElreVia-Hilfe-Export Objektes.
	/// </summary>
	[TypeGuid("{B61A143C-9103-402C-8288-C7164FDB12AC}")]
	internal class JsonDocExporter : IJSONDocExport
	{
		private delegate void VoidDelegate();

		public string Export(int nProjectHandle, string stExternalsPath, Formatting formatting)
		{
			IProject project = APEnvironment.Engine.Projects.GetProjectByHandle(nProjectHandle);
			if (project == null)
			{
				throw new InvalidOperationException(Resources.Error_Internal_InvalidProjectHandle);
			}

			// A project that is not a library is exported only when
			// Common.ExportProjectObjectsAsWell allows it.
			if (!Common.IsLibrary(project.Path) && !Common.ExportProjectObjectsAsWell())
			{
				throw new InvalidOperationException(Resources.Error_Internal_InvalidProjectType);
			}
			// The build runs before the structure is read; the noUI command-line switch is passed
			// on.
			Build(APEnvironment.Engine.CommandLineManager.HasSwitch("noUI"));
			IProjectStructure node = APEnvironment.ObjectMgr.GetProjectStructure(nProjectHandle);
			string result = string.Empty;

			if (node != null)
			{
				ProjectAnalyzer analyzer = new ProjectAnalyzer(node, stExternalsPath);
				ProjectDocExport export = new ProjectDocExport();
				// NodePS and Libraries are set before parsing; the other collections are read only
				// after ParseTreeAndCollectData has filled them.
				export.NodePS = analyzer.ProjectStructure;
				export.Libraries = analyzer.Libraries;
				try
				{
					analyzer.ParseTreeAndCollectData();
				}
				catch (LibraryConcurrenltyChangedException ex)
				{
					APEnvironment.MessageService.Error(ex.Message, "ConcurrentChange");
					// A concurrent library change ends the export with an empty string.
					return result;
				}
				export.POUs = analyzer.POUs;
				export.DataTypes = analyzer.DataTypes;
				export.ProjectInfos = analyzer.ProjectInfos;
				export.FileHeader = analyzer.FileHeader;
				export.GlobalObjects = analyzer.GVLObjects;
				export.InterfaceObjects = analyzer.InterfaceObjects;
				analyzer.CollectDataReferencingProjectStructure();
				export.ExternalFiles = analyzer.ExportExternals();

				try
				{
					IList<IDocumentationContribution> contributions = new LList<IDocumentationContribution>();
					foreach (var contributor in APEnvironment.DocumentationContributorProviders)
					{
						var contribution = contributor.CollectContributions(nProjectHandle, stExternalsPath);
						// Contributors returning null or an empty list add nothing.
						if (contribution != null && contribution.Count > 0)
						{
							contributions.AddRange(contribution);
						}
					}

					// True only when at least one contribution exists and all relationships were
					// applied; otherwise the plain serialized export is returned without merging.
					bool bUpdated = TryUpdateContributionRelationship(analyzer, contributions);

					var jsonFormat = (formatting == Formatting.Indented) ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;

					result = JsonConvert.SerializeObject(export, jsonFormat);
					string s;
					if (bUpdated && TryAddContributionContent(result, contributions, jsonFormat, out s))
					{
						result = s;
					}
				}
				catch (JsonSerializationException ex)
				{
					APEnvironment.MessageService.Error(ex.Message, "DocExport failed");
				}

			}
			return result;
		}

		/// <summary>
		/// Passes each key and value of every contribution's ProjectRelationships to
		/// analyzer.SetAbsoluteName; any exception is reported and turns into false.
		/// </summary>
		private bool TryUpdateContributionRelationship(ProjectAnalyzer analyzer, IList<IDocumentationContribution> contributions)
		{
			try
			{
				if (contributions != null && contributions.Count > 0)
				{
					foreach (IDocumentationContribution contribution in contributions)
					{
						foreach (var item in contribution.ProjectRelationships)
						{
							analyzer.SetAbsoluteName(item.Key, item.Value);
						}
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				APEnvironment.MessageService.Error(ex.Message, "DocExport_ContributionRelationshipFailed");
			}
			return false;
		}

		private bool TryAddContributionContent(string docExportJson, IList<IDocumentationContribution> contributions, Newtonsoft.Json.Formatting formatting, out string finalJson)
		{
			// Starts as the unmerged JSON, so the out value holds usable output even when the
			// merge fails.
			finalJson = docExportJson;

			if (APEnvironment.DocumentationContributorProviders == null)
				return true;
			try
			{
				var originJson = JsonConvert.DeserializeObject(docExportJson) as JObject;
				foreach (IDocumentationContribution contribution in contributions)
				{
					if (!string.IsNullOrEmpty(contribution.Topic) && !string.IsNullOrEmpty(contribution.Content))
					{
						// Each contribution's content is parsed as a JSON object whose property
						// named after the topic holds the part to merge.
						var contributionJson = JsonConvert.DeserializeObject(contribution.Content) as JObject;
						contributionJson = contributionJson[contribution.Topic] as JObject;
						// An existing value that is not an object counts as absent and is replaced
						// below.
						JToken existingContribution = originJson[contribution.Topic] as JObject;
						if (existingContribution != null)
						{
							JsonMergeSettings mergeSettings = new JsonMergeSettings();
							// With these settings, existing {"A":{"x":[1]}} and a contribution
							// {"A":{"x":[2]}} under topic A give {"A":{"x":[1,2]}}; property names
							// match regardless of case, and nulls from the contribution are merged
							// in.
							mergeSettings.MergeArrayHandling = MergeArrayHandling.Concat;
							mergeSettings.PropertyNameComparison = StringComparison.OrdinalIgnoreCase;
							mergeSettings.MergeNullValueHandling = MergeNullValueHandling.Merge;
							(existingContribution as JObject).Merge(contributionJson, mergeSettings);
						}
						else
						{
							originJson[contribution.Topic] = contributionJson;
						}
					}
				}
				finalJson = JsonConvert.SerializeObject(originJson, formatting);
				return true;
			}
			catch (Exception ex)
			{
				APEnvironment.MessageService.Error(ex.Message, "DocExport_ContributionFailed");
			}
			return false;
		}

		/// <summary>
		/// Forces a rebuild, finishes loading the primary project and every project providing a
		/// language model, saves all open editors, then compiles on the primary thread and returns
		/// the compile result.
		/// </summary>
		internal static bool Build(bool bNoUI)
		{
			APEnvironment.LanguageModelMgr.ForceRebuildAll(Guid.Empty);

			IProject primProject = APEnvironment.Engine.Projects.PrimaryProject;
			if (primProject != null)
			{
				Hashtable htbProjectsForCompile = new Hashtable();
				// Worklist keyed by project handle, where false means not yet loaded; each pass
				// loads one false entry and adds unseen projects with ProvidesLanguageModel. For a
				// primary P and two such libraries L1 and L2, the passes load P (adding L1 and
				// L2), then the two libraries in table order, and the fourth pass finds no false
				// entry and stops.
				htbProjectsForCompile[primProject.Handle] = false;
				while (true)
				{
					int handle = -1;
					foreach (DictionaryEntry item in htbProjectsForCompile)
					{
						if ((bool)item.Value == false)
						{
							handle = (int)item.Key;
							break;
						}
					}
					if (handle < 0)
						break;
					IProject proj = APEnvironment.Engine.Projects.GetProjectByHandle(handle);
					APEnvironment.ObjectMgr.FinishLoadProject(proj.Handle);
					htbProjectsForCompile[proj.Handle] = true;
					IProject[] projects = APEnvironment.Engine.Projects.Projects;
					foreach (IProject otherProject in projects)
					{
						if (otherProject.HasAttribute(ProjectAttributes.ProvidesLanguageModel) && !htbProjectsForCompile.ContainsKey(otherProject.Handle))
						{
							htbProjectsForCompile[otherProject.Handle] = false;
						}
					}
				}
				IEditor[] editors = APEnvironment.Engine.EditorManager.GetEditors();
				foreach (IEditor editor in editors)
				{
					editor.Save(true);
				}
			}
			bool bResult = false;
			// The compile runs through InvokeInPrimaryThread; an InvalidOperationException from
			// Compile leaves the result false.
			APEnvironment.Engine.InvokeInPrimaryThread(new VoidDelegate(delegate
			{
				try
				{
					bResult = APEnvironment.LanguageModelMgr.Compile(Guid.Empty);
				}
				catch (InvalidOperationException)
				{
				}
			}), null, !bNoUI);
			return bResult;
		}
	}
}
