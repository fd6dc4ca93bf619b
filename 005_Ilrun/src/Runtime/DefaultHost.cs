/*
 * Defines an abstract host that adds a static-field repository to DefaultHost: every constructor
 * stores the given StaticFieldRepository for the overridden property, and the shorter constructors
 * supply a new slot factory, virtual dispatch resolver and resource assembly manager.
 */
namespace Ilrun
{
    internal abstract class DefaultStaticHost : DefaultHost
    {
        private StaticFieldRepository m_sfr;

        protected override StaticFieldRepository StaticFieldRepository
        {
            get { return m_sfr; }
        }

        public DefaultStaticHost(StaticFieldRepository sfr, System.Reflection.Adds.ITypeUniverse universe) : this(sfr, new DefaultSlotFactory(), universe, new VirtualDispatchResolver2(), new ResourceAssemblyManager()) { }

        public DefaultStaticHost(StaticFieldRepository sfr, System.Reflection.Adds.ITypeUniverse universe, DefaultSlotFactory fac) : this(sfr, fac, universe, new VirtualDispatchResolver2(), new ResourceAssemblyManager()) { }

        public DefaultStaticHost(StaticFieldRepository sfr, DefaultSlotFactory fac, System.Reflection.Adds.ITypeUniverse u, IVirtualDispatchResolver vdr, ResourceAssemblyManager ram) : base(fac, u, vdr, ram)
        {
            m_sfr = sfr;
        }
    }
}
