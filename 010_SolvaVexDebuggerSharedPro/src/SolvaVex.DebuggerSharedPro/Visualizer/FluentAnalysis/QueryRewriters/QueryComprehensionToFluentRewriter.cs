using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.StatementVisualization;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters
{
    /// <summary>
    /// Rewrites each query expression (<c>from x in items where x > 1 select x * 2</c>) into the method calls the compiler
    /// makes of it (<c>items.Where(x => x > 1).Select(x => x * 2)</c>, C# specification "Query expression translation"),
    /// so that the LINQ analysis sees one operator per clause. Range variables that live on together (after a second
    /// <c>from</c>, a <c>let</c> or a <c>join</c>) travel in an anonymous object (a transparent identifier, <c>__t0</c>),
    /// read as <c>__t0.x</c>. Each lambda it makes gets its own lambda annotation.
    /// <see cref="FluentToComprehensionMap"/> tells, for the source and each call made, the clause of the query it stands
    /// for (its keyword and node); <see cref="FluentLambdaToComprehensionNodeMap"/>, for each lambda made, the clause
    /// expression it runs.
    /// </summary>
    public class QueryComprehensionToFluentRewriter : CSharpSyntaxRewriter
    {
        private const string TransparentIdentifierPrefix = "__t";

        private readonly ILambdaAnnotationGenerator _lambdaAnnotationGenerator;
        private int _transparentIdentifierCount;
        private int _nestedQueries;

        public Dictionary<SyntaxNode, NodeInfo> FluentToComprehensionMap { get; } = new Dictionary<SyntaxNode, NodeInfo>();

        public Dictionary<SyntaxNode, NodeInfo> FluentLambdaToComprehensionNodeMap { get; } = new Dictionary<SyntaxNode, NodeInfo>();

        /// <param name="model">The model of the tree the queries stand in (the translation itself is by syntax only).</param>
        /// <param name="lambdaAnnotationGenerator">Gives each lambda made its annotation.</param>
        public QueryComprehensionToFluentRewriter(SemanticModel model, ILambdaAnnotationGenerator lambdaAnnotationGenerator)
        {
            _lambdaAnnotationGenerator = lambdaAnnotationGenerator;
        }

        public override SyntaxNode VisitQueryExpression(QueryExpressionSyntax node)
        {
            // Queries inside the clauses first; the clauses of 'node' (in its tree) give the keywords and nodes mapped to.
            _nestedQueries++;
            var visited = (QueryExpressionSyntax)base.VisitQueryExpression(node);
            _nestedQueries--;

            FromClauseSyntax from = node.FromClause;
            ExpressionSyntax current = Map(visited.FromClause.Expression.WithoutTrivia(), new NodeInfo(from.FromKeyword, from));
            if (from.Type != null)
            {
                current = Map(Call(current, "Cast", visited.FromClause.Type.WithoutTrivia()), new NodeInfo(from.Type));
            }

            var scope = new RangeScope(from.Identifier);
            QueryBodySyntax body = node.Body;
            QueryBodySyntax visitedBody = visited.Body;
            while (true)
            {
                for (int i = 0; i < body.Clauses.Count; i++)
                {
                    current = TranslateClause(current, ref scope, body.Clauses[i], visitedBody.Clauses[i]);
                }
                current = TranslateSelectOrGroup(current, scope, body.SelectOrGroup, visitedBody.SelectOrGroup, body.Clauses.Count > 0);

                if (body.Continuation == null)
                {
                    break;
                }
                // "… into y body": from y in (the query so far) body
                scope = new RangeScope(body.Continuation.Identifier);
                body = body.Continuation.Body;
                visitedBody = visitedBody.Continuation.Body;
            }

            return current.WithTriviaFrom(node);
        }

        private ExpressionSyntax TranslateClause(ExpressionSyntax current, ref RangeScope scope, QueryClauseSyntax clause, QueryClauseSyntax visitedClause)
        {
            switch (clause)
            {
                case WhereClauseSyntax where:
                {
                    var lambda = Lambda(scope, ((WhereClauseSyntax)visitedClause).Condition, where.Condition, where.WhereKeyword);
                    return Map(Call(current, "Where", lambda), where.WhereKeyword, where);
                }
                case LetClauseSyntax let:
                {
                    // current.Select(x => new { x, y = e })
                    var value = scope.Rewrite(((LetClauseSyntax)visitedClause).Expression);
                    var next = scope.Extend(NewTransparentIdentifier(), let.Identifier);
                    var lambda = Lambda(scope.Parameter, Combine(scope, let.Identifier, value), let.Expression, let.LetKeyword);
                    scope = next;
                    return Map(Call(current, "Select", lambda), let.LetKeyword, let);
                }
                case FromClauseSyntax from:
                {
                    // current.SelectMany(x => e, (x, y) => new { x, y })
                    var visitedFrom = (FromClauseSyntax)visitedClause;
                    ExpressionSyntax collection = scope.Rewrite(visitedFrom.Expression);
                    if (visitedFrom.Type != null)
                    {
                        collection = Call(collection, "Cast", visitedFrom.Type.WithoutTrivia());
                    }
                    var collectionSelector = Lambda(scope.Parameter, collection, from.Expression, from.FromKeyword);
                    var next = scope.Extend(NewTransparentIdentifier(), from.Identifier);
                    var resultSelector = Lambda(new[] { scope.Parameter, from.Identifier.WithoutTrivia() },
                        Combine(scope, from.Identifier, SyntaxFactory.IdentifierName(from.Identifier.WithoutTrivia())), from, from.FromKeyword);
                    scope = next;
                    return Map(Call(current, "SelectMany", collectionSelector, resultSelector), from.FromKeyword, from);
                }
                case JoinClauseSyntax join:
                    return TranslateJoin(current, ref scope, join, (JoinClauseSyntax)visitedClause);
                case OrderByClauseSyntax orderBy:
                {
                    var visitedOrderings = ((OrderByClauseSyntax)visitedClause).Orderings;
                    for (int i = 0; i < orderBy.Orderings.Count; i++)
                    {
                        OrderingSyntax ordering = orderBy.Orderings[i];
                        bool descending = ordering.AscendingOrDescendingKeyword.IsKind(SyntaxKind.DescendingKeyword);
                        string method = (i == 0 ? "OrderBy" : "ThenBy") + (descending ? "Descending" : string.Empty);
                        var lambda = Lambda(scope, visitedOrderings[i].Expression, ordering.Expression, orderBy.OrderByKeyword);
                        current = Map(Call(current, method, lambda), i == 0
                            ? new NodeInfo(orderBy.OrderByKeyword, ordering)
                            : new NodeInfo(ordering));
                    }
                    return current;
                }
                default:
                    return current;
            }
        }

        private ExpressionSyntax TranslateJoin(ExpressionSyntax current, ref RangeScope scope, JoinClauseSyntax join, JoinClauseSyntax visitedJoin)
        {
            // current.Join(e, x => k1, y => k2, (x, y) => new { x, y })
            // current.GroupJoin(e, x => k1, y => k2, (x, g) => new { x, g })   (… into g)
            ExpressionSyntax inner = visitedJoin.InExpression.WithoutTrivia();
            if (visitedJoin.Type != null)
            {
                inner = Call(inner, "Cast", visitedJoin.Type.WithoutTrivia());
            }
            var outerKey = Lambda(scope, visitedJoin.LeftExpression, join.LeftExpression, join.JoinKeyword);
            var innerKey = Lambda(new RangeScope(join.Identifier), visitedJoin.RightExpression, join.RightExpression, join.JoinKeyword);

            SyntaxToken resultIdentifier = join.Into?.Identifier ?? join.Identifier;
            var next = scope.Extend(NewTransparentIdentifier(), resultIdentifier);
            var resultSelector = Lambda(new[] { scope.Parameter, join.Identifier.WithoutTrivia() },
                Combine(scope, resultIdentifier, SyntaxFactory.IdentifierName(join.Identifier.WithoutTrivia())), join, join.JoinKeyword);
            scope = next;

            string method = join.Into == null ? "Join" : "GroupJoin";
            return Map(Call(current, method, SyntaxFactory.Argument(inner), outerKey, innerKey, resultSelector), join.JoinKeyword, join);
        }

        private ExpressionSyntax TranslateSelectOrGroup(ExpressionSyntax current, RangeScope scope, SelectOrGroupClauseSyntax clause,
            SelectOrGroupClauseSyntax visitedClause, bool hasClausesBefore)
        {
            if (clause is GroupClauseSyntax group)
            {
                var visitedGroup = (GroupClauseSyntax)visitedClause;
                var keySelector = Lambda(scope, visitedGroup.ByExpression, group.ByExpression, group.GroupKeyword);
                ExpressionSyntax groupCall = scope.IsParameter(visitedGroup.GroupExpression)
                    ? Call(current, "GroupBy", keySelector)
                    : Call(current, "GroupBy", keySelector, Lambda(scope, visitedGroup.GroupExpression, group.GroupExpression, group.GroupKeyword));
                return Map(groupCall, group.GroupKeyword, group);
            }

            var select = (SelectClauseSyntax)clause;
            var visitedSelect = (SelectClauseSyntax)visitedClause;
            if (hasClausesBefore && scope.IsParameter(visitedSelect.Expression))
            {
                // A degenerate "select x" after other clauses adds no call.
                return current;
            }
            var selector = Lambda(scope, visitedSelect.Expression, select.Expression, select.SelectKeyword);
            return Map(Call(current, "Select", selector), select.SelectKeyword, select);
        }

        private ExpressionSyntax Map(ExpressionSyntax call, SyntaxToken keyword, SyntaxNode clause)
        {
            return Map(call, new NodeInfo(keyword, clause));
        }

        /// <summary>Maps a call of the outermost query to its clause (the operators of a query inside a clause run in its lambda).</summary>
        private ExpressionSyntax Map(ExpressionSyntax call, NodeInfo clause)
        {
            if (_nestedQueries == 0)
            {
                FluentToComprehensionMap[call] = clause;
            }
            return call;
        }

        private static InvocationExpressionSyntax Call(ExpressionSyntax target, string method, params ArgumentSyntax[] arguments)
        {
            return SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, target, SyntaxFactory.IdentifierName(method)),
                SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList(arguments, arguments.Skip(1).Select(_ => SyntaxFactory.Token(SyntaxKind.CommaToken).WithTrailingTrivia(SyntaxFactory.Space)))));
        }

        private static InvocationExpressionSyntax Call(ExpressionSyntax target, string method, LambdaExpressionSyntax first, params LambdaExpressionSyntax[] more)
        {
            return Call(target, method, new[] { first }.Concat(more).Select(SyntaxFactory.Argument).ToArray());
        }

        private static InvocationExpressionSyntax Call(ExpressionSyntax target, string method, ArgumentSyntax first, params LambdaExpressionSyntax[] more)
        {
            return Call(target, method, new[] { first }.Concat(more.Select(SyntaxFactory.Argument)).ToArray());
        }

        private static InvocationExpressionSyntax Call(ExpressionSyntax target, string genericMethod, TypeSyntax typeArgument)
        {
            var name = SyntaxFactory.GenericName(SyntaxFactory.Identifier(genericMethod),
                SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList(typeArgument)));
            return SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, target, name));
        }

        private LambdaExpressionSyntax Lambda(RangeScope scope, ExpressionSyntax visitedBody, SyntaxNode clauseExpression, SyntaxToken keyword)
        {
            return Lambda(scope.Parameter, scope.Rewrite(visitedBody), clauseExpression, keyword);
        }

        private LambdaExpressionSyntax Lambda(SyntaxToken parameter, ExpressionSyntax body, SyntaxNode clauseExpression, SyntaxToken keyword)
        {
            var lambda = SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(parameter), body.WithoutTrivia()).WithArrowToken(Arrow());
            return Annotate(lambda, clauseExpression, keyword);
        }

        private LambdaExpressionSyntax Lambda(SyntaxToken[] parameters, ExpressionSyntax body, SyntaxNode clauseExpression, SyntaxToken keyword)
        {
            var parameterList = SyntaxFactory.ParameterList(SyntaxFactory.SeparatedList(parameters.Select(SyntaxFactory.Parameter),
                parameters.Skip(1).Select(_ => SyntaxFactory.Token(SyntaxKind.CommaToken).WithTrailingTrivia(SyntaxFactory.Space))));
            var lambda = SyntaxFactory.ParenthesizedLambdaExpression(parameterList, body.WithoutTrivia()).WithArrowToken(Arrow());
            return Annotate(lambda, clauseExpression, keyword);
        }

        private LambdaExpressionSyntax Annotate(LambdaExpressionSyntax lambda, SyntaxNode clauseExpression, SyntaxToken keyword)
        {
            lambda = lambda.WithAdditionalAnnotations(_lambdaAnnotationGenerator.GenerateLambdaAnnotation());
            FluentLambdaToComprehensionNodeMap[lambda] = new NodeInfo(keyword, clauseExpression);
            return lambda;
        }

        private static SyntaxToken Arrow()
        {
            return SyntaxFactory.Token(SyntaxKind.EqualsGreaterThanToken).WithLeadingTrivia(SyntaxFactory.Space).WithTrailingTrivia(SyntaxFactory.Space);
        }

        /// <summary><c>new { x, y = value }</c>: what the scope's parameter holds, and the new range variable.</summary>
        private static ExpressionSyntax Combine(RangeScope scope, SyntaxToken newVariable, ExpressionSyntax value)
        {
            var kept = SyntaxFactory.AnonymousObjectMemberDeclarator(SyntaxFactory.IdentifierName(scope.Parameter));
            AnonymousObjectMemberDeclaratorSyntax added = value is IdentifierNameSyntax identifier && identifier.Identifier.ValueText == newVariable.ValueText
                ? SyntaxFactory.AnonymousObjectMemberDeclarator(value.WithoutTrivia())
                : SyntaxFactory.AnonymousObjectMemberDeclarator(SyntaxFactory.NameEquals(SyntaxFactory.IdentifierName(newVariable.WithoutTrivia()),
                    SyntaxFactory.Token(SyntaxKind.EqualsToken).WithLeadingTrivia(SyntaxFactory.Space).WithTrailingTrivia(SyntaxFactory.Space)), value.WithoutTrivia());
            return SyntaxFactory.AnonymousObjectCreationExpression(SyntaxFactory.SeparatedList(new[] { kept, added },
                    new[] { SyntaxFactory.Token(SyntaxKind.CommaToken).WithTrailingTrivia(SyntaxFactory.Space) }))
                .WithNewKeyword(SyntaxFactory.Token(SyntaxKind.NewKeyword).WithTrailingTrivia(SyntaxFactory.Space));
        }

        private SyntaxToken NewTransparentIdentifier()
        {
            return SyntaxFactory.Identifier(TransparentIdentifierPrefix + _transparentIdentifierCount++);
        }

        /// <summary>The range variables a clause sees, and how each is read from the parameter of the clause's lambda.</summary>
        private class RangeScope
        {
            private readonly Dictionary<SyntaxToken, ExpressionSyntax> _access;

            public RangeScope(SyntaxToken variable)
                : this(variable.WithoutTrivia(), new Dictionary<SyntaxToken, ExpressionSyntax>(new RangeVariablesComparer()))
            {
            }

            private RangeScope(SyntaxToken parameter, Dictionary<SyntaxToken, ExpressionSyntax> access)
            {
                Parameter = parameter;
                _access = access;
            }

            public SyntaxToken Parameter { get; }

            /// <summary>The scope after <paramref name="variable"/> joins: both travel in <paramref name="transparentIdentifier"/>.</summary>
            public RangeScope Extend(SyntaxToken transparentIdentifier, SyntaxToken variable)
            {
                var access = new Dictionary<SyntaxToken, ExpressionSyntax>(new RangeVariablesComparer());
                var transparent = SyntaxFactory.IdentifierName(transparentIdentifier);
                if (_access.Count == 0)
                {
                    access[Parameter] = Member(transparent, Parameter);
                }
                foreach (var pair in _access)
                {
                    access[pair.Key] = Prefix(pair.Value, transparent);
                }
                access[variable] = Member(transparent, variable);
                return new RangeScope(transparentIdentifier, access);
            }

            public bool IsParameter(ExpressionSyntax expression)
            {
                return expression is IdentifierNameSyntax identifier && identifier.Identifier.ValueText == Parameter.ValueText;
            }

            /// <summary>The expression with each range variable read through the parameter (unchanged when it is the parameter itself).</summary>
            public ExpressionSyntax Rewrite(ExpressionSyntax expression)
            {
                if (_access.Count == 0)
                {
                    return expression.WithoutTrivia();
                }
                return ((ExpressionSyntax)new RangeVariableAccessRewriter(_access).Visit(expression)).WithoutTrivia();
            }

            private static ExpressionSyntax Member(ExpressionSyntax target, SyntaxToken name)
            {
                return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, target,
                    SyntaxFactory.IdentifierName(name.WithoutTrivia()));
            }

            private static ExpressionSyntax Prefix(ExpressionSyntax access, ExpressionSyntax transparent)
            {
                if (access is MemberAccessExpressionSyntax member)
                {
                    return member.WithExpression(Prefix(member.Expression, transparent));
                }
                return Member(transparent, ((IdentifierNameSyntax)access).Identifier);
            }
        }

        private class RangeVariableAccessRewriter : CSharpSyntaxRewriter
        {
            private readonly Dictionary<SyntaxToken, ExpressionSyntax> _access;

            public RangeVariableAccessRewriter(Dictionary<SyntaxToken, ExpressionSyntax> access)
            {
                _access = access;
            }

            public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
            {
                if (!_access.TryGetValue(node.Identifier, out ExpressionSyntax access) || !IsVariableReference(node))
                {
                    return node;
                }
                return access.WithTriviaFrom(node);
            }

            private static bool IsVariableReference(IdentifierNameSyntax node)
            {
                switch (node.Parent)
                {
                    case MemberAccessExpressionSyntax member when member.Name == node:
                    case QualifiedNameSyntax _:
                    case NameEqualsSyntax _:
                    case NameColonSyntax _:
                    case MemberBindingExpressionSyntax _:
                        return false;
                    default:
                        return true;
                }
            }
        }
    }
}
