using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ilrun;
using ReflectionMagic;

namespace Ilrun
{
    /// <summary>
    /// Static class that holds the MSVIL helper used to wire up MSVIL hooks.
    /// </summary>
    public static class MsVilHookup
    {
        static dynamic msVilHelper;
        static bool isVs16;
        /// <summary>
        /// Sets the MSVIL helper as a variable on the static class.
        /// </summary>
        /// <param name="msVilHelper">msVilHelper instance</param>
        public static void SetHelper(dynamic msVilHelper)
        {
            MsVilHookup.msVilHelper = msVilHelper;
            // This must run before GetAppDomain, which reads both fields set here.
            isVs16 = IsVsVersion16(msVilHelper.VilInterpreter.GlobalContext);
        }


        static bool IsVsVersion16(dynamic globalContext)
        {
            // Probes for m_virtualAppDomainsMap. A missing member makes the dynamic binder throw,
            // and that is taken to mean the m_appDomains layout.
            try
            {
                dynamic unused = globalContext.m_virtualAppDomainsMap;
                return true;
            }
            catch
            {
                return false;
            }
        }

        static dynamic GetAppDomain(int appDomainId)
        {
            // find an appdomain that that corresponds to the id we have
            dynamic appDomain = msVilHelper.VilInterpreter.GlobalContext;
            dynamic mapping;
            if (!isVs16)
                mapping = appDomain.m_appDomains;
            else
                mapping = appDomain.m_virtualAppDomainsMap;

            var setOfMatchingAppDomains = (IEnumerable<object>)mapping.Values.RealObject;
            // First throws if no app domain has the requested id.
            var imaAppDomain = setOfMatchingAppDomains.First(
                x => (int)x.AsDynamic().AppDomain.Id == appDomainId);

            return imaAppDomain.AsDynamic();
        }
    }
}
