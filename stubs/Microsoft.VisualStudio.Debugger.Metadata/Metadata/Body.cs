// Stands in for MethodBody, LocalVariableInfo, ExceptionHandlingClause and the CustomAttributeData family of
// Microsoft.VisualStudio.Debugger.Metadata (the debugger's metadata reader, LMR).
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Debugger.Metadata
{
    public abstract class MethodBody
    {
        public abstract int LocalSignatureMetadataToken { get; }
        public abstract IList<LocalVariableInfo> LocalVariables { get; }
        public abstract int MaxStackSize { get; }
        public abstract bool InitLocals { get; }
        public abstract byte[] GetILAsByteArray();
        public abstract IList<ExceptionHandlingClause> ExceptionHandlingClauses { get; }
    }

    public class LocalVariableInfo
    {
        public LocalVariableInfo(Type localType)
        {
            LocalType = localType;
        }
        public virtual Type LocalType { get; }
        public override string ToString() { return LocalType.ToString(); }
    }

    public class ExceptionHandlingClause
    {
        public ExceptionHandlingClause(ExceptionHandlingClauseOptions flags, int tryOffset, int tryLength, int handlerOffset, int handlerLength, int filterOffset, Type catchType)
        {
            Flags = flags; TryOffset = tryOffset; TryLength = tryLength; HandlerOffset = handlerOffset;
            HandlerLength = handlerLength; m_filterOffset = filterOffset; m_catchType = catchType;
        }
        readonly int m_filterOffset;
        readonly Type m_catchType;
        public virtual ExceptionHandlingClauseOptions Flags { get; }
        public virtual int TryOffset { get; }
        public virtual int TryLength { get; }
        public virtual int HandlerOffset { get; }
        public virtual int HandlerLength { get; }
        public virtual int FilterOffset
        {
            get
            {
                if (Flags != ExceptionHandlingClauseOptions.Filter) throw new InvalidOperationException("Only a filter clause has a filter offset.");
                return m_filterOffset;
            }
        }
        public virtual Type CatchType
        {
            get
            {
                if (Flags != ExceptionHandlingClauseOptions.Clause) throw new InvalidOperationException("Only a catch clause has a catch type.");
                return m_catchType;
            }
        }
    }

    public class CustomAttributeData
    {
        public CustomAttributeData(ConstructorInfo constructor, IList<CustomAttributeTypedArgument> constructorArguments, IList<CustomAttributeNamedArgument> namedArguments)
        {
            Constructor = constructor; ConstructorArguments = constructorArguments; NamedArguments = namedArguments;
        }
        public virtual ConstructorInfo Constructor { get; }
        public virtual IList<CustomAttributeTypedArgument> ConstructorArguments { get; }
        public virtual IList<CustomAttributeNamedArgument> NamedArguments { get; }
        public override string ToString() { return "[" + Constructor.DeclaringType.FullName + "]"; }
    }

    public struct CustomAttributeTypedArgument
    {
        public CustomAttributeTypedArgument(Type argumentType, object value)
        {
            ArgumentType = argumentType; Value = value;
        }
        public Type ArgumentType { get; }
        /// <summary>The value: a primitive, a string, a <see cref="Type"/>, or a read-only list of typed arguments for an array.</summary>
        public object Value { get; }
        public override string ToString() { return Value == null ? "null" : Value.ToString(); }
    }

    public struct CustomAttributeNamedArgument
    {
        public CustomAttributeNamedArgument(MemberInfo memberInfo, CustomAttributeTypedArgument typedValue)
        {
            MemberInfo = memberInfo; TypedValue = typedValue;
        }
        public MemberInfo MemberInfo { get; }
        public CustomAttributeTypedArgument TypedValue { get; }
    }
}
