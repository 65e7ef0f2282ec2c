/*
 * Gives the exporter static access to platform services. APEnvironment holds one DependencyBag,
 * created on the first property read; its constructor asks the component model to inject the
 * attributed properties, and each APEnvironment property then reads the matching provider's Value
 * on every call. The version-compatibility manager and the documentation contributors are injected
 * as optional.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VersionCompatibilityManager;

namespace PELTELOR.ElreVia.DocExport
{
	internal static class APEnvironment
	{
		/// <summary>
		/// Lazy with the default constructor is thread-safe and creates a single bag, so injection
		/// happens once, at the first access to any property.
		/// </summary>
		static readonly Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => new DependencyBag());

		public static IMessageServiceWithKeys MessageService => s_bag.Value.MessageServiceProvider.Value;

		public static IWinFormWrapper FrameForm => s_bag.Value.FrameFormProxy.FrameForm;

		public static string ProfileName => s_bag.Value.ProfileInformation.ProfileName;

		public static IObjectManager11 ObjectMgr => s_bag.Value.ObjectMgrProvider.Value;

		public static IManagedLibraryManager ManagedLibraryMgr => s_bag.Value.ManagedLibraryMgrProvider.Value;

		public static ILibraryLoader3 LibraryLoader => s_bag.Value.LibraryLoaderProvider.Value;

		public static IVersionCompatibilityManager2 VersionCompatibilityMgrOrNull => s_bag.Value.VersionCompatibilityMgrProvider.Value;

		public static IEngine9 Engine => s_bag.Value.EngineProvider.Value;

		public static ILanguageModelManager17 LanguageModelMgr => s_bag.Value.LanguageModelMgrProvider.Value;

		public static ICompiledLibraryCreator CompiledLibraryCreator => s_bag.Value.CompiledLibraryCreatorProvider.Value;

		public static System.Collections.Generic.IEnumerable<IDocumentationContributor> DocumentationContributorProviders => s_bag.Value.DocumentationContributorProvider.Value;
	}

	internal class DependencyBag : IDependencyInjectable
	{
		public DependencyBag()
		{
			// Fills this instance's properties that carry the inject attributes; InjectionComplete
			// below is the matching callback and does nothing here.
			Core.ComponentModel.ComponentModel.Singleton.InjectDependencies(this, GetType());
		}

		public void InjectionComplete()
		{
		}

		/// <summary>
		/// Shared providers are stored here, and APEnvironment reads their Value at each access
		/// instead of caching it.
		/// </summary>
		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IObjectManager11> ObjectMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IManagedLibraryManager> ManagedLibraryMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ILibraryLoader3> LibraryLoaderProvider { get; private set; }

		[InjectSingleInstance(Shared = true, Optional = true)]
		public ISharedSingleInstanceProvider<IVersionCompatibilityManager2> VersionCompatibilityMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IEngine9> EngineProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ILanguageModelManager17> LanguageModelMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IMessageServiceWithKeys> MessageServiceProvider { get; private set; }

		[InjectFrameForm]
		public IWinFormWrapperProxy FrameFormProxy { get; private set; }

		[InjectActiveProfile]
		public IProfileInformation ProfileInformation { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ICompiledLibraryCreator> CompiledLibraryCreatorProvider { get; private set; }


		/// <summary>
		/// Optional multiple-instance injection; JsonDocExporter iterates every contributor it
		/// yields.
		/// </summary>
		[InjectMultipleInstances(Shared = true, Optional = true)]
		public ISharedMultipleInstancesProvider<IDocumentationContributor> DocumentationContributorProvider { get; private set; }
	}
}
