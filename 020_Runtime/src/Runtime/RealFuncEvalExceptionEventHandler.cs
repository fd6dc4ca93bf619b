/*
 * Defines a public delegate whose handlers receive a sequence number, an int hr, an error string
 * and a willRetry flag.
 */
namespace Ilrun
{
    public delegate void RealFuncEvalExceptionEventHandler(int sequenceNum, int hr, string error, bool willRetry);
}
