using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.Exceptions
{
    /// <summary>
    /// One line of an exception's stack trace, "at Namespace.Type.Method(Type1 a, Type2 b) in File.cs:line 42", taken
    /// apart: the type, the method (or the property of an accessor), the parameters, and the source location when the
    /// line has one. A line that is not a frame ("--- End of stack trace ... ---") keeps its text as the signature.
    /// </summary>
    public class StackTraceElement : SolvaVex.DebuggerSharedPro.Visualizer.Exceptions.AbstractStackFrame
    {
        private static readonly Regex FrameLine = new Regex(
            @"^\s*\S+\s+(?<method>[^\s(]+)\s*(?<params>\(.*?\))(\s+\[0x[0-9a-f]+\])?(\s+\S+\s+(?<file>[^<].*):(\S+\s+)?(?<line>\d+)|\s+\S+\s+<.*>:\d+)?\s*$",
            RegexOptions.Compiled);

        private static readonly string[] AccessorPrefixes = {"get_", "set_"};

        private readonly string _text;
        private readonly string _parameters;

        public StackTraceElement(string line)
        {
            _text = line.Trim();
            var match = FrameLine.Match(line);
            var method = match.Groups["method"].Value;
            var lastDot = method.LastIndexOf('.');
            if (lastDot > 0 && method[lastDot - 1] == '.')
            {
                lastDot--; // a constructor: "Type..ctor"
            }

            if (!match.Success || lastDot <= 0)
            {
                MethodSignature = _text;
                return;
            }

            ParsedSuccessfuly = true;
            MethodSignature = method;
            MethodType = method.Substring(0, lastDot);
            var name = method.Substring(lastDot + 1);
            var genericArguments = name.IndexOf('[');
            name = genericArguments > 0 ? name.Substring(0, genericArguments) : name;
            var accessor = AccessorPrefixes.FirstOrDefault(name.StartsWith);
            IsProperty = accessor != null;
            MethodOrPropertyName = IsProperty ? name.Substring(accessor.Length) : name;
            _parameters = match.Groups["params"].Value;
            if (match.Groups["file"].Success)
            {
                SourceFile = match.Groups["file"].Value;
                LineNumber = int.Parse(match.Groups["line"].Value);
            }
        }

        public override bool ParsedSuccessfuly { get; }

        /// <summary>
        /// The method's full name without its parameters, or the whole line where it is not a frame.
        /// </summary>
        public override string MethodSignature { get; }

        /// <summary>
        /// The full name of the method's type.
        /// </summary>
        public override string MethodType { get; }

        public override string MethodOrPropertyName { get; }

        public override bool IsProperty { get; }

        public string SourceFile { get; }

        public int? LineNumber { get; }

        public bool HasSourceFile => SourceFile != null;

        public override string GetAllParamsIncludingParanthesis()
        {
            return _parameters;
        }

        /// <summary>
        /// The members (of the frame's type, named as the frame's method) that the frame can be: the property for an
        /// accessor, else the methods whose parameters have the frame's names and types.
        /// </summary>
        public override IList<ISymbol> MatchSymbolsToFrame(IEnumerable<ISymbol> symbols)
        {
            if (IsProperty)
            {
                return symbols.OfType<IPropertySymbol>().Cast<ISymbol>().ToList();
            }

            // a parameter is printed as "Type name" (the type's namespace only in some runtimes), "Type& name" when by reference
            var parameters = _parameters.Trim('(', ')').Split(',').Select(p => p.Trim()).Where(p => p.Length > 0)
                .Select(p => p.Substring(p.LastIndexOf('.', p.LastIndexOf(' ')) + 1)).ToList();
            return symbols.OfType<IMethodSymbol>()
                .Where(m => m.Parameters.Length == parameters.Count && m.Parameters
                    .Select(p => $"{TypeName(p.Type)}{(p.RefKind == RefKind.None ? "" : "&")} {p.Name}")
                    .SequenceEqual(parameters))
                .Cast<ISymbol>().ToList();
        }

        private static string TypeName(ITypeSymbol type)
        {
            return type is IArrayTypeSymbol array ? TypeName(array.ElementType) + "[]" : type.MetadataName;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
