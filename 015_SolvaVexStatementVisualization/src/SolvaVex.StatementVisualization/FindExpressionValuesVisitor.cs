using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.StatementVisualization.SpecialDataValues;
using SymbolEqualityComparer = SolvaVex.Infrastructure.Roslyn.SymbolEqualityComparer;

namespace SolvaVex.StatementVisualization
{

    public abstract partial class FindExpressionValuesVisitor : Microsoft.CodeAnalysis.CSharp.CSharpSyntaxWalker
    {
        /// <summary>
        /// Holds every node-to-value binding plus the pre- and post-execution values; visit methods
        /// write to it, Evaluate reads from it, and its Result is what FindValues returns.
        /// </summary>
        protected readonly ExpressionValueBinder _binder;
        protected readonly SemanticModel _semanticModel;
        /// <summary>
        /// Supplies values for method calls, property getters, user-defined operators and
        /// conversions; most paths reach it through the overridable GetInvocationReturnValue.
        /// </summary>
        private readonly IInvocationResultObtainer _invocationResultObtainer;
        private readonly StringConcatAnalyzer _stringConcatAnalyzer;
        /// <summary>
        /// Not readonly because each FindValues call replaces it with one tied to the semantic
        /// position of the node being analysed.
        /// </summary>
        protected OperatorsHandler _operatorsHandler;
        protected IRoslynTypeAnalyzer _roslynTypeAnalyzer;


        protected FindExpressionValuesVisitor(SemanticModel semanticModel, 
                                    ExpressionValueBinder binder, 
                                    IInvocationResultObtainer invocationResultObtainer, 
                                    IRoslynTypeAnalyzer roslynTypeAnalyzer)
        {
            _semanticModel = semanticModel;
            _binder = binder;
            _invocationResultObtainer = invocationResultObtainer;
            _roslynTypeAnalyzer = roslynTypeAnalyzer;
            _stringConcatAnalyzer = new StringConcatAnalyzer(semanticModel);
        }

        /// <summary>
        /// Returns the binder's result whether or not the walk finished; bindings made before an
        /// exception are kept.
        /// </summary>
        public StatementVisualizationResult FindValues(SyntaxNode syntaxNode)
        {
            try
            {
                // A fresh handler per call makes operator evaluation use the semantic position at
                // the start of this node rather than that of an earlier call.
                _operatorsHandler = new OperatorsHandler(new SemanticPosition(_semanticModel, syntaxNode.SpanStart), _roslynTypeAnalyzer);
                FindValuesImpl(syntaxNode);
            }
            catch (Exception e)
            {
                // Any exception raised anywhere in the walk lands here and is recorded on the
                // binder as a failure rather than propagating to the caller.
                HandleExceptionGracefully(e);
            }

            // Runs after both success and failure, so nodes produced by syntax rewriting never
            // appear in the returned result.
            _binder.RemoveSyntaxRewritingGeneratedNodes();

            return _binder.Result;
        }

        /// <summary>
        /// Subclasses decide which parts of the node are walked; they are expected to use Visit or
        /// Evaluate so that the overrides below do the binding.
        /// </summary>
        protected abstract void FindValuesImpl(SyntaxNode node);

        #region Visiting SwitchStatement
        /// <summary>
        /// Only the governing expression is visited; the switch sections are not walked, so nothing
        /// inside them receives a value here.
        /// </summary>
        public override void VisitSwitchStatement(SwitchStatementSyntax node)
        {
            Visit(node.Expression);
        }
        #endregion

        #region Visiting QueryExpression
        /// <summary>
        /// Only the first from clause is walked, so its source gets a value, while the query as a
        /// whole is bound to a deliberately missing value instead of a computed result.
        /// </summary>
        public override void VisitQueryExpression(QueryExpressionSyntax node)
        {
            Visit(node.FromClause);
            _binder.Bind(node, new PurposelyMissingDataValue());
        }
        #endregion

        #region Visiting AnonymousMethodExpression (ignoring them completly)
        /// <summary>
        /// Empty so the anonymous method's body is never walked and none of its nodes get bindings.
        /// </summary>
        public override void VisitAnonymousMethodExpression(AnonymousMethodExpressionSyntax node)
        {
        }
        #endregion

        #region Visiting ObjectCreationExpression
        /// <summary>
        /// Only the constructor arguments and the initializer are evaluated; the creation
        /// expression itself receives no binding in this method.
        /// </summary>
        public override void VisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
        {
            Evaluate(node.ArgumentList);
            Evaluate(node.Initializer);
        }
        #endregion

        #region Visiting Argument
        public override void VisitArgument(ArgumentSyntax node)
        {
            // A ref argument shows two values: the value before the call, looked up by the
            // argument's source text, and the value after it.
            if (node.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword))
            {
                //for 'ref' params, binding both pre and post execution values
                _binder.Bind(node, _binder.GetPreExecutionValue(node.Expression.ToString()), _binder.GetPostExecutionValue(node));
            }
            else if (node.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword))
            {
                //Very tricky for out params, we look for post-execution value
                _binder.Bind(node, _binder.GetPostExecutionValue(node));
            }
            else
            {
                // Plain arguments evaluate their expression; for identifiers, HandleIdentifier
                // binds the value to this argument node rather than to the identifier.
                Evaluate(node.Expression);
            }
        }
        #endregion

        #region Visiting AssigmentExpression
        public override void VisitAssignmentExpression(AssignmentExpressionSyntax node)
        {
            // Order matters: user-defined operators are tried first, then simple assignment, then
            // string concatenation, and only the remaining compound assignments reach the built-in
            // operator path.
            if (TryHandleOverloadedOperator(node)) return;

            if (node.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                HandleSimpleAssignment(node);

                // The value of a simple assignment comes from the invocation result obtainer with
                // no symbol, keyed by the assignment node.
                var returnValue = _invocationResultObtainer.GetInvocationReturnValue(_semanticModel, null, node);
                _binder.Bind(node, returnValue);
                return;
            }
            // Compound assignments accepted by the string-concatenation handling stop here; the
            // rest go to HandleOperationAssignment.
            if (TryHandleWithStringConcat(node)) return;

            HandleOperationAssignment(node);
        }

        /// <summary>
        /// Takes Left and Right from a binary or assignment node, or null for any other node kind.
        /// When the node resolves to a method that is not a built-in operator, meaning a
        /// user-defined operator, it evaluates both operands so they are shown, binds the node to
        /// the operator's invocation result and returns true so the caller skips built-in handling.
        /// </summary>
        private bool TryHandleOverloadedOperator(SyntaxNode node)
        {
            var leftNode = new SwitchOnType<SyntaxNode, SyntaxNode>(node)
                .Case<BinaryExpressionSyntax>(n => n.Left)
                .Case<AssignmentExpressionSyntax>(n => n.Left)
                .Default(_ => null);

            var rightNode = new SwitchOnType<SyntaxNode, SyntaxNode>(node)
                .Case<BinaryExpressionSyntax>(n => n.Right)
                .Case<AssignmentExpressionSyntax>(n => n.Right)
                .Default(_ => null);

            var methodSymbol = _semanticModel.GetSymbolInfo(node).Symbol as IMethodSymbol;
            // Built-in operators such as int + int also resolve to a method symbol, but with
            // MethodKind.BuiltinOperator, so they fall through to the primitive arithmetic paths.
            if (methodSymbol != null && methodSymbol.MethodKind != MethodKind.BuiltinOperator)
            {
                Evaluate(leftNode);
                Evaluate(rightNode);

                _binder.Bind(node, GetInvocationReturnValue(methodSymbol, node));
                return true;
            }

            return false;
        }
        #endregion

        #region Visiting MemberAccessExpression
        public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            // The receiver is evaluated first, so it gets a binding even when the member turns out
            // not to be an array length.
            var expressionValue = Evaluate(node.Expression);
            var symbol = _semanticModel.GetSymbolInfo(node).Symbol;
            // The Length shortcut applies only when the receiver's value is known, is not invalid,
            // and has a one-dimensional array type; any other member access is resolved like an
            // identifier.
            if (expressionValue != null && !(expressionValue is InvalidDataValue) && symbol.IsArrayLength() && ((IArrayTypeSymbol)_roslynTypeAnalyzer.GetDeclaredType(expressionValue)).Rank == 1)
            {
                // Takes the text between the first '[' and the next ']' in the array value's
                // string form; a string such as int[3] splits into int, 3 and an empty piece,
                // giving 3.
                var arrayLength = int.Parse((expressionValue.ToString()).Split('[', ']')[1]);
                _binder.Bind(node, new PrimitiveDataValue(arrayLength));
            }
            else
            {
                HandleIdentifier(node);
            }


        }
        #endregion

        #region Visiting MemberBindingExpression
        /// <summary>
        /// Handles the member after ?. once the receiver is known to be non-null: property reads go
        /// through the invocation result obtainer, while fields and other members are resolved like
        /// identifiers.
        /// </summary>
        public override void VisitMemberBindingExpression(MemberBindingExpressionSyntax node)
        {
            var symbolInfo = _semanticModel.GetSymbolInfo(node);
            if (symbolInfo.Symbol is IPropertySymbol)
            {
                var propertySymbol = symbolInfo.Symbol as IPropertySymbol;
                var value = _invocationResultObtainer.GetInvocationReturnValue(_semanticModel, propertySymbol, node);
                _binder.Bind(node, value);
            }
            else
            {
                HandleIdentifier(node);
            }
        }
        #endregion

        #region Visiting Element/Conditional Access/Binding Expressions
        public override void VisitElementBindingExpression(ElementBindingExpressionSyntax node)
        {
            // The receiver of a?[i] is read from the binder rather than evaluated again, because
            // VisitConditionalAccessExpression has already evaluated it before visiting this part.
            var binding = node.AugmentConditional();
            var expression = binding.Expression;
            HandleIndexerExpression(node, node.ArgumentList, expression, _binder.GetBoundValue(expression));
        }

        public override void VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
        {
            var expressionValue = Evaluate(node.Expression);
            // With an unknown receiver value the whole conditional access stays unbound.
            if (expressionValue == null) return;

            // A null receiver makes the whole expression null and marks the part after ?. as
            // unevaluated, matching the short-circuit at run time.
            if (expressionValue.IsNull)
            {
                _binder.Bind(node, expressionValue);
                _binder.MarkUnevaluated(node.WhenNotNull);
            }
            else
            {
                _binder.Bind(node, Evaluate(node.WhenNotNull));
            }
        }
        #endregion

        #region Visiting CastExpression
        public override void VisitCastExpression(CastExpressionSyntax node)
        {
            // (T)null is bound to a null value directly, without looking up the target type.
            if (node.Expression.IsKind(SyntaxKind.NullLiteralExpression))
            {
                _binder.Bind(node, new PrimitiveDataValue(null));
                return;
            }
            var expression = Evaluate(node.Expression);
            var castToType = GetRuntimeType(node.Type);
            // Nothing is bound when either the operand's value or the target type is unknown.
            if (expression == null || castToType == null) return;
            IDataValue newValue;
            var symbolInfo = _semanticModel.GetSymbolInfo(node).Symbol;
            if (castToType.TypeKind == TypeKind.Dynamic)
            {
                newValue = expression;
            }
            else if (symbolInfo != null)
            {
                newValue = GetInvocationReturnValue(symbolInfo, node);
            }
            else if (castToType.IsEnum())
            {
                // Casting to an enum wraps the operand's primitive value in an enum value of the
                // target type.
                newValue = new EnumDataValue((INamedTypeSymbol)castToType , expression.PrimitiveValue, "");
            }
            else if (castToType.IsNullableType() || _roslynTypeAnalyzer.GetDeclaredType(expression).IsNullableType())
            {
                return;
            }
            else if (castToType.SpecialType == SpecialType.System_Object)
            { //Boxing
                // Boxing to object is handled by CastValueToType, which returns the value
                // unchanged unless it can find a reason to cast.
                newValue = CastValueToType(expression, castToType);
            }
            else if (_roslynTypeAnalyzer.GetDeclaredType(expression).IsStringOrPrimitiveOrDecimal() &&
                     castToType.IsStringOrPrimitiveOrDecimal())
            {
                object castedObject;
                newValue = !CastToType(expression.PrimitiveValue, castToType.SpecialType, out castedObject)
                    ? (IDataValue)new ImplicitlyThrownExceptionDataValue(typeof(InvalidCastException).Name)
                    : new PrimitiveDataValue(castedObject);
            }
            else if (SymbolEqualityComparer.Comparer.Equals(_roslynTypeAnalyzer.GetDeclaredType(expression), castToType))
            {
                newValue = expression;
            }
            else
            {
                newValue = CastValueToType(expression, castToType);
            }

            _binder.Bind(node, newValue);
        }

        /// <summary>
        /// Converts a primitive value to the requested special type through a dynamic cast, so C#'s
        /// runtime conversion rules apply. It returns false only for target kinds that are not
        /// listed; conversions C# rejects, such as int to bool, throw from the dynamic binder
        /// instead, and FindValues records them as a failure.
        /// </summary>
        private bool CastToType(object primitiveValue, SpecialType castToType, out object castedObject)
        {
            switch (castToType)
            {
                case SpecialType.System_Boolean:
                    castedObject = (bool)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_Char:
                    castedObject = (char)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_SByte:
                    castedObject = (sbyte)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_Byte:
                    castedObject = (byte)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_Int16:
                    castedObject = (short)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_UInt16:
                    castedObject = (ushort)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_Int32:
                    castedObject = (int)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_UInt32:
                    castedObject = (uint)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_Int64:
                    castedObject = (long)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_UInt64:
                    castedObject = (ulong)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_Decimal:
                    castedObject = (decimal)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_Single:
                    castedObject = (float)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_Double:
                    castedObject = (double)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_DateTime:
                    castedObject = (DateTime)(dynamic)primitiveValue;
                    break;
                case SpecialType.System_String:
                    castedObject = (string)(dynamic)primitiveValue;
                    break;
                default:
                    castedObject = null;
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Overridable hook used by most call, property, operator and conversion paths; the
        /// simple-assignment and member-binding paths call the obtainer directly and bypass it.
        /// </summary>
        protected virtual IDataValue GetInvocationReturnValue(ISymbol symbol, SyntaxNode node)
        {
            return _invocationResultObtainer.GetInvocationReturnValue(_semanticModel, symbol, node);
        }

        /// <summary>
        /// Tries cheap cases in order: same primitive type, implemented interface, COM type or
        /// identical symbol, a base class or a null value, and an enum cast to a numeric type; only
        /// then does it ask the value to cast itself by metadata name.
        /// </summary>
        private IDataValue CastValueToType(IDataValue value, ITypeSymbol targetType)
        {

            var originTypeSymbol = _roslynTypeAnalyzer.GetDeclaredType(value);

            if (originTypeSymbol != null && SymbolEqualityComparer.Comparer.Equals(originTypeSymbol, targetType) && originTypeSymbol.IsStringOrPrimitiveOrEnumOrDecimal())
                return new PrimitiveDataValue(originTypeSymbol);

            //if implements interface defers from descendant
            if (originTypeSymbol != null && (((IEnumerable<ISymbol>)originTypeSymbol.AllInterfaces).Contains(targetType, SymbolEqualityComparer.Comparer) ||
                //everything COM or dynamic defers from descendant (and better be controlled by users)
                originTypeSymbol.IsComType() ||

                //Equals: because in the case of dynamic, the two type symbols are the same dynamic thing, but not the symbol
                originTypeSymbol.Equals(targetType)))

                return value;

            // Upcasts to any type in the inheritance hierarchy, and casts of a null value, keep
            // the original value unchanged.
            if ((originTypeSymbol != null && originTypeSymbol.GetInheritanceHierarchy().Contains(targetType, SymbolEqualityComparer.Comparer)) ||
                value.IsNull) return value; //The type is in the ancestor hierarchy

            // Need to see which numeric enums should be treated as their enum value type instead of "System.Enum"
            // - as opposed to casting enums from and to arbitrary non-enum numeric types which isn't allowed (but we don't care)
            if (originTypeSymbol != null && originTypeSymbol.IsEnum())
            {
                // An enum cast to a numeric type keeps the enum value as it is when its underlying
                // type is numeric too, instead of converting it.
                var underlyingType = ((INamedTypeSymbol) originTypeSymbol).EnumUnderlyingType;
                if (RoslynConsts.NumericTypes.Contains(targetType.SpecialType) 
                    && RoslynConsts.NumericTypes.Contains(underlyingType.SpecialType))
                    return value;
            }

            // When the value cannot cast itself to the target's fully qualified metadata name, the
            // result is an implicitly thrown InvalidCastException value rather than a real
            // exception.
            return value.CastTo(targetType.GetFullyQualifiedMetadataName()) 
                    ?? new ImplicitlyThrownExceptionDataValue(typeof(InvalidCastException).Name);


        }
        #endregion

        #region Visiting ConditionalExpression
        public override void VisitConditionalExpression(ConditionalExpressionSyntax node)
        {
            var conditionValue = Evaluate(node.Condition);
            if (conditionValue == null) return;
            // Expects the condition's primitive value to be a bool; any other type throws here and
            // ends up as a failure in FindValues.
            var conditionResultAsBool = (bool)conditionValue.PrimitiveValue;
            // nodeToEvaluate is in fact the branch that is not taken, and it is only marked
            // unevaluated; for example, with a true condition, WhenFalse is marked and WhenTrue's
            // value becomes the value of the whole expression.
            var nodeToEvaluate = conditionResultAsBool ? node.WhenFalse : node.WhenTrue;
            var nodeToVisit = conditionResultAsBool ? node.WhenTrue : node.WhenFalse;
            _binder.MarkUnevaluated(nodeToEvaluate);
            _binder.Bind(node, Evaluate(nodeToVisit));
        }
        #endregion

        #region Visiting ElementAccessExpression
        public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
        {
            var expression = node.Expression;
            HandleIndexerExpression(node, node.ArgumentList, expression, Evaluate(expression));
        }

        /// <summary>
        /// Evaluates every index first. For arrays the value is, in order of preference, a
        /// pre-execution snapshot of the element text, or the element read from the array value
        /// when the access is not an assignment target; for any other type, such as a list indexer,
        /// the indexer symbol's invocation result is used.
        /// </summary>
        private void HandleIndexerExpression(ExpressionSyntax node, BaseArgumentListSyntax argsList, ExpressionSyntax expression, IDataValue expressionValue)
        {
            // The fallback is needed because HandleIdentifier binds an identifier used as an
            // argument to the argument node, so Evaluate on the bare expression can return null.
            var values = argsList.Arguments.Select(a => Evaluate(a.Expression) ?? _binder.GetBoundValue(a)).ToArray();
            var expressionTypeSymbol = _semanticModel.GetTypeInfo(expression).Type;
            if (expressionTypeSymbol != null && expressionTypeSymbol.TypeKind == TypeKind.Array)
            {
                if (expressionValue == null) return;
                // A single unknown index leaves the element access unbound.
                if (values.Any(i => i == null)) return;
                // Looks for a snapshot stored under the access's source text, for example arr[i].
                var preExecutionValue = _binder.GetPreExecutionValue(node.ToString());
                if (preExecutionValue != null)
                {
                    _binder.Bind(node, preExecutionValue);
                }
                else if (!IsTargetOfAssignment(node) && _roslynTypeAnalyzer.GetDeclaredType(expressionValue)?.TypeKind == TypeKind.Array)
                {
                    _binder.Bind(node, expressionValue.GetArrayElement(values));
                }

            }
            else
            {
                var value = GetInvocationReturnValue(_semanticModel.GetSymbolInfo(node).Symbol, node);
                _binder.Bind(node, value);
            }
        }
        #endregion

        #region Visiting ForStatement

        /// <summary>
        /// Only the incrementors are evaluated; the declaration, condition and body are not walked
        /// by this override.
        /// </summary>
        public override void VisitForStatement(ForStatementSyntax node)
        {
            node.Incrementors.ForEach(i => Evaluate(i));
        }
        #endregion

        #region Visiting IdentifierName
        public override void VisitIdentifierName(IdentifierNameSyntax node)
        {
            HandleIdentifier(node);

        }
        #endregion

        #region Visiting InvocationExpressions

        public override void VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            // Walks the receiver and arguments first so that they are bound before the call
            // itself.
            DefaultVisit(node);

            var returnValue = _semanticModel.GetSymbolInfo(node);
            var method = returnValue.Symbol as IMethodSymbol;

            if (method != null)
            {
                // LINQ methods that return an IEnumerable are left unbound, while other calls are
                // bound to their invocation result.
                if (method.IsLinqMethodsThatReturnIEnumerable()) return;
            }
            _binder.Bind(node, GetInvocationReturnValue(returnValue.Symbol, node));
        }
        #endregion

        #region Visiting Literal Expressons
        public override void VisitLiteralExpression(LiteralExpressionSyntax node)
        {
            // Non-null literals take the token's parsed value, so the literal 42 becomes the int
            // 42 and "a" becomes the string a.
            _binder.Bind(node, node.IsKind(SyntaxKind.NullLiteralExpression) ? new PrimitiveDataValue(null) : new PrimitiveDataValue(node.Token.Value) );
        }
        #endregion

        #region Visiting ParenthesizedExpression
        public override void VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
        {
            // Parentheses pass their inner value through unchanged.
            _binder.Bind(node, Evaluate(node.Expression));
        }
        #endregion
        #region Visiting ParenthesizedLambdaExpression 
        /// <summary>
        /// Empty so lambda bodies are never walked, just like simple lambdas and anonymous methods.
        /// </summary>
        public override void VisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node)
        {
        }
        #endregion


        #region Visiting PrefixUnaryExpression

        public override void VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
        {
            // The operand is evaluated first so it is bound even when a user-defined operator
            // supplies the result.
            var operand = Evaluate(node.Operand);
            var method = _semanticModel.GetSymbolInfo(node).Symbol as IMethodSymbol;
            if (method != null && method.MethodKind != MethodKind.BuiltinOperator)
            {
                IDataValue result = GetInvocationReturnValue(method, node);
                _binder.Bind(node, result);
            }
            else
            {
                // Built-in unary operators are computed only when the operand's value is known;
                // otherwise the node stays unbound.
                if (operand != null)
                    _binder.Bind(node, _operatorsHandler.PerformUnaryOperation(operand, node.Kind()));
            }
        }
        #endregion

        #region Visiting SimpleLambdaExpression
        public override void VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node)
        {
        }
        #endregion

        #region Visiting ThisExpression
        public override void VisitThisExpression(ThisExpressionSyntax node)
        {
            // In this.x the member access resolves the value itself, so only a standalone this is
            // bound, using its post-execution value.
            if (node.Parent is MemberAccessExpressionSyntax) return;
            _binder.Bind(node, _binder.GetPostExecutionValue(node));
        }
        #endregion

        #region VisitTypeOfExpression

        public override void VisitTypeOfExpression(TypeOfExpressionSyntax node)
        {
            // typeof(T) is treated as a call to Type.GetTypeFromHandle, keyed by the type syntax;
            // Single requires exactly one member with that name.
            var method = _semanticModel.Compilation.GetTypeSymbol<Type>().GetMembers("GetTypeFromHandle").Single();
            _binder.Bind(node, GetInvocationReturnValue(method, node.Type));
        }
        #endregion

        #region Visiting InterpolatedStringExpressionSyntax
        public override void VisitInterpolatedStringExpression(InterpolatedStringExpressionSyntax node)
        {
            // Evaluates each interpolation so it gets its own binding; Consume forces the
            // otherwise lazy Select to run.
            node.ChildNodes()
                .OfType<InterpolationSyntax>()
                .Select(Evaluate)
                .Consume();

            // The whole interpolated string is valued as a call to the first string.Format
            // overload found, keyed by this node.
            var format = _semanticModel.Compilation.GetTypeSymbol<string>().GetMembers("Format").First();
            var invocationDataValue = GetInvocationReturnValue(format, node);
            _binder.Bind(node, invocationDataValue);
        }
        #endregion
        /// <summary>
        /// The core helper of the visitor: it visits the node so that the node binds its own value,
        /// then reads that value back. It returns whatever the binder holds for the node, which is
        /// null when the visit bound nothing.
        /// </summary>
        protected IDataValue Evaluate(SyntaxNode node)
        {
            Visit(node);
            return _binder.GetBoundValue(node);
        }

        protected ITypeSymbol GetRuntimeType(ExpressionSyntax node)
        {
            var declaredType = _semanticModel.GetTypeInfo(node).Type;
            if (declaredType == null) return null;

            // Non-generic types are returned as declared; a type parameter such as T is resolved
            // from the declared type of the pre-execution value stored under its name.
            if (declaredType.TypeKind != TypeKind.TypeParameter)
                return declaredType;

            return _roslynTypeAnalyzer.GetDeclaredType(_binder.GetPreExecutionValue(declaredType.ToString()));
        }

        /// <summary>
        /// Visits an "As" expression, searching for the method result
        /// </summary>
        /// <param name="node">The current node being visited</param>
        private void HandleAsExpression(BinaryExpressionSyntax node)
        {
            // The left value and the target type are resolved separately, and the as result is
            // then decided from the value's runtime type.
            var leftValue = Evaluate(node.Left);
            var asTargetType = GetRuntimeType(node.Right);

            _binder.Bind(node, DetermineAsExpressionResult(leftValue, asTargetType));
        }


        /// <summary>
        /// Gives null (unknown) when the value or its type is unknown, a COM type or an error type.
        /// A target in the inheritance hierarchy casts the value, keeping the original if the cast
        /// fails, and an implemented interface returns the value itself; anything else yields a
        /// null value, as as does at run time.
        /// </summary>
        private IDataValue DetermineAsExpressionResult(IDataValue value, ITypeSymbol asTargetType)
        {
            if (value == null) return null;

            var valueTypeSymbol = _roslynTypeAnalyzer.GetDeclaredType(value);
            if (valueTypeSymbol == null || valueTypeSymbol.IsComType() || valueTypeSymbol.IsErrorType())
                return null;

            if (valueTypeSymbol.GetInheritanceHierarchy().Contains(asTargetType))
                return value.CastTo(asTargetType.ToString()) ?? value;

            if (valueTypeSymbol.AllInterfaces.Contains(asTargetType))
                return value;

            return new PrimitiveDataValue(null);
        }

        /// <summary>
        /// Binds null explicitly when either operand is unknown or is not a string, primitive,
        /// decimal or enum, so only those types reach the operators handler.
        /// </summary>
        private void HandleBinaryExpression(BinaryExpressionSyntax node, IDataValue leftValue, IDataValue rightValue)
        {
            IDataValue result = null;

            if (leftValue != null && rightValue != null)
            {
                if (_roslynTypeAnalyzer.GetDeclaredType(leftValue).IsStringOrPrimitiveOrDecimalOrEnum() &&
                    _roslynTypeAnalyzer.GetDeclaredType(rightValue).IsStringOrPrimitiveOrDecimalOrEnum())
                {
                    result = _operatorsHandler.PerformBinaryOperation(node.Kind(), new List<IDataValue> { leftValue, rightValue });
                }
            }

            _binder.Bind(node, result);
        }

        private void HandleExceptionGracefully(Exception e)
        {
            // The full exception text, including its stack trace, is recorded as the failure.
            _binder.MarkFailure(e.ToString());
        }

        /// <summary>
        /// Both operands are always evaluated. If either is unknown the result is unknown; if
        /// either is null, == is true only when both are null and != is true when exactly one is.
        /// Primitive-like operands use the operators handler, and other objects are compared by
        /// memory address, leaving the result unknown when an address is missing.
        /// </summary>
        private void HandleEqualsOrNotEquals(BinaryExpressionSyntax node)
        {
            IDataValue result = null;

            var operands = new[] { node.Left, node.Right }.Select(Evaluate).ToList();
            if (operands.Any(op => op == null))
            {
                _binder.Bind(node, (IDataValue)null);
                return;
            }

            if (operands.Any(v => v.IsNull) && node.IsKind(SyntaxKind.EqualsExpression))
            {
                // For example, null == x with a non-null x gives false, because not every operand
                // is null.
                result = new PrimitiveDataValue(operands.All(v => v.IsNull));
            }
            else if (operands.Any(v => v.IsNull) && node.IsKind(SyntaxKind.NotEqualsExpression))
            {
                result = new PrimitiveDataValue(!operands.All(v => v.IsNull));
            }
            else if (operands.All(op => _roslynTypeAnalyzer.GetDeclaredType(op).IsStringOrPrimitiveOrDecimalOrEnum()))
            {
                result = _operatorsHandler.PerformBinaryOperation(node.Kind(), operands);
            }
            else
            {
                var referenceEqual = AreReferenceEqual(operands);
                if (referenceEqual.HasValue)
                {
                    if (node.IsKind(SyntaxKind.EqualsExpression))
                        result = new PrimitiveDataValue(referenceEqual == true);
                    else if (node.IsKind(SyntaxKind.NotEqualsExpression))
                        result = new PrimitiveDataValue(referenceEqual == false);                    
                }
            }

            _binder.Bind(node, result);
        }

        /// <summary>
        /// Returns null when any operand's memory address is unknown; otherwise true when every
        /// address is the same, meaning there is one distinct address.
        /// </summary>
        private bool? AreReferenceEqual(List<IDataValue> operands)
        {
            var memoryAddresses = operands.Select(value => value.GetMemoryAddress());
            if (memoryAddresses.Any(a => a == null))
                return null;
            return memoryAddresses.Distinct().Count() == 1;
        }

        public SemanticPosition SemanticPosition
        {
            // Built afresh on each read from the start of the expression being visualized, so the
            // binder's result must already hold that expression.
            get { return new SemanticPosition(_semanticModel, _binder.Result.ExpressionBeingVisualized.SpanStart); }
        }

        private void HandleIdentifier(SyntaxNode node)
        {
            var symbol = _semanticModel.GetSymbolInfo(node).Symbol;
            IDataValue value;
            // A value captured for an out variable, found by the symbol's first declaration
            // location, takes priority over the snapshots.
            if (symbol != null && _binder.TryGetOutVarValue(symbol.Locations.First(), out value))
            {
                _binder.Bind(node, value);
                return;
            }
            // Events, fields, locals and parameters use the pre-execution value stored under the
            // node's text; properties fall back to invoking the getter on the full enclosing
            // expression. Any other symbol, or no symbol, gives null and nothing is bound.
            value = new SwitchOnType<ISymbol, IDataValue>(symbol)
                .Case<IEventSymbol>(s => _binder.GetPreExecutionValue(node.ToString()))
                .Case<IFieldSymbol>(s => _binder.GetPreExecutionValue(node.ToString()))
                .Case<ILocalSymbol>(s => _binder.GetPreExecutionValue(node.ToString()))
                .Case<IParameterSymbol>(s => _binder.GetPreExecutionValue(node.ToString()))
                .Case<IPropertySymbol>(s => _binder.GetPreExecutionValue(node.ToString()) ?? GetInvocationReturnValue(s, CompleteExpressionFinder.GetCompleteExpression(node)))
                .Default(s => null);

            if (value != null)
            {
                // An identifier used directly as an argument binds its value to the argument node,
                // which is where HandleIndexerExpression and the argument visit look for it.
                if (node.Parent is ArgumentSyntax)
                    _binder.Bind(node.Parent, value);
                else
                    _binder.Bind(node, value);
            }

        }

        public override void VisitAnonymousObjectMemberDeclarator(AnonymousObjectMemberDeclaratorSyntax node)
        {
            // Only the member's value expression is evaluated; the name part is not visited.
            Evaluate(node.Expression);
        }

        private void HandleIsExpression(BinaryExpressionSyntax node)
        {
            if (node.ToString() == "nameof") return;

            var leftValue = Evaluate(node.Left);

            if (leftValue == null)
            {
                _binder.Bind(node, (IDataValue)null);
                return;
            }
            // A null value is never an instance of any type, so is yields false.
            if (leftValue.IsNull)
            {
                _binder.Bind(node, new PrimitiveDataValue(false));
                return;
            }

            var valueTypeSymbol = _roslynTypeAnalyzer.GetDeclaredType(leftValue);
            if (valueTypeSymbol == null || valueTypeSymbol.IsComType() || valueTypeSymbol.IsErrorType())
            {
                _binder.Bind(node, (IDataValue)null);
                return;
            }

            // Resolved through GetRuntimeType so that is T works for a generic parameter bound at
            // run time.
            var targetTypeSymbol = GetRuntimeType(node.Right);
            
            // True when the target type appears among the value type's interfaces or in its
            // inheritance hierarchy, compared with the project's symbol comparer.
            _binder.Bind(node,
                new PrimitiveDataValue(valueTypeSymbol.AllInterfaces.Concat(valueTypeSymbol.GetInheritanceHierarchy())
                    .Any(t => SymbolEqualityComparer.Comparer.Equals(t, targetTypeSymbol))));
        }

        #region Evaluating Binary Expressions

        private void HandleRegularBinaryExpression(BinaryExpressionSyntax node)
        {
            // Evaluates the left operand before the right, matching C#'s evaluation order.
            HandleBinaryExpression(node, Evaluate(node.Left), Evaluate(node.Right));
        }

        /// <summary>
        /// Covers ??, &amp;&amp; and ||: when the left value alone decides the result, that value
        /// is bound and the right side is marked unevaluated instead of being walked; for example
        /// false &amp;&amp; f() binds false and leaves f() unevaluated.
        /// </summary>
        private void HandleShortCircuitingBinaryExpression(BinaryExpressionSyntax node)
        {
            var leftValue = Evaluate(node.Left);
            // An unknown left value makes the whole expression unknown, and the right side is not
            // visited.
            if (leftValue == null)
            {
                _binder.Bind(node, (IDataValue)null);
                return;
            }

            if (node.IsKind(SyntaxKind.CoalesceExpression) && !leftValue.IsNull)
            {
                _binder.Bind(node, leftValue);
                _binder.MarkUnevaluated(node.Right);
            }
            else if (node.IsKind(SyntaxKind.LogicalAndExpression) &&  leftValue.GetBooleanValue() == false)
            {
                _binder.Bind(node, leftValue);
                _binder.MarkUnevaluated(node.Right);
            }
            else if (node.IsKind(SyntaxKind.LogicalOrExpression) &&  leftValue.GetBooleanValue() == true)
            {
                _binder.Bind(node, leftValue);
                _binder.MarkUnevaluated(node.Right);
            }
            else
            {
                HandleBinaryExpression(node, leftValue, Evaluate(node.Right));
            }

        }
        #endregion

        #region Assignment Expressions

        /// <summary>
        /// Evaluates the receiver of a member-access target, and the array or indexer receiver and
        /// arguments of an element-access target, but not the target itself; then evaluates the
        /// right side.
        /// </summary>
        protected virtual void HandleSimpleAssignment(AssignmentExpressionSyntax node)
        {
            if (node.Left is MemberAccessExpressionSyntax)
                Evaluate(((MemberAccessExpressionSyntax)node.Left).Expression);
            if (node.Left is ElementAccessExpressionSyntax)
            {

                var elementAccess = (ElementAccessExpressionSyntax)node.Left;
                Evaluate(elementAccess.Expression);
                Evaluate(elementAccess.ArgumentList);
            }
            Evaluate(node.Right);
        }

        private void HandleOperationAssignment(AssignmentExpressionSyntax node)
        {
            IDataValue result = null;

            // The left side is evaluated for its current value; for x += 3 with x equal to 2, the
            // operators handler is asked for an AddExpression on 2 and 3.
            var leftValue = Evaluate(node.Left);
            var rightValue = Evaluate(node.Right);

            // Unknown or invalid operands on either side leave the assignment bound to null.
            if (leftValue != null && !(leftValue is InvalidDataValue) && rightValue != null && !(rightValue is InvalidDataValue))
            {
                result = _operatorsHandler.PerformBinaryOperation(
                    TranslateAssignmentOperationToOperationText(node.Kind()),
                    new List<IDataValue> { leftValue, rightValue });
            }

            _binder.Bind(node, result);
        }

        private static bool IsTargetOfAssignment(SyntaxNode node)
        {
            var parentNode = node.Parent as BinaryExpressionSyntax;
            // True only when the node is the Left of a parent BinaryExpressionSyntax whose kind is
            // one of the assignment kinds.
            return parentNode != null && parentNode.IsKindOf(RoslynConsts.Assignments) && node == parentNode.Left;
        }

        /// <summary>
        /// Maps each compound assignment kind to the binary operator it applies; any kind not
        /// listed, such as ??=, throws ArgumentException, which FindValues records as a failure.
        /// </summary>
        private static SyntaxKind TranslateAssignmentOperationToOperationText(SyntaxKind kind)
        {
            switch (kind)
            {
                case SyntaxKind.AddAssignmentExpression:
                    return SyntaxKind.AddExpression;
                case SyntaxKind.AndAssignmentExpression:
                    return SyntaxKind.BitwiseAndExpression;
                case SyntaxKind.ExclusiveOrAssignmentExpression:
                    return SyntaxKind.ExclusiveOrExpression;
                case SyntaxKind.DivideAssignmentExpression:
                    return SyntaxKind.DivideExpression;
                case SyntaxKind.LeftShiftAssignmentExpression:
                    return SyntaxKind.LeftShiftExpression;
                case SyntaxKind.ModuloAssignmentExpression:
                    return SyntaxKind.ModuloExpression;
                case SyntaxKind.MultiplyAssignmentExpression:
                    return SyntaxKind.MultiplyExpression;
                case SyntaxKind.OrAssignmentExpression:
                    return SyntaxKind.BitwiseOrExpression;
                case SyntaxKind.RightShiftAssignmentExpression:
                    return SyntaxKind.RightShiftExpression;
                case SyntaxKind.SubtractAssignmentExpression:
                    return SyntaxKind.SubtractExpression;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Handles a call to string.Concat by evaluating each operand and binding the first Concat
        /// overload's invocation result. Otherwise it folds a + chain from left to right, so "a" +
        /// b + "c" becomes Add(Add("a", b), "c"); the lazy Select runs each Evaluate during the
        /// fold, and an empty operand list makes Aggregate throw.
        /// </summary>
        private void HandleStringConcat(ExpressionSyntax node, bool isCallToStringConcat, IEnumerable<ExpressionSyntax> operands)
        {
            if (isCallToStringConcat)
            {
                operands.ForEach(op => Evaluate(op));
                var invocationDataValue = GetInvocationReturnValue(_semanticModel.Compilation.GetTypeSymbol<string>().GetMembers("Concat").First(), node);
                _binder.Bind(node, invocationDataValue);
            }
            else
            {
                var values = operands.Select(Evaluate);
                var overallValue = values.Aggregate((a, b) => _operatorsHandler.PerformBinaryOperation(SyntaxKind.AddExpression, new List<IDataValue> { a, b }));
                _binder.Bind(node, overallValue);
            }
        }
        #endregion
    }
}
