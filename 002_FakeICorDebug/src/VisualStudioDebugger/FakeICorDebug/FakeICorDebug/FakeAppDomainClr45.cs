/*
 * Extends FakeAppDomain with ICorDebugAppDomain3 by asking the real app domain for cached WinRT
 * types and wrapping each result again. Both methods empty the real enumerator in one Next call
 * sized by its GetCount. Each returned ICorDebugType is turned, through CorType.LmrType, into a
 * FakeType bound to this process. A new enumerator over the converted array is returned.
 */
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class FakeAppDomainClr45 : FakeAppDomain, ICorDebugAppDomain3
    {
        internal FakeAppDomainClr45(FakeProcess process, CorAppDomain realAppDomain) : base(process, realAppDomain) {}
        
        public void GetCachedWinRTTypesForIIDs(uint cReqTypes, Guid[] iidsToResolve, out ICorDebugTypeEnum ppTypesEnum)
        {
            ICorDebugTypeEnum enumReal;
            // If the real domain does not implement ICorDebugAppDomain3, the as-cast gives null
            // and the next call throws NullReferenceException.
            var realAppDomain3 = (m_realAppDomain.ICorDebugAppDomain as ICorDebugAppDomain3);
            realAppDomain3.GetCachedWinRTTypesForIIDs(cReqTypes, iidsToResolve, out enumReal);
            uint celt, cceltf;
            enumReal.GetCount(out celt);
            var realElements = new ICorDebugType[celt];
            enumReal.Next(celt, realElements, out cceltf);
            // Sized by the fetched count, so a short fetch gives a correspondingly shorter
            // enumeration.
            var fakeElements = new ICorDebugType[cceltf];
            for (uint i = 0; i < cceltf; i++)
            {
                fakeElements[i] = new FakeType(new CorType(realElements[i], m_realAppDomain).LmrType, m_process);
            }
            ppTypesEnum = new FakeTypeEnum(fakeElements);
        }

        public void GetCachedWinRTTypes(out ICorDebugGuidToTypeEnum ppGuidToTypeEnum)
        {
            ICorDebugGuidToTypeEnum enumReal;
            var realAppDomain3 = (m_realAppDomain.ICorDebugAppDomain as ICorDebugAppDomain3);
            realAppDomain3.GetCachedWinRTTypes(out enumReal);
            uint celt, cceltf;
            enumReal.GetCount(out celt);
            var realElements = new CorDebugGuidToTypeMapping[celt];
            enumReal.Next(celt, realElements, out cceltf);
            var fakeElements = new CorDebugGuidToTypeMapping[cceltf];
            for (uint i = 0; i < cceltf; i++)
            {
                // Each mapping keeps its IID; only the type is replaced with a FakeType.
                fakeElements[i] = new CorDebugGuidToTypeMapping(realElements[i].iid, new FakeType(new CorType(realElements[i].pType, m_realAppDomain).LmrType, m_process));
            }
            ppGuidToTypeEnum = new FakeGuidToTypeEnum(fakeElements);
        }
    }
}
