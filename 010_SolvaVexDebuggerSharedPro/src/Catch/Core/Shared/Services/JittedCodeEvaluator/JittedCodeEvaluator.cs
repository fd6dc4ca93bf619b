/*
 * Turns an invocation from the debugged source into an expression that the debugger can evaluate
 * by calling compiled code. CreateInvocationToGeneratePE starts a background Roslyn pipeline. That
 * pipeline splices the transformed node into its original block, runs a chain of rewriters,
 * extracts the result into a static method and captures everything in a DkOrOzHolder.
 * GetOrCreateJittedCodeExpression later waits for that task and builds a Func lambda string, which
 * it checks through the Visual Studio expression evaluator. It then reads the assembly at
 * Consts.PEPath with Mono.Cecil, weaves it and returns a cast call into
 * InterceptionHelper.CallInspectionQueryMethod. Both steps must be called in that order for the
 * same node, and their results are cached until ClearCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis.CSharp;
using DebuggerApi;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.DebuggerShared;
using SolvaVex.Infrastructure.Roslyn;
using Mono.Cecil;
using Mono.Cecil.Rocks;
using SolvaVex.DebuggerContracts.ExpressionParser;
using SolvaVex.Infrastructure.DataValues;
using Microsoft.VisualStudio.Threading;
using SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator.Rewriters;
using SolvaVex.DebuggerSharedPro.ExtensionMethods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Roslyn;
using DebuggerShared.Roslyn.SyntaxRewriters;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using SolvaVex.DebuggerContracts.ExpressionParser.LocalsTable;
using System.ComponentModel.Composition;
namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator
{
    /// <summary>
    /// A MEF export with shared creation policy, so every importer gets one instance and shares
    /// both caches below.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class JittedCodeEvaluator
    {
        /// <summary>
        /// This suffix is appended to lambda parameter names in ConvertMethodToFuncAsString.
        /// </summary>
        public const string SolvaVexFieldName = "_SolvaVex";
        private readonly IRoslynServices _roslynServices;
        private readonly JittedCodeModuleWeaver _weaver;
        /// <summary>
        /// Holds finished results, including error results, keyed by the transformed invocation
        /// node instance.
        /// </summary>
        private readonly Dictionary<InvocationExpressionSyntax, JittedCodeEvaluatorResult> _invocationToJittedCodeInvocation;
        /// <summary>
        /// Holds background pipelines started by CreateInvocationToGeneratePE;
        /// CreateInvocationToEvaluateJittedCode requires an entry here for its node.
        /// </summary>
        private readonly Dictionary<InvocationExpressionSyntax, Task<DkOrOzHolder>> _invocationToCreatePE;
        /// <summary>
        /// These per-call fields are overwritten on each CreateInvocationToEvaluateJittedCode run.
        /// ConvertMethodToFuncAsString and GetJittedCodeExpression read them, so they only hold
        /// meaning during that run.
        /// </summary>
        private bool _hasThis;
        private List<string> _methodGenericTypes;
        private List<string> _typeGenericTypes;
        private List<ParameterSyntax> _methodParameters;
        private List<ArgumentSyntax> _invocationArguments;
        private bool _sourceIsCoditionalAccess;

        [ImportingConstructor]
        public JittedCodeEvaluator(IRoslynServices roslynServices, JittedCodeModuleWeaver weaver)
        {
            // Failures are logged rather than thrown, so MEF composition still succeeds, but any
            // field not yet assigned stays null.
            try
            {
                _weaver = weaver;
                _roslynServices = roslynServices;
                _invocationToJittedCodeInvocation = new Dictionary<InvocationExpressionSyntax, JittedCodeEvaluatorResult>();
                _invocationToCreatePE = new Dictionary<InvocationExpressionSyntax, Task<DkOrOzHolder>>();
            }
            catch (Exception exc)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exc, WarnOrErrorLevel.Error);
            }
        }

        public void CreateInvocationToGeneratePE(InvocationExpressionSyntax transformedNode, SyntaxNode originalNode, InvocationExpressionSyntax originalInvocation, Type transformedNodeReturnType)
        {
            // Starts the pipeline immediately and replaces any earlier task stored for the same
            // node.
            _invocationToCreatePE[transformedNode] = CreateInvocationToGeneratePEInternal(originalNode, transformedNode, originalInvocation, transformedNodeReturnType);
        }

        private Task<DkOrOzHolder> CreateInvocationToGeneratePEInternal(SyntaxNode originalNode, SyntaxNode transformedNode, InvocationExpressionSyntax originalInvocation, Type transformedNodeReturnType)
        {
            return Task.Run(() =>
            {
                var tree = originalNode.SyntaxTree;
                // The probe DLL sits in the directory of this assembly. It is added as a reference
                // so that code mentioning probe types binds in the semantic models below.
                var probeDll = Path.Combine(Consts.GetAssemblyPathByType(GetType()), ProbeInjector.DebuggerProbeDllName);

                var semanticModel = _roslynServices.GetSemanticModel(tree);
                var oldCompilation = semanticModel.Compilation.AddReferences(MetadataReference.CreateFromFile(probeDll));

                // Item2 records whether the source was a conditional access. It travels on the
                // holder and later decides whether EvaluateExpression strips a dot.
                var conditionalAccessResult = JittedCodeEvaluatorHelper.HandleConditionalAccessExpression(transformedNode, originalInvocation);
                SyntaxNode conditionalAccessHandledNode = conditionalAccessResult.Item1;
                bool sourceIsCoditionalAccess = conditionalAccessResult.Item2;

                // Replacing nodes produces new instances, so the annotation is the only way to
                // find this node again in the rewritten tree.
                SyntaxAnnotation annotation = new SyntaxAnnotation();
                conditionalAccessHandledNode = conditionalAccessHandledNode.WithAdditionalAnnotations(annotation);

                (BlockSyntax block, SyntaxNode annotatedNode) = JittedCodeEvaluatorHelper.AddTransformedNodeToOriginalBlock(conditionalAccessHandledNode, originalNode);
                // Each step uses the same pattern. It replaces a node, and UpdateCompilation swaps
                // the tree inside oldCompilation by ref, so the next semantic model sees every
                // earlier rewrite.
                SyntaxTree newTree = tree.ReplaceNode(block, ref annotatedNode).UpdateCompilation(tree, ref oldCompilation);
                // Single throws if the annotation is found zero times or more than once.
                conditionalAccessHandledNode = newTree.GetRoot().DescendantNodes().Single(node => node.HasAnnotation(annotation));

                var getExecutingAssemblyRewriter = new GetExecutingAssemblyRewriter();
                SyntaxNode visitedNode = getExecutingAssemblyRewriter.Visit(conditionalAccessHandledNode);
                SyntaxTree newTreeAfterGetExecutingAssemblyRewriter = newTree.ReplaceNode(conditionalAccessHandledNode, ref visitedNode).UpdateCompilation(newTree, ref oldCompilation);

                // The semantic model must come from the updated compilation, because the
                // rewriter's node belongs to the newest tree.
                var addReflectionAccessRewriter = new AddReflectionAccessToAnonymousTypeRewriter(oldCompilation.GetSemanticModel(newTreeAfterGetExecutingAssemblyRewriter));
                SyntaxNode reflectionAccessNode = addReflectionAccessRewriter.Visit(visitedNode);
                SyntaxTree newTreeAfterAddReflectionAccessRewriter = newTreeAfterGetExecutingAssemblyRewriter.ReplaceNode(visitedNode, ref reflectionAccessNode).UpdateCompilation(newTreeAfterGetExecutingAssemblyRewriter, ref oldCompilation);

                // ExtractMethod yields both the new method declaration and the invocation that
                // calls it; that invocation's arguments are used later in GetJittedCodeExpression.
                var result = _roslynServices.ExtractMethod(reflectionAccessNode);
                SyntaxNode newMethod = result.MethodDeclarationNode;
                // The extracted method is inserted at the start of the enclosing class before it
                // is made static.
                SyntaxTree newTReeAfterExtractMethod = reflectionAccessNode.InsertAtBeginningOfClass(ref newMethod).UpdateCompilation(newTreeAfterAddReflectionAccessRewriter, ref oldCompilation);

                var makeStaticSyntaxRewriter = new MakeStaticSyntaxRewriter(oldCompilation.GetSemanticModel(newTReeAfterExtractMethod));
                SyntaxNode makeStaticNode = makeStaticSyntaxRewriter.Visit(newMethod);
                SyntaxTree newTreeAfterMakeStaticNode = newTReeAfterExtractMethod.ReplaceNode(newMethod, ref makeStaticNode).UpdateCompilation(newTReeAfterExtractMethod, ref oldCompilation);

                var staticUsingRemover = new StaticUsingRewriter(oldCompilation.GetSemanticModel(newTreeAfterMakeStaticNode));
                SyntaxNode traversedNode = staticUsingRemover.Visit(makeStaticNode);
                
                SyntaxTree newTreeAfterRemoveStaticUsing = newTreeAfterMakeStaticNode.ReplaceNode(makeStaticNode, ref traversedNode).UpdateCompilation(newTreeAfterMakeStaticNode, ref oldCompilation);
                // traversedNode is the final form of the extracted method, and the compilation
                // matches the last tree.
                return new DkOrOzHolder(oldCompilation, newTreeAfterRemoveStaticUsing, traversedNode, result, transformedNodeReturnType) { SourceIsCoditionalAccess = sourceIsCoditionalAccess };
            } );
        }

        public JittedCodeEvaluatorResult GetOrCreateJittedCodeExpression(InvocationExpressionSyntax invocation)
        {
            // The fast path returns a cached success or error without waiting on any task.
            if (_invocationToJittedCodeInvocation.TryGetValue(invocation, out JittedCodeEvaluatorResult jittedInvocation))
            {
                return jittedInvocation;
            }
            return (_invocationToJittedCodeInvocation[invocation] = CreateInvocationToEvaluateJittedCode(invocation));
        }

        private JittedCodeEvaluatorResult CreateInvocationToEvaluateJittedCode(InvocationExpressionSyntax transformedNode)
        {
            if (_invocationToJittedCodeInvocation.TryGetValue(transformedNode, out JittedCodeEvaluatorResult jittedInvocation))
            {
                return jittedInvocation;
            }
            // A missing pipeline means the required first step never ran for this node instance.
            if (!_invocationToCreatePE.TryGetValue(transformedNode, out Task<DkOrOzHolder> dkOrOzHolder))
            {
                throw new JittedCodeEvaluatorException("You must call CreateInvocationToGeneratePE before calling CreateInvocationToEvaluateJittedCode");
            }

            // Result blocks until the background pipeline finishes; an exception thrown there
            // surfaces wrapped in an AggregateException.
            DkOrOzHolder holder = dkOrOzHolder.Result;
            _sourceIsCoditionalAccess = holder.SourceIsCoditionalAccess;
            SyntaxNode normalizedNode = JittedCodeEvaluatorHelper.NormalizeGenericParameters(holder);
            SyntaxNode node = JittedCodeEvaluatorHelper.NoramlizeValueTupleNames(holder, normalizedNode);

            // The cast assumes the normalized node is still a method declaration. Its parameters
            // pair positionally with the call arguments read on the next line.
            _methodParameters = ((MethodDeclarationSyntax)node).ParameterList.Parameters.ToList();
            _invocationArguments = holder.ExtractResults.Invocation.ArgumentList.Arguments.ToList();

            _hasThis = JittedCodeEvaluatorHelper.HasThis(node);
            var funcBody = JittedCodeEvaluatorHelper.GetInvocationWithTrailingUnderscoreParameters(holder.Compilation, node);

            // For a Type of System.Int32 this gives "global::System.Int32". The same string is the
            // Func result type and the cast in the final expression.
            var returnType = $"global::{holder.ReturnType.FullName}";
            var funcAsString = ConvertMethodToFuncAsString(funcBody, holder.SemanticModel, returnType);
            JittedCodeEvaluatorException e = EvaluateExpression(funcBody, funcAsString);

            // A failed check is cached too, so later requests for this node return the same error
            // without evaluating again.
            if (e != null)
            {
                JittedCodeEvaluatorResult evaluatorResult = new JittedCodeEvaluatorResult(e);
                _invocationToJittedCodeInvocation[transformedNode] = evaluatorResult;
                return evaluatorResult;
            }

            // Mono.Cecil resolves references both beside the PE file and beside this assembly.
            var resolver = new SolvaVexAssemblyResolver(Consts.PEPath, new List<string>() { Consts.GetAssemblyPathByType(this.GetType()) });
            var readerParameters = new ReaderParameters();
            readerParameters.AssemblyResolver = resolver;
            readerParameters.ReadSymbols = false;

            string weavedAssemblyPath;
            using (var ad = AssemblyDefinition.ReadAssembly(Consts.PEPath, readerParameters))
            {
                // The generic type lists are read before weaving changes the module and are
                // spliced into the final call text.
                var (typeGenericTypes, methodGenericTypes) = JittedCodeEvaluatorHelper.ExtractGenericTypesFromGeneratedAssembly(ad);
                _typeGenericTypes = typeGenericTypes;
                _methodGenericTypes = methodGenericTypes;

                // The weaver writes a new file, and the using block then disposes the definition
                // read from Consts.PEPath.
                weavedAssemblyPath = _weaver.Weave(ad, resolver);
            }

            AccessControlUtils.SetFileAccessToEveryone(weavedAssemblyPath);

            var jittedCodeExpression = GetJittedCodeExpression(weavedAssemblyPath, returnType);

            // The expression, ending in a semicolon, is also copied to the clipboard; the method
            // ignores whether the copy succeeded.
            SafeClipboard.TrySetText(jittedCodeExpression + ";");

            return new JittedCodeEvaluatorResult(jittedCodeExpression, null);

        }


        /// <summary>
        /// Builds a Func constructor call whose type arguments are the parameter types followed by
        /// the return type. For one parameter s_SolvaVex1 of type T and return type R, it yields
        /// new global::System.Func&lt;T, R&gt;((T s_SolvaVex1_SolvaVex) =&gt; {return body;}).
        /// </summary>
        private string ConvertMethodToFuncAsString(string funcBody, SemanticModel model, string returnType)
        {
            List<string> types = new List<string>();
            List<string> typeAndParameterNames = new List<string>();
            foreach (var methodParameter in _methodParameters)
            {
                var type = model.GetSymbolInfo(methodParameter.Type, new System.Threading.CancellationToken()).Symbol as ITypeSymbol;
                string typeName;
                // There are three cases. A type that is not named, or is named but neither generic
                // nor anonymous, goes through GetTypeSyntax. A generic type gets its
                // global-prefixed full name. Any remaining anonymous type becomes object.
                if (!(type is INamedTypeSymbol namedType) || !(namedType.IsGenericType || namedType.IsAnonymousType))
                {
                    typeName = AddReflectionAccessToAnonymousTypeRewriter.GetTypeSyntax(type).ToString();
                }
                else if (namedType.IsGenericType)
                {
                    typeName = namedType.GetFullyQualifiedNameWithGlobalPrefix(true);
                }
                else
                {
                    typeName = SyntaxFactory.ParseTypeName("object").ToString();//we do not want an annonymous type here because it is not comparible
                }
                string parameterName = methodParameter.Identifier.Text.Trim();
                // The this_SolvaVex parameter is dropped before its type is recorded, so the Func
                // arity stays consistent when the method has no this.
                if (parameterName == "this_SolvaVex" && !_hasThis)
                {
                    continue;//THIS_SolvaVex represents 'this' 
                }
                types.Add(typeName);
                if (!parameterName.EndsWith(SolvaVexFieldName))
                {
                    parameterName += SolvaVexFieldName;//it might not end with SolvaVexFieldName because there could be seveal parameters with the same name (s_SolvaVex, s_SolvaVex1, s_SolvaVex2, so the only common part is the first part)

                }
                typeAndParameterNames.Add($"{typeName} {parameterName}");
            }
            // The return type must be the last Func type argument.
            types.Add(returnType);
            string allTypes = String.Join(", ", types);
            string typesAndNames = String.Join(", ", typeAndParameterNames);
            return $"new global::System.Func<{allTypes}>(({typesAndNames}) =>  {{return {funcBody};}})";
        }

        private string GetJittedCodeExpression(string weavedAssemblyPath, string returnType)
        {
            // With arguments a and b and _hasThis set, this yields "new object[] {a, b, this}".
            // With no arguments it yields "new object[] {this}", matching the order of the
            // lambda's parameters.
            var argumentsArray = $"new object[] {{{string.Join(", ", _invocationArguments.Select(arg => arg.Expression.ToString()))}";
            if (_hasThis)
            {
                argumentsArray +=  _invocationArguments.Count > 0 ? ", this" : "this";
            }
            argumentsArray += "}";

            // The @ verbatim string keeps backslashes in the assembly path literal. Empty generic
            // lists produce "new global::System.Type[]{ }".
            return $"(({returnType})global::P_F_A.Debugger.Probe.Interception.InterceptionHelper.CallInspectionQueryMethod(@\"{weavedAssemblyPath}\", {argumentsArray}, new global::System.Type[]{{ {string.Join(", ", _typeGenericTypes)}}}, new global::System.Type[]{{ {string.Join(", ", _methodGenericTypes)}}}))";
        }

        private JittedCodeEvaluatorException EvaluateExpression(string invocation, string funcAsString)
        {
            // For a conditional-access source, the text can contain "WrapSource(." and the dot is
            // removed before evaluation.
            if (_sourceIsCoditionalAccess)
            {
                //remove dot operator after sidesource
                funcAsString = funcAsString.Replace("P_F_A.EnumerableWrapperExtensions.WrapSource(.", "P_F_A.EnumerableWrapperExtensions.WrapSource(");
            }
            // The evaluator gets a 10000 ms timeout.
            IDataValue res = new VsSDKExpressionEvaluator().EvaluateExpression(funcAsString,MillisecondsTimeout:10000, useLinqPad:false);
            // An error is returned only when the result text differs from the internal-error text
            // and the IDE locale is 1033. In any other locale the method always returns null.
            if (res.ToString() != "Internal error in the expression evaluator." && VisualStudioServices.Dte.LocaleID.ToString() == "1033")
            {
                //we only use the host language in English we know how to analyze the error string to see if the error is real or fake
                var exc = new JittedCodeEvaluatorException(string.Format("Failed to evaluate: \"{0}\" \r\n Data Value result is: \"{1}\"", invocation, res)) { UserMessage = res.ToString() };
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Call to LINQ evaluation method failed with: " + res, exc, WarnOrErrorLevel.Error);
                return exc;
            }
            return null;
        }

        /// <summary>
        /// Clears both caches. Tasks already running keep running, but their results are no longer
        /// reachable by node.
        /// </summary>
        public void ClearCache()
        {
            _invocationToCreatePE.Clear();
            _invocationToJittedCodeInvocation.Clear();
        }
    }

    /// <summary>
    /// Carries the output of one background pipeline. SemanticModel is built anew from Compilation
    /// and Tree on each read.
    /// </summary>
    internal class DkOrOzHolder
    {
        public SemanticModel SemanticModel => Compilation.GetSemanticModel(Tree);
        internal Compilation Compilation;
        internal SyntaxTree Tree;
        internal readonly SyntaxNode Node;
        internal readonly ExtractMethodResult ExtractResults;
        internal readonly Type ReturnType;
        internal bool SourceIsCoditionalAccess;

        public DkOrOzHolder(Compilation comp, SyntaxTree syntaxTree, SyntaxNode syntaxNode, ExtractMethodResult extractMethodResult, Type transformedNodeReturnType)
        {
            Compilation = comp;
            Tree = syntaxTree;
            Node = syntaxNode;
            ExtractResults = extractMethodResult;
            ReturnType = transformedNodeReturnType;
        }
    }
    /// <summary>
    /// UserMessage carries the raw evaluator result text set in EvaluateExpression.
    /// </summary>
    class JittedCodeEvaluatorException : Exception
    {
        public JittedCodeEvaluatorException(string message) : base(message) { }
        public JittedCodeEvaluatorException(string message, Exception inner) : base(message, inner) { }
        public string UserMessage { get; set; }
    }

    /// <summary>
    /// Holds either the expression to evaluate or the error; CreateInvocationToEvaluateJittedCode
    /// sets only one of them.
    /// </summary>
    class JittedCodeEvaluatorResult
    {
        public JittedCodeEvaluatorResult(string invocationExpression) : this(invocationExpression, null) { }

        public JittedCodeEvaluatorResult(JittedCodeEvaluatorException error) : this(null, error) { }

        public JittedCodeEvaluatorResult(string invocationExpression, JittedCodeEvaluatorException error)
        {
            InvocationExpression = invocationExpression;
            Error = error;
        }

        public string InvocationExpression { get; }
        public JittedCodeEvaluatorException Error { get; }
    }
}
