using System;
using System.ComponentModel.Composition;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    /// <summary>Hands out the options window provider, made by MEF only when first asked for.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionWindowProviderFactory
    {
        private readonly Lazy<IOptionWindowProvider> _optionWindowProvider;

        [ImportingConstructor]
        public OptionWindowProviderFactory(Lazy<IOptionWindowProvider> optionWindowProvider)
        {
            _optionWindowProvider = optionWindowProvider;
        }

        public IOptionWindowProvider GetOptionWindowProvider() => _optionWindowProvider.Value;
    }
}
