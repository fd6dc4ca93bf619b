using System;
using System.ComponentModel.Composition;

namespace DebuggerShared.Visualizer.DataTip_replacement
{
    /// <summary>Hands out the data tip provider to code that is not made by MEF (it asks the component model for this factory).</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DataTipProviderFactory
    {
        private readonly Lazy<IDataTipProvider> _dataTipProvider;

        [ImportingConstructor]
        public DataTipProviderFactory(Lazy<IDataTipProvider> dataTipProvider)
        {
            _dataTipProvider = dataTipProvider;
        }

        public IDataTipProvider GetDataTipProvider() => _dataTipProvider.Value;
    }
}
