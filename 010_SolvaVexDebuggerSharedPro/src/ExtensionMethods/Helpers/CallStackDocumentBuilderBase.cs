/*
 * Renders a sequence of stack frames into a WPF FlowDocument as a single paragraph with one line
 * per frame. Namespace, type and member names get theme-based brushes and become hyperlinks when
 * Roslyn finds their symbol in source. Build calls WriteLine once per frame, and WriteLine calls
 * CreateSignature. CreateSignature falls back to one plain Run when the frame did not parse or its
 * type is unknown. Otherwise it splits the signature at dots into linked segments. When a member
 * name matches several source symbols, the derived class decides what a click does through
 * OnHyperlinkClicked, and it can show the candidates with OpenPopUp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.Windows.Media;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.ContextActions;
using SolvaVex.DebuggerSharedPro.ContextActions.QuickActions.Breakpoints;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public abstract class CallStackDocumentBuilderBase<T> where T : AbstractStackFrame
	{
		/// <summary>
		/// Assigned after the brushes are loaded, so an exception from the resource lookup leaves
		/// it unset; the constructor only logs that exception.
		/// </summary>
		private readonly IRoslynServices _roslynServices;
		/// <summary>
		/// The four brushes are replaced together whenever UpdateColorsByTheme runs, so lines built
		/// later pick up the new theme.
		/// </summary>
		private Brush _classBrush;
		private Brush _methodBrush;
		private Brush _nonUserCodeBrush;
		private Brush _defaultBrush;

		[ImportingConstructor]
		public CallStackDocumentBuilderBase(IRoslynServices roslynServices, IThemingManager themingManager)
		{
			try
			{
				UpdateColorsByTheme();
				_roslynServices = roslynServices;
				// Theme changes refresh only the cached brushes; inlines already built keep the
				// brushes they were created with.
				themingManager.ThemeChanged += (sender, args) => UpdateColorsByTheme();
			}
			catch (Exception e)
			{
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Erorr in MEF ctor", e, WarnOrErrorLevel.Error);
			}
		}
		private void UpdateColorsByTheme()
		{
			// A missing resource key yields a null brush rather than an exception; a resource of
			// another type throws InvalidCastException.
			_classBrush = (Brush)Application.Current.Resources["StackTraceClassBrush"];
			_methodBrush = (Brush)Application.Current.Resources["StackTraceMethodBrush"];
			_nonUserCodeBrush = (Brush)Application.Current.Resources["StackTraceNonUserCodeBrush"];
			_defaultBrush = (Brush)Application.Current.Resources["DataTipTextBrush"];
		}

		/// <summary>
		/// A null brush keeps the hyperlink's default foreground. onClick is attached as a routed
		/// Click handler, so its delegate type must fit RoutedEventHandler.
		/// </summary>
		protected static Hyperlink CreateHyperlinkWithUnderlineOnHover(string text, Brush brush, Delegate onClick = null)
		{
			var result = new Hyperlink();
			if (brush != null)
				result.Foreground = brush;
			result.Inlines.Add(text);
			Interaction.GetBehaviors(result).Add(new UnderlineOnHoverBehavior());
			if (onClick != null)
			{
				result.AddHandler(Hyperlink.ClickEvent, onClick);
			}
			return result;
		}

		/// <summary>
		/// Every frame, the last one included, is followed by a LineBreak. An empty sequence gives
		/// a document holding one empty paragraph.
		/// </summary>
		public FlowDocument Build(IEnumerable<T> frames, T frameToEmphasize = null)
		{
			var doc = new FlowDocument
			{
				FontSize = 12
			};
			var paragraph = new Paragraph();
			doc.Blocks.Add(paragraph);
			foreach (var frame in frames)
			{
				WriteLine(paragraph, frame);
				paragraph.Inlines.Add(new LineBreak());
			}
			return doc;
		}

		/// <summary>
		/// Keeps only the same-named members that have a source location, then lets the frame
		/// narrow them, for example to one overload.
		/// </summary>
		private static IList<ISymbol> FindMatchingSymbols(T element, ITypeSymbol type)
		{
			var matchingMembers = type.GetMembers(element.MethodOrPropertyName);
			return element.MatchSymbolsToFrame(matchingMembers.Where(s => s.Locations.Any(l => l.IsInSource)));
		}

		protected IEnumerable<Inline> CreateSignature(T element)
		{
			var type = _roslynServices.GetTypeSymbolByMetadataName(element.MethodType);
			if (!element.ParsedSuccessfuly || type == null)
			{
				return new[] {
					new Run(element.MethodSignature){ Foreground = _nonUserCodeBrush }
				};

			}
			return CreateSignatureWithClassAndMethodHyperlinks(element, type);
		}

		private IEnumerable<Inline> CreateSignatureWithClassAndMethodHyperlinks(T element, ITypeSymbol type)
		{
			var namespaceName = type.ContainingNamespace.ToDisplayString();
			// This brush also colours the parameter list below, so a namespace declared in source
			// marks the whole frame as user code.
			Brush foreground = type.ContainingNamespace.Locations.Any(l=>l.IsInSource) ? _defaultBrush :   _nonUserCodeBrush;
			yield return new Run(namespaceName) { Foreground = foreground };
			// Takes the prefix before each dot that lies past the namespace and drops prefixes
			// ending in a dot. For "A.B..ctor()" with namespace "A", dots 3 and 4 give "A.B" and
			// "A.B."; only "A.B" is kept and becomes one type segment.
			var splits = element.MethodSignature.IndicesOf(".", true).Where(i => i > namespaceName.Length).Select(i => element.MethodSignature.Substring(0, i)).Where(i => !i.EndsWith("."));

			foreach (var clazz in splits)
			{
				yield return new Run(".");
				yield return CreateTypeTextOrHyperlink(clazz);
			}
			var matchSymbol = FindMatchingSymbols(element, type);

			yield return new Run(".");
			// With several candidates the member becomes one link that passes all of them to the
			// subclass, and no parameter list is written.
			if (matchSymbol.Count > 1)
			{
				var run = CreateHyperlinkWithUnderlineOnHover(element.MethodOrPropertyName, _methodBrush);
				RoutedEventHandler onClick = (a, b) => OnHyperlinkClicked(matchSymbol);
				run.AddHandler(Hyperlink.ClickEvent, onClick);
				yield return run;
			}
			else
			{
				// With zero matches FirstOrDefault is null, so the name is plain text; with one
				// match it links to that symbol.
				yield return CreateTextOrHyperlink(matchSymbol.FirstOrDefault(), element.MethodOrPropertyName, _methodBrush);
				if (!element.IsProperty)
				{
					var parenthesisWithParameterNames = element.GetAllParamsIncludingParanthesis();
					yield return new Run(parenthesisWithParameterNames) { Foreground = foreground };
				}
			}
		}

		protected abstract void OnHyperlinkClicked(IList<ISymbol> symbols);

		protected Popup OpenPopUp(IList < ISymbol > symbols)
		{
			var popup = new global::DebuggerShared.Extension_Methods.Helpers.StackFramePopup
			{
				DataContext = new StackFramePopupViewModel(symbols)
			};
			// A 1×1 rectangle at the current mouse position in screen coordinates. The popup is
			// returned open, so the caller decides when to close it.
			popup.PlacementRectangle = new Rect(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y, 1, 1);
			popup.IsOpen = true;
			return popup;
		}

		private Inline CreateTypeTextOrHyperlink(string clazz)
		{
			var classType = _roslynServices.GetTypeSymbolByMetadataName(clazz);
			// LastIndexOf returns -1 when there is no dot, so the whole name is kept; "A.B.C"
			// becomes "C".
			var simplifiedName = clazz.Substring(clazz.LastIndexOf(".") + 1);
			return CreateTextOrHyperlink(classType, simplifiedName, _classBrush);
		}

		private Inline CreateTextOrHyperlink(ISymbol symbol, string text, Brush brush)
		{
			// Only symbols with a source location become links, and clicking them navigates to
			// that symbol.
			if ((symbol != null) && symbol.Locations.Any(l => l.IsInSource))
				return CreateHyperlinkWithUnderlineOnHover(text, brush,new RoutedEventHandler((a,b) => VisualStudioNavigation.GoToSymbolLocation(symbol)));

			return new Run(text) { Foreground = brush };
		}

		/// <summary>
		/// Overrides add per-frame content here. The line break is added by Build and must not be
		/// repeated.
		/// </summary>
		protected virtual void WriteLine(Paragraph paragraph, T frame)
		{
			paragraph.Inlines.AddRange(CreateSignature(frame));
		}
	}
}
