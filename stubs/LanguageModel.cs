// Stand-in for the host IDE: its language model manager. Its compile reads the declarations of
// the open projects into signatures (see Compiler.cs) and keeps them in precompile contexts: the
// pool objects of the primary project, each application, and each library.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ObjectManager;

namespace PELTELOR.ElreVia.LanguageModelManager
{
    /// <summary>
    /// The signatures of one context, by object and by name, and the sub-signatures (methods and
    /// property accessors) of each POU or interface.
    /// </summary>
    public class HostPreCompileContext : IPreCompileContext2
    {
        private readonly Dictionary<Guid, Signature> _byGuid = new Dictionary<Guid, Signature>();
        private readonly Dictionary<string, Signature> _byName = new Dictionary<string, Signature>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Guid, List<ISignature>> _subSignatures = new Dictionary<Guid, List<ISignature>>();

        public HostPreCompileContext(HostLanguageModelManager manager, HostProject project, Guid applicationGuid, HostPreCompileContext pool)
        {
            Manager = manager;
            Project = project;
            ApplicationGuid = applicationGuid;
            Pool = pool;
        }

        public HostLanguageModelManager Manager { get; }

        public HostProject Project { get; }

        public Guid ApplicationGuid { get; }

        /// <summary>
        /// For an application, the context of the pool objects that it sees too.
        /// </summary>
        public HostPreCompileContext Pool { get; }

        public string LibraryPath
        {
            get { return Project.Id; }
        }

        internal void Add(Signature signature, HostObject owner)
        {
            _byGuid[signature.ObjectGuid] = signature;
            if (owner == null)
            {
                _byName[signature.OrgName] = signature;
                return;
            }
            if (!_subSignatures.TryGetValue(owner.ObjectGuid, out List<ISignature> subSignatures))
                _subSignatures[owner.ObjectGuid] = subSignatures = new List<ISignature>();
            subSignatures.Add(signature);
        }

        public ISignature GetSignature(string stName)
        {
            _byName.TryGetValue(stName, out Signature signature);
            return signature;
        }

        /// <summary>
        /// The signature of an object of this context, of the pool that it sees, or of a library
        /// that it references; null for another object.
        /// </summary>
        public ISignature GetSignature(Guid objectGuid)
        {
            return Find(objectGuid, new HashSet<HostPreCompileContext>())?.GetOwnSignature(objectGuid);
        }

        /// <summary>
        /// The sub-signatures of an object that the context sees (none for one without); null for
        /// another object.
        /// </summary>
        public ISignature[] GetSubSignatures(Guid objectGuid)
        {
            HostPreCompileContext context = Find(objectGuid, new HashSet<HostPreCompileContext>());
            if (context == null)
                return null;
            return context._subSignatures.TryGetValue(objectGuid, out List<ISignature> subSignatures) ? subSignatures.ToArray() : new ISignature[0];
        }

        internal ISignature GetOwnSignature(Guid objectGuid)
        {
            _byGuid.TryGetValue(objectGuid, out Signature signature);
            return signature;
        }

        private HostPreCompileContext Find(Guid objectGuid, HashSet<HostPreCompileContext> visited)
        {
            if (!visited.Add(this))
                return null;
            if (_byGuid.ContainsKey(objectGuid))
                return this;
            HostPreCompileContext found = Pool?.Find(objectGuid, visited);
            foreach (HostLibManItem item in Project.LibMan.Items)
            {
                if (found == null && item.Library != null)
                    found = Manager.GetLibraryContext(item.Library)?.Find(objectGuid, visited);
            }
            return found;
        }

        public IPrecompileScope CreatePrecompileScope(Guid objectGuid)
        {
            return new HostPrecompileScope(this);
        }
    }

    /// <summary>
    /// Finds names as seen from one context.
    /// </summary>
    public class HostPrecompileScope : IPrecompileScope2
    {
        private readonly HostPreCompileContext _context;

        public HostPrecompileScope(HostPreCompileContext context)
        {
            _context = context;
        }

        /// <summary>
        /// A plain name is looked up in the context (and an application's pool), then in the
        /// referenced libraries that need no qualification, depth first; "Ns.Name" in the
        /// referenced library with that namespace.
        /// </summary>
        public ISignature FindSignatureGlobal(IExpression name)
        {
            if (name is ICompoAccessExpression compoAccess)
            {
                string stNamespace = compoAccess.Left.ToString();
                foreach (HostLibManItem item in _context.Project.LibMan.Items)
                {
                    if (item.Library != null && string.Equals(item.Namespace, stNamespace, StringComparison.OrdinalIgnoreCase))
                        return _context.Manager.GetLibraryContext(item.Library)?.GetSignature(compoAccess.Right.ToString());
                }
                return null;
            }
            string stName = name.ToString();
            ISignature signature = _context.GetSignature(stName) ?? _context.Pool?.GetSignature(stName);
            return signature ?? FindInLibraries(_context.Project, stName, new HashSet<HostProject>());
        }

        private ISignature FindInLibraries(HostProject project, string stName, HashSet<HostProject> visited)
        {
            foreach (HostLibManItem item in project.LibMan.Items)
            {
                if (item.Library == null || item.QualifiedOnly || !visited.Add(item.Library))
                    continue;
                ISignature signature = _context.Manager.GetLibraryContext(item.Library)?.GetSignature(stName)
                    ?? FindInLibraries(item.Library, stName, visited);
                if (signature != null)
                    return signature;
            }
            return null;
        }
    }

    /// <summary>
    /// The language model manager of the stand-in host.
    /// </summary>
    public class HostLanguageModelManager : ILanguageModelManager17
    {
        private readonly ProjectManager _projects;
        private readonly List<HostPreCompileContext> _contexts = new List<HostPreCompileContext>();

        public HostLanguageModelManager(ProjectManager projects)
        {
            _projects = projects;
        }

        /// <summary>
        /// The first error of the last compile, or null.
        /// </summary>
        public string FirstError { get; private set; }

        public IPreCompileContext[] PrecompileContexts
        {
            get { return _contexts.Where(c => c.Project.Primary && c.ApplicationGuid != Guid.Empty).ToArray(); }
        }

        public IPreCompileContext[] LibraryContexts
        {
            get { return _contexts.Where(c => !c.Project.Primary).ToArray(); }
        }

        public IPreCompileContext GetPrecompileContext(Guid applicationGuid)
        {
            return _contexts.FirstOrDefault(c => c.Project.Primary && c.ApplicationGuid == applicationGuid);
        }

        internal HostPreCompileContext GetLibraryContext(HostProject library)
        {
            return _contexts.FirstOrDefault(c => c.Project == library);
        }

        public ISignature FindSignature(Guid objectGuid, out IPreCompileContext context)
        {
            foreach (HostPreCompileContext candidate in _contexts)
            {
                ISignature signature = candidate.GetOwnSignature(objectGuid);
                if (signature != null)
                {
                    context = candidate;
                    return signature;
                }
            }
            context = null;
            return null;
        }

        public bool IsExcludedFromBuild(int nProjectHandle, Guid objectGuid)
        {
            HostObject obj = _projects.GetOpenProject(nProjectHandle).FindObject(objectGuid);
            return obj != null && obj.ExcludeFromBuild;
        }

        public void ForceRebuildAll(Guid applicationGuid)
        {
            _contexts.Clear();
        }

        /// <summary>
        /// Compiles every project that provides the language model; false when a declaration
        /// could not be read (FirstError names the first).
        /// </summary>
        public bool Compile(Guid applicationGuid)
        {
            _contexts.Clear();
            var errors = new List<string>();
            foreach (HostProject project in _projects.OpenProjects.Where(p => p.HasAttribute(ProjectAttributes.ProvidesLanguageModel)))
            {
                var pool = new HostPreCompileContext(this, project, Guid.Empty, null);
                _contexts.Add(pool);
                var applications = new Dictionary<HostObject, HostPreCompileContext>();
                var propertyFlags = new Dictionary<HostObject, SignatureFlag>();
                foreach (HostObject obj in project.Objects.Where(o => !o.ExcludeFromBuild))
                {
                    HostObject application = project.Primary ? obj.Application : null;
                    HostPreCompileContext context = pool;
                    if (application != null && !applications.TryGetValue(application, out context))
                    {
                        context = new HostPreCompileContext(this, project, application.ObjectGuid, pool);
                        applications[application] = context;
                        _contexts.Add(context);
                    }
                    try
                    {
                        CompileObject(obj, context, propertyFlags);
                    }
                    catch (CompileException ex)
                    {
                        errors.Add(ex.Message);
                    }
                }
            }
            FirstError = errors.FirstOrDefault();
            return errors.Count == 0;
        }

        private static void CompileObject(HostObject obj, HostPreCompileContext context, Dictionary<HostObject, SignatureFlag> propertyFlags)
        {
            string stLibraryPath = context.LibraryPath;
            HostObject owner = obj.Parent?.Kind == "Property" ? obj.Parent.Parent : obj.Parent;
            switch (obj.Kind)
            {
                case "POU":
                case "DUT":
                case "GVL":
                case "Interface":
                    context.Add(DeclarationReader.Read(obj.Declaration, (DeclarationKind)Enum.Parse(typeof(DeclarationKind), obj.Kind, true), obj.Name,
                        obj.ObjectGuid, stLibraryPath), null);
                    break;
                case "Method":
                    context.Add(DeclarationReader.Read(obj.Declaration, DeclarationKind.Method, obj.Name, obj.ObjectGuid, stLibraryPath), owner);
                    break;
                case "Property":
                    // The property adds its variable to the signature of its POU or interface; its
                    // modifiers go to its accessors.
                    Signature property = DeclarationReader.Read(obj.Declaration, DeclarationKind.Property, obj.Name, obj.ObjectGuid, stLibraryPath);
                    propertyFlags[obj] = property.Flags;
                    (context.GetSignature(owner.ObjectGuid) as Signature)?.Variables.AddRange(property.Variables);
                    break;
                case "Get":
                case "Set":
                    Signature accessor = DeclarationReader.Read(obj.Declaration, DeclarationKind.Accessor, "__" + obj.Kind.ToLowerInvariant() + obj.Parent.Name,
                        obj.ObjectGuid, stLibraryPath);
                    propertyFlags.TryGetValue(obj.Parent, out SignatureFlag flags);
                    accessor.Flags |= flags;
                    context.Add(accessor, owner);
                    break;
            }
        }

        public IScanner CreateScanner(string stText, bool bComments, bool bWhitespace, bool bPragmas, bool bLineEnds)
        {
            return new Scanner(stText, bComments, bWhitespace, bPragmas, bLineEnds);
        }

        public IParser CreateParser(IScanner scanner)
        {
            return new Parser(scanner);
        }
    }
}
