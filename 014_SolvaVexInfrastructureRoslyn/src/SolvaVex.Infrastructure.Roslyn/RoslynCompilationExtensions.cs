/*
 * Extension helpers on a Roslyn Compilation: one resolves a CLR type to its symbol by metadata
 * name, one rebuilds the compilation so metadata imports include private members, and one throws
 * when the compilation has error diagnostics.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.Infrastructure.Roslyn
{
    public static class RoslynCompilationExtensions
    {
        public static ITypeSymbol GetTypeSymbol<T>(this Compilation compilation)
        {
            // Returns null when the compilation cannot resolve the full name.
            return compilation.GetTypeByMetadataName(typeof(T).FullName);
        }

        public static Compilation WithImportPrivateMembers(this Compilation compilation)
        {
            var options = compilation.Options;
            // Public and non-public binding flags are both given, so the method is found whatever
            // its accessibility; the cast below only succeeds when the options are
            // CSharpCompilationOptions.
            var withMetadataImportOptions = typeof(CSharpCompilationOptions).GetMethod("WithMetadataImportOptions", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // Use MetadataImportOptions.All
            return compilation.WithOptions((CSharpCompilationOptions)withMetadataImportOptions.Invoke(options, new object[] { (byte)2 }));
        }

        /// <summary>
        /// Calls to this method are dropped unless the calling code is built with the PARANOID
        /// symbol defined.
        /// </summary>
        [Conditional("PARANOID")]
        public static void VerifyCompilation(this Compilation compilation, bool trhowExceptionOnError = true)
        {
            var errorDiagnostics = compilation.GetDiagnostics().Where(diag => diag.Severity == DiagnosticSeverity.Error).ToList();
            if (errorDiagnostics.Any())
            {
                // When the flag is false, errors are gathered but nothing is reported.
                if (trhowExceptionOnError)
                {
                    // Each error message goes on its own line after the heading.
                    throw new InvalidOperationException("The compilation has diagnostic errors " + Environment.NewLine + " " + string.Join(Environment.NewLine, errorDiagnostics.Select(diag => diag.GetMessage())));
                }
            }
        }
    }
}
