/*
 * Mutable copy of MethodIdentifier used as the JSON request body; public setters and the
 * parameterless constructor let the server's model binding fill it from posted JSON.
 */
namespace SolvaVex.GlassTarget.Ipc
{
    public class MethodIdentifierDto
    {
        public string TypeNamespace { get; set; }
        public string TypeName { get; set; }
        public string TypeFullName { get; set; }
        public string MethodName { get; set; }

        public MethodIdentifierDto()
        {

        }

        public MethodIdentifierDto(MethodIdentifier methodIdentifier)
        {
            TypeNamespace = methodIdentifier.TypeNamespace;
            TypeName = methodIdentifier.TypeName;
            TypeFullName = methodIdentifier.TypeFullName;
            MethodName = methodIdentifier.MethodName;
        }
    }
}
