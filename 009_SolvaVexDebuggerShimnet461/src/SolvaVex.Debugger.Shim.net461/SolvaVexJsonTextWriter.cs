/*
 * Writes booleans as the quoted strings "true" and "false", and counts open objects in
 * CurrentDepth for the serializer's depth check.
 */
using System.IO;
using Newtonsoft.Json;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    public class SolvaVexJsonTextWriter : JsonTextWriter
    {

        public int CurrentDepth;

        public SolvaVexJsonTextWriter(TextWriter textWriter) : base(textWriter)
        {
        }

        public override void WriteValue(bool value)
        {
            WriteValue(ToLowercaseString(value));
        }

        public override void WriteValue(bool? value)
        {
            // A null bool? is written as a JSON null.
            WriteValue(value == null ? (string) null : ToLowercaseString(value.Value));
        }

        private static string ToLowercaseString(bool value)
        {
            return value ? "true" : "false";
        }

        public override void WriteStartObject()
        {
            // Only objects are counted; arrays leave CurrentDepth unchanged.
            CurrentDepth++;
            base.WriteStartObject();
        }

        public override void WriteEndObject()
        {
            CurrentDepth--;
            base.WriteEndObject();
        }
    }
}
