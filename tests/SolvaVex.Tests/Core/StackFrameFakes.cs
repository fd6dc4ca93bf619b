using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;

namespace SolvaVex.Tests.Core
{
    // A debugger stack frame as Visual Studio's debugger hands it over: it has a source file and a current statement.
    internal class FakeStackFrame : IDebugStackFrame2
    {
        private readonly FakeDocumentContext _context;

        public FakeStackFrame(string fileName, TEXT_POSITION begin, TEXT_POSITION end)
        {
            _context = new FakeDocumentContext(fileName, begin, end);
        }

        public int GetDocumentContext(out IDebugDocumentContext2 ppCxt) { ppCxt = _context; return VSConstants.S_OK; }
        public int GetCodeContext(out IDebugCodeContext2 ppCodeCxt) { ppCodeCxt = null; return VSConstants.E_NOTIMPL; }
        public int GetName(out string pbstrName) { pbstrName = null; return VSConstants.E_NOTIMPL; }
        public int GetInfo(enum_FRAMEINFO_FLAGS dwFieldSpec, uint nRadix, FRAMEINFO[] pFrameInfo) => VSConstants.E_NOTIMPL;
        public int GetPhysicalStackRange(out ulong paddrMin, out ulong paddrMax) { paddrMin = paddrMax = 0; return VSConstants.E_NOTIMPL; }
        public int GetExpressionContext(out IDebugExpressionContext2 ppExprCxt) { ppExprCxt = null; return VSConstants.E_NOTIMPL; }
        public int GetLanguageInfo(ref string pbstrLanguage, ref Guid pguidLanguage) => VSConstants.E_NOTIMPL;
        public int GetDebugProperty(out IDebugProperty2 ppProperty) { ppProperty = null; return VSConstants.E_NOTIMPL; }
        public int EnumProperties(enum_DEBUGPROP_INFO_FLAGS dwFields, uint nRadix, ref Guid guidFilter, uint dwTimeout, out uint pcelt, out IEnumDebugPropertyInfo2 ppEnum) { pcelt = 0; ppEnum = null; return VSConstants.E_NOTIMPL; }
        public int GetThread(out IDebugThread2 ppThread) { ppThread = null; return VSConstants.E_NOTIMPL; }
    }

    internal class FakeDocumentContext : IDebugDocumentContext2
    {
        private readonly string _fileName;
        private readonly TEXT_POSITION _begin;
        private readonly TEXT_POSITION _end;

        public FakeDocumentContext(string fileName, TEXT_POSITION begin, TEXT_POSITION end)
        {
            _fileName = fileName;
            _begin = begin;
            _end = end;
        }

        public int GetName(enum_GETNAME_TYPE gnType, out string pbstrFileName)
        {
            pbstrFileName = gnType == enum_GETNAME_TYPE.GN_FILENAME ? _fileName : null;
            return pbstrFileName == null ? VSConstants.E_NOTIMPL : VSConstants.S_OK;
        }

        public int GetStatementRange(TEXT_POSITION[] pBegPosition, TEXT_POSITION[] pEndPosition)
        {
            pBegPosition[0] = _begin;
            pEndPosition[0] = _end;
            return VSConstants.S_OK;
        }

        public int GetDocument(out IDebugDocument2 ppDocument) { ppDocument = null; return VSConstants.E_NOTIMPL; }
        public int EnumCodeContexts(out IEnumDebugCodeContexts2 ppEnumCodeCxts) { ppEnumCodeCxts = null; return VSConstants.E_NOTIMPL; }
        public int GetLanguageInfo(ref string pbstrLanguage, ref Guid pguidLanguage) => VSConstants.E_NOTIMPL;
        public int GetSourceRange(TEXT_POSITION[] pBegPosition, TEXT_POSITION[] pEndPosition) => VSConstants.E_NOTIMPL;
        public int Compare(enum_DOCCONTEXT_COMPARE compare, IDebugDocumentContext2[] rgpDocContextSet, uint dwDocContextSetLen, out uint pdwDocContext) { pdwDocContext = 0; return VSConstants.E_NOTIMPL; }
        public int Seek(int nCount, out IDebugDocumentContext2 ppDocContext) { ppDocContext = null; return VSConstants.E_NOTIMPL; }
    }
}
