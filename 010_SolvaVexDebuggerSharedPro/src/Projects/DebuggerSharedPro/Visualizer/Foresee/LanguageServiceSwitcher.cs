/*
 * Temporarily swaps the C# and VB language entries inside a debug process's expression evaluator
 * data item, for the lifetime of one object. The constructor captures both original entries and
 * then calls Switch, and Dispose calls SwitchBack, so a using block scopes the swap. The
 * subclasses reach the stored entries in different ways, and because they use dynamic, wrong
 * member names only fail at run time.
 */
using System;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Evaluation;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Foresee
{
    internal abstract class LanguageServiceSwitcher : IDisposable
    {
        protected static DkmCompilerId CSharp = new DkmCompilerId(DkmVendorId.Microsoft, DkmLanguageId.CSharp);
        protected static DkmCompilerId VBNet = new DkmCompilerId(DkmVendorId.Microsoft, DkmLanguageId.VB);

        protected readonly dynamic _eeDataItem, _csharpInfo, _vbNetInfo;

        public LanguageServiceSwitcher(DkmProcess activeProcess)
        {
            // These fields must be set before Switch runs, because the overrides read them while
            // the derived constructors have not yet run.
            _eeDataItem = activeProcess.GetEEItem();
            _csharpInfo = _eeDataItem.GetLanguageInfo(CSharp);
            _vbNetInfo = _eeDataItem.GetLanguageInfo(VBNet);

            Switch();
        }

        public void Dispose()
        {
            SwitchBack();
        }

        protected abstract void Switch();
        protected abstract void SwitchBack();
    }

    internal class LanguageServiceSwitcher2013 : LanguageServiceSwitcher
    {
        public LanguageServiceSwitcher2013(DkmProcess activeProcess) : base(activeProcess)
        {
      }

        protected override void Switch()
        {
            // Only the C# slot is overwritten. SwitchBack restores it from the value captured at
            // construction.
            _eeDataItem.m_csharpInfo = _vbNetInfo;
        }

        protected override void SwitchBack()
        {
            _eeDataItem.m_csharpInfo = _csharpInfo;
        }
    }

    internal class LanguageServiceSwitcher2015 : LanguageServiceSwitcher
    {
        public LanguageServiceSwitcher2015(DkmProcess activeProcess) : base(activeProcess)
        {
      }

        protected override void Switch()
        {
            // Both dictionary entries are exchanged here, unlike the 2013 variant, which only
            // overwrites the C# slot.
            _eeDataItem.m_languageInfoDict[CSharp] = _vbNetInfo;
            _eeDataItem.m_languageInfoDict[VBNet] = _csharpInfo;
        }

        protected override void SwitchBack()
        {
            _eeDataItem.m_languageInfoDict[CSharp] = _csharpInfo;
            _eeDataItem.m_languageInfoDict[VBNet] = _vbNetInfo;
        }
    }
}
