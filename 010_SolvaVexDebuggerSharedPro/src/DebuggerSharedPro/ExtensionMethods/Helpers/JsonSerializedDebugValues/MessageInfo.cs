/*
 * Parses raw text messages from the property-name pipe into a body and a flag that marks property
 * names, and converts implicitly to the body string. A blank message becomes a fixed waiting
 * notice, and Finish carries a fixed end marker.
 */
namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public struct MessageInfo
    {
        private MessageInfo(string messageBody, bool isProperty)
        {
            MessageBody = messageBody;
            IsProperty = isProperty;
        }

        public readonly string MessageBody;
        public readonly bool IsProperty;

        public static implicit operator string(MessageInfo info) => info.MessageBody;

        public static MessageInfo ParseMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return new MessageInfo("Preparing to inspect values. This might take a few moments...", false);
            // Example: "OZ_PROP:Address" gives body "Address" with IsProperty true. Any other
            // non-blank text is kept whole with IsProperty false.
            if (message.StartsWith("OZ_PROP:"))
                return new MessageInfo(message.Substring("OZ_PROP:".Length), true);
            return new MessageInfo(message, false);
        }

        public static readonly MessageInfo Finish = new MessageInfo("OZ_FINISH", false);
    }
}
