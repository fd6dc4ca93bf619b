/*
 * Answers the client's handshake GET with the fixed pair (true, "OK") that the client checks for,
 * logging each call to the console.
 */
using System;
using System.Web.Http;

namespace SolvaVex.GlassTarget.Ipc.Server
{
    [RoutePrefix("Meta")]
    public class MetaController : ApiController
    {
        [Route("Handshake")]
        [HttpGet]
        public (bool, string) Handshake()
        {
            Console.WriteLine("Target: Handshake received");
            return (true, "OK");
        }
   }
}
