using System.Collections.Generic;
using System.Reflection.Adds;
using Ilrun.Tracking;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    /// <summary>
    /// The host the interpreter runs in when it is started on its own: metadata from the metadata reader over the
    /// given assemblies (cached by <see cref="CachedReflectionFactory"/>), statics in a <see cref="StaticFieldRepository"/>,
    /// and the memory epochs and <see cref="ExecutionTracker"/> that snapshots are kept under.
    /// <code>var vm = new VirtualMachine(new InterpreterHost(paths)); Slot result = vm.ExecuteMethod(method, new CallArgs(null, args));</code>
    /// </summary>
    internal class InterpreterHost : DefaultHost
    {
        private readonly StaticFieldRepository m_statics = new StaticFieldRepository();
        private readonly ExecutionTracker m_tracker = new ExecutionTracker();
        private int m_currentEpoch;
        private int m_maxEpoch;

        public InterpreterHost(ITypeUniverse universe)
            : base(universe)
        {
        }

        /// <summary>A host over the assemblies in <paramref name="assemblyPaths"/> (and the framework beside mscorlib).</summary>
        public InterpreterHost(IEnumerable<string> assemblyPaths)
            : this(LoadUniverse(assemblyPaths))
        {
        }

        protected override StaticFieldRepository StaticFieldRepository
        {
            get { return m_statics; }
        }

        internal override Assembly ResolveAssemblyNoThrowOnError(AssemblyName name)
        {
            return TypeUniverse.ResolveAssembly(name, false);
        }

        /// <summary>Starts a new epoch, after every epoch seen so far.</summary>
        public override void AdvanceMemoryEpoch()
        {
            m_currentEpoch = ++m_maxEpoch;
        }

        /// <summary>Goes back to an earlier epoch; later epochs stay counted, so the next one is new.</summary>
        public override void RewindMemoryEpoch(int epoch)
        {
            m_currentEpoch = epoch;
        }

        public override int CurrentMemoryEpoch
        {
            get { return m_currentEpoch; }
        }

        public override int MaxMemoryEpoch
        {
            get { return m_maxEpoch; }
        }

        public override ExecutionTracker ExecutionTracker
        {
            get { return m_tracker; }
        }

        private static ITypeUniverse LoadUniverse(IEnumerable<string> assemblyPaths)
        {
            var paths = new List<string>(assemblyPaths);
            var universe = new DefaultUniverse(paths, new CachedReflectionFactory());
            foreach (string path in paths)
            {
                universe.LoadAssemblyFromFile(path);
            }
            return universe;
        }
    }
}
