/*
 * Entry points that serialize an object graph to indented JSON, either in a file or in a string.
 * Each call builds a SolvaVexJsonSerializer whose contract resolver sees public and non-public
 * instance members. The serializer writes full type names, follows reference loops up to the depth
 * limit and writes enums as names. An Error handler replaces a member that throws with a
 * placeholder string, so one failing getter does not abort the graph, but the time-out exception
 * is left to propagate.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using SolvaVex.Newtonsoft.Json;
using SolvaVexContractResolver;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    public static class Serializer
    {
        /// <summary>
        /// Returns null on success and the exception's text on any failure, including a time-out,
        /// so callers check the string instead of catching. The StreamWriter creates or overwrites
        /// the file before serialization starts.
        /// </summary>
        public static string SerializeToJsonFile(string filePath, object target, int objectGraphDepth, string cancellationSignal, string propertiesPipeName = null, string skipSignalName=null, int timeout = 12000, 
            bool serializeOnlyFieldsAndAutoProps = false, bool collectPropertiesNames = true, bool isForLameIndexing = false, bool useSolvaVexContractResolver = true)
        {
            try
            {
                using (var textWriter = new StreamWriter(filePath))
                {
                    SerializeToJson(textWriter, target, objectGraphDepth, cancellationSignal, propertiesPipeName, skipSignalName, timeout, serializeOnlyFieldsAndAutoProps, collectPropertiesNames, isForLameIndexing, useSolvaVexContractResolver);
                }
            }
            catch (Exception e)
            {
                return e.ToString();
            }

            return null;
        }

        /// <summary>
        /// Unlike the file variant, exceptions reach the caller. No pipe or skip signal is used, so
        /// only the cancellation signal and the default 12000 ms timeout apply.
        /// </summary>
        public static string SerializeToJsonString(object target, int objectGraphDepth = 4, string cancellationSignalName = null, bool useSolvaVexContractResolver = true)
        {
            using (var textWriter = new StringWriter())
            {
                SerializeToJson(textWriter, target, objectGraphDepth, cancellationSignalName, useSolvaVexContractResolver: useSolvaVexContractResolver);
 
                return textWriter.ToString(); 
            }
        }

        private static void SerializeToJson(TextWriter writer, object target, int objectGraphDepth = 4, string cancellationSignalName = null, string pipeName = null, string skipSignalName=null, int timeout = 12000, 
            bool serializeOnlyFieldsAndAutoProps = false, bool collectPropertiesNames = true, bool isForLameIndexing = false, bool useSolvaVexContractResolver = true)
        {
            SolvaVexJsonTextWriter jsonWriter = new SolvaVexJsonTextWriter(writer);

            // Indexing mode forces fields and auto-properties only, whatever the caller passed.
            if (isForLameIndexing)
                serializeOnlyFieldsAndAutoProps = true;
            
            WriteJson(jsonWriter, target, objectGraphDepth, cancellationSignalName, pipeName, skipSignalName, timeout, serializeOnlyFieldsAndAutoProps, collectPropertiesNames, isForLameIndexing, useSolvaVexContractResolver);
        }

        private static SolvaVexJsonSerializer CreateSerializer(SolvaVexJsonTextWriter jsonWriter, int objectGraphDepth, string cancellationSignalName, string pipeName, string skipSignalName, int timeout, bool serializeOnlyFieldsAndAutoProps, bool collectPropertiesNames, bool isForLameIndexing, bool useSolvaVexContractResolver)
        {
            // ReferenceLoopHandling.Serialize lets cyclic graphs recurse. The depth check in
            // SolvaVexJsonSerializerInternalWriter reads MaxDepth to cut them off.
            SolvaVexJsonSerializer serializer = new SolvaVexJsonSerializer(cancellationSignalName, pipeName, timeout)
            {
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                TypeNameHandling = TypeNameHandling.All,
                MaxDepth = objectGraphDepth,
            };

            SolvaVexDefaultContractResolver contractResolver = useSolvaVexContractResolver ? 
                new SolvaVexContractResolver(serializeOnlyFieldsAndAutoProps, isForLameIndexing) : 
                new SolvaVexDefaultContractResolver(serializeOnlyFieldsAndAutoProps, isForLameIndexing);

            // Ignoring [Serializable] and ISerializable sends these types through member-based
            // object contracts as well.
            contractResolver.IgnoreSerializableAttribute = true;
            contractResolver.IgnoreSerializableInterface = true;
            // Non-public members are candidates too. Static members are excluded because
            // BindingFlags.Static is absent.
            contractResolver.DefaultMembersSearchFlags = BindingFlags.NonPublic | 
                                                            BindingFlags.Public |
                                                            BindingFlags.Instance |
                                                            BindingFlags.GetProperty ;
            // The listener is created even when the name is null; in that case it never receives
            // messages.
            contractResolver.SkipMessageListener = new SkipMessageListener(skipSignalName);
            serializer.ContractResolver = contractResolver;
            
            serializer.Converters.Add(new StringEnumConverter());

            // The handler closes over this call's writer, so placeholders land in the same output.
            serializer.Error += (sender, args) => {  OnObjectBeingSerializedThrewException(jsonWriter, args.ErrorContext);};
            return serializer;
        }

        private static void WriteJson(SolvaVexJsonTextWriter jsonWriter, object target, int objectGraphDepth, string cancellationSignalName, string pipeName,
            string skipPropertyPipeName, int timeout = 12000, 
            bool serializeOnlyFieldsAndAutoProps = false, bool collectPropertiesNames = true, bool isForLameIndexing = false, bool useSolvaVexContractResolver = true)
        {
            using (SolvaVexJsonSerializer serializer = CreateSerializer(jsonWriter, objectGraphDepth, cancellationSignalName, pipeName, skipPropertyPipeName, timeout, serializeOnlyFieldsAndAutoProps, collectPropertiesNames, isForLameIndexing, useSolvaVexContractResolver))
            {
                serializer.Formatting = Formatting.Indented;   
                jsonWriter.Indentation = 4;
                jsonWriter.Formatting = Formatting.Indented;
                serializer.Serialize(jsonWriter, target);
                // Pushes buffered JSON into the underlying TextWriter before the serializer is
                // disposed and the caller reads or closes the writer.
                jsonWriter.Flush();
            }
        }
      
        private const string ExceptionMessageFormat = "An exception of type '{0}' occurred.";
        private static void OnObjectBeingSerializedThrewException(SolvaVexJsonTextWriter jsonWriter, ErrorContext errorContext)
        {
            // The getter's exception usually arrives wrapped, so the inner one names the
            // placeholder. For example, a getter throwing NullReferenceException yields "An
            // exception of type 'NullReferenceException' occurred."
            var jsonSerializationException = errorContext.Error as JsonSerializationException;
            Exception ex = jsonSerializationException?.InnerException ?? errorContext.Error;
            string exType = ex.GetType().Name;
            // Leaving Handled false lets the time-out propagate and stop the whole serialization.
            if (exType == nameof(SerializationTimedOutException))
            {
                errorContext.Handled = false;
                return;
            }

            // Array items sit under a "$values" path and have no property name, so only object
            // members get a name before the placeholder.
            if (!errorContext.Path.EndsWith("$values"))
            {
                jsonWriter.WritePropertyName(errorContext.Member?.ToString());
            }

            jsonWriter.WriteValue(string.Format(ExceptionMessageFormat, exType));
            errorContext.Handled = true;
        }
    }
}
