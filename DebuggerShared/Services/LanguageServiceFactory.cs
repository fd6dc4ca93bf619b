using System;
using System.ComponentModel.Composition;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Services
{
    [Export(typeof(ILanguageServiceFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LanguageServiceFactory : ILanguageServiceFactory
    {
        private readonly Lazy<ILanguageServiceVersionSpecific> _languageService;

        [ImportingConstructor]
        public LanguageServiceFactory(DebugController debugController)
        {
            _languageService = new Lazy<ILanguageServiceVersionSpecific>(() => new LanguageService(debugController));
        }

        public ILanguageServiceVersionSpecific GetOrCreate() => _languageService.Value;
    }
}
