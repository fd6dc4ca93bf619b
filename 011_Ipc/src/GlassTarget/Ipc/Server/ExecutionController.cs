/*
 * Handles the run request on the target. It resolves the named type in the assembly that declares
 * IRun, invokes the named method with no arguments, and reports the outcome as a (bool, string)
 * pair.
 */
using System;
using System.Reflection;
using System.Web.Http;
using PredictTestResource;

namespace SolvaVex.GlassTarget.Ipc.Server
{
    [RoutePrefix("Execution")]
    public class ExecutionController : ApiController
    {
        [Route("RunMethod")]
        [HttpPost]
        public (bool, string) RunMethod([FromBody] MethodIdentifierDto methodIdentifierDto)
        {
            var methodIdentifier = new MethodIdentifier(methodIdentifierDto);
            // A missing type or a missing method name both yield null here; this GetMethod
            // overload only finds public methods.
            var method = typeof(IRun).Assembly.GetType(methodIdentifier.TypeFullName)?.GetMethod(methodIdentifier.MethodName);

            if (method == null)
            {
                Console.WriteLine($"Target: Error: method doesn't exist {{ {methodIdentifierDto.TypeFullName}::{methodIdentifierDto.MethodName} }}");
                return (false, $"Method doesn't exist {{ {methodIdentifierDto.TypeFullName}::{methodIdentifierDto.MethodName} }}");
            }

            Console.WriteLine($"Target: Executing {{ {methodIdentifierDto.TypeFullName}::{methodIdentifierDto.MethodName} }}");
            
            string exception = string.Empty;
            try
            {
                // Static methods are invoked without a target; instance methods get a fresh object
                // from the type's parameterless constructor on every request.
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), new object[0]);
            }
            catch (Exception e)
            {
                // Reflection wraps the method's own exception in TargetInvocationException, so
                // unwrapping reports the method's message and stack rather than the wrapper's.
                e = (e as TargetInvocationException)?.InnerException ?? e;
                exception = $"{e.Message}\r\n\r\n{e.StackTrace}";
                Console.WriteLine($"Target: Exception thrown:\r\n{e.Message}\r\n{e.StackTrace}");
            }

            Console.WriteLine($"Target: Executed");
            // True means the method was found and run; the string is empty on normal completion
            // and holds the message and stack trace if the method threw.
            return (true, exception);
        }
    }
}
