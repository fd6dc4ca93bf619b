/*
 * Walks a syntax node to collect expression values, checking a cancellation token before each
 * default-visited node. Cancellation propagates, a thrown evaluation exception ends the walk but
 * keeps values bound so far, and other errors are wrapped with the node text.
 */
using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.Infrastructure.DataValues;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.StatementVisualization
{
    /// <summary>
    /// Abstract visitor that handles scenarios in which node processing has to be async.
    /// </summary>
    public abstract class AsyncFindExpressionValuesVisitor : FindExpressionValuesVisitor
    {
        readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Creates an instance of <see cref="FindExpressionValuesVisitor"/>.
        /// </summary>
        protected AsyncFindExpressionValuesVisitor(CancellationToken cancellationToken, SemanticModel semanticModel, ExpressionValueBinder binder,
            IInvocationResultObtainer invocationResultObtainer, IRoslynTypeAnalyzer roslynTypeAnalyzer)
            : base(semanticModel, binder, invocationResultObtainer, roslynTypeAnalyzer)
        {
            _cancellationToken = cancellationToken;
        }

        /// <inheritdoc />
        public override void DefaultVisit(SyntaxNode node)
        {
            // Stops the walk between nodes once cancellation is requested.
            _cancellationToken.ThrowIfCancellationRequested();

            base.DefaultVisit(node);
        }

        /// <inheritdoc />
        protected override void FindValuesImpl(SyntaxNode node)
        {
            try
            {
                Visit(node);
            }
            catch (TaskCanceledException)
            {
                // Rethrows only if this token was cancelled; otherwise the task cancellation is
                // swallowed and partial results stay.
                _cancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                // Placed before the general catch so cancellation is not wrapped in
                // InvalidOperationException; TaskCanceledException, a subclass, is caught above
                // first.
                throw;
            }
            catch (ExceptionDuringStatementEvaluationException)
            {
                // Not returning failure on purpose, as we should display partial results
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to retrieve expression values for: " + node, e);
            }
        }
    }
}
