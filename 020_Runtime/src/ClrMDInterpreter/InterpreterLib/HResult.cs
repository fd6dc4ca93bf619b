/*
 * Converts HRESULTs to exceptions and back through Marshal, and tests success by sign: any
 * non-negative code passes Succeeded, yet AssertedCheckHR throws for every code but S_OK.
 */
namespace Ilrun
{
    using System;
    using System.Runtime.InteropServices;

    internal static class HRUtility
    {
        internal static void AssertedCheckHR(HResult hr)
        {
            if (hr != HResult.S_OK)
            {
                throw GetExceptionForHR(hr);
            }
        }

        internal static void AssertedCheckHR(int hr)
        {
            AssertedCheckHR((HResult)hr);
        }

        internal static bool Succeeded(HResult hr)
        {
            return (int)hr >= 0;
        }

        internal static bool Failed(HResult hr)
        {
            return (int)hr < 0;
        }

        internal static Exception GetExceptionForHR(HResult hr)
        {
            // Passing IntPtr(-1) makes Marshal ignore thread error info and build the exception
            // from the code alone.
            Exception e = Marshal.GetExceptionForHR((int)hr, new IntPtr(-1));
            return e;
        }

        internal static HResult GetHRForException(Exception e)
        {
            return (HResult)Marshal.GetHRForException(e);
        }

        internal static TDest AssertedCast<TDest>(object obj)
        {
            return (TDest)obj;
        }
    }
}
