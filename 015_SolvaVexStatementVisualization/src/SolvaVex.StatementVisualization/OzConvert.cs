/*
 * Converts Roslyn syntax positions and debugger data values into the Oz transfer types, and maps
 * Oz positions back to Roslyn offsets. Text spans are rebased so that lines count from the start
 * of a container node, and lines and columns are shifted from zero-based to one-based.
 * ToOzExpressionWithValue combines a rebased span with a rendered value. GetRoslynSpan goes the
 * other way, turning an Oz start and end position into an absolute TextSpan through a tree
 * extension.
 */
using System;
using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace SolvaVex.StatementVisualization
{
	public static class OzConvert
{
    /// <summary>
    /// Builds the span and value, then falls back to the expression's source text for Name and
    /// InternalName whenever the value reports them as "n/a".
    /// </summary>
    public static OzExpressionWithValue ToOzExpressionWithValue(ExpressionWithValue expr, ITypeSymbol type, SyntaxNode container)
    {
        var ret = new OzExpressionWithValue 
        {
            TextSpan = ToNormalizedOzTextSpan(expr.Expression, container),
            Value = ToOzValue(expr.Value, type)
        };
        ret.Value.Name = ret.Value.Name == "n/a" ? expr.Expression.ToString() : ret.Value.Name;
        ret.Value.InternalName = ret.Value.InternalName == "n/a" ? expr.Expression.ToString() : ret.Value.InternalName;           
        return ret;
    }

    /// <summary>
    /// Renders the display text through ValueRenderer using the Roslyn type, unlike
    /// ToOzValueWithSpan, which uses the value's own ToString.
    /// </summary>
    public static OzValue ToOzValue(IDataValue value, ITypeSymbol type)
    {
        return new OzValue
        {
            Name = value.DisplayName,
            Value = ValueRenderer.RenderValueForDisplay(value, type),
            Type = value.ConcreteTypeReference,
            HasChildren = value.HasDataMembers,
            InternalName = value.InternalName,
        };
    }

    public static OzValueWithSpan ToOzValueWithSpan(this IDataValue value, TextSpan textSpan, SyntaxNode container)
    {
        return new OzValueWithSpan
        {
            Name = value.DisplayName,
            Value = value.ToString(),
            Type = value.ConcreteTypeReference,
            HasChildren = value.HasDataMembers,
            InternalName = value.InternalName,
            Span = ToNormalizedOzTextSpan(textSpan, container)
        };
    }

    public static OzTextSpan ToNormalizedOzTextSpan(SyntaxNode node, SyntaxNode container)
    {
        var containerStartLine = container.GetLocation().GetLineSpan().StartLinePosition.Line;
            
        var startLinePosition = node.GetLocation().GetLineSpan().StartLinePosition;
        var endLinePosition = node.GetLocation().GetLineSpan().EndLinePosition;
        return new OzTextSpan
        {
            Start = new OzTextPosition(startLinePosition.Line - containerStartLine + 1, startLinePosition.Character + 1),
            End = new OzTextPosition(endLinePosition.Line - containerStartLine + 1, endLinePosition.Character + 1),
        };
    }

    /// <summary>
    /// Uses the same rebasing as the SyntaxNode overload, but the raw span is first resolved to
    /// line positions through the container's syntax tree, so the span must belong to that tree.
    /// </summary>
    public static OzTextSpan ToNormalizedOzTextSpan(this TextSpan span, SyntaxNode container)
    {
        var containerStartLine = container.GetLocation().GetLineSpan().StartLinePosition.Line;
        var locationSpan = container.SyntaxTree.GetLocation(span).GetLineSpan();
        var startLinePosition = locationSpan.StartLinePosition;
        var endLinePosition = locationSpan.EndLinePosition;
        return new OzTextSpan
        {
            Start = new OzTextPosition(startLinePosition.Line - containerStartLine + 1, startLinePosition.Character + 1),
            End = new OzTextPosition(endLinePosition.Line - containerStartLine + 1, endLinePosition.Character + 1),
        };
    }

    public static TextSpan GetRoslynSpan(SyntaxTree syntaxTree, OzTextSpan span)
    {
        var start = GetRoslynPosition(syntaxTree, span.Start);
        var end = GetRoslynPosition(syntaxTree, span.End);
        // TextSpan.FromBounds throws when end falls before start, so an Oz span whose End precedes
        // its Start fails here.
        var roslynTextSpan = TextSpan.FromBounds(start, end);
        return roslynTextSpan;
    }

    private static int GetRoslynPosition(SyntaxTree syntaxTree, OzTextPosition point)
    {
        return syntaxTree.GetRoslynPosition(point.Line, point.Column);
    }
}
}
