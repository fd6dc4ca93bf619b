/*
 * Adapts the default completion strategy to expressions that contain the "[obj]" placeholder. Each
 * placeholder in the buffer text becomes a cast of x to the concrete type of the value shown by
 * the edited node's parent. The trigger position is shifted by the extra length that the
 * substitutions before it add.
 */
using System.Linq;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Glyph;
using DebuggerShared.Extension_Methods;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Editor
{
	public class CustomExpressionCompletionStrategy : DefaultEditorCompletionStrategy
	{
		public CustomExpressionCompletionStrategy(DebugController debugController, IEditorIntellisenseHintsService intellisenseHintsService, IGlyphProvider glyphService) :
			base(CustomExpressionEditorCSharpType.Instance, intellisenseHintsService, glyphService, debugController)
		{
		}

		private static string BuildSubstitution(ICompletionSession session)
		{
			// Single() throws unless the parent node shows exactly one value. A null concrete type
			// falls back to object.
			var value = session.TextView.GetDependency<ExpressionTreeNode>(QuickWatchEditorConsts.NodeKey)
				.Parent.GetValuesShownInNode().Single();
			var concreteType = value.GetConcreteType() ?? 
			    Infrastructure.Roslyn.RoslynConsts.ObjectSymbol;
			string typeString = concreteType.ToDisplayString(Microsoft.CodeAnalysis.SymbolDisplayFormat.CSharpErrorMessageFormat);
			return session.BuildObjKeywordSubstitution(typeString);
		}

		protected override string GetTargetString(ICompletionSession session, int sessionTriggerPosition)
		{
			string substitution = BuildSubstitution(session);
			return session.TextView.TextBuffer.CurrentSnapshot.GetText().Replace("[obj]", substitution);
		}

		protected override int GetTargetStringPosition(ICompletionSession session, int sessionTriggerPosition)
		{
			string substitution = BuildSubstitution(session);
			// Example: for type Foo the substitution is "((Foo)x)", which is three characters
			// longer than "[obj]", so two placeholders before the position move it by six.
			return session.GetIndexInStringAfterObjKeywordSubstitution(sessionTriggerPosition - 1, substitution);
		}
	}
}
