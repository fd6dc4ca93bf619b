/*
 * Turns a sequence of parsed stack frames into a WPF FlowDocument with one line per frame. Each
 * line is the method signature, split into namespace, type and member pieces that become clickable
 * links when Roslyn finds their declaration in source, then an optional "in file: line" link.
 * Source links go to the ExceptionFrameNavigator and symbol links go to Visual Studio navigation.
 * Colours come from theme brushes that are refetched whenever the theme changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.Windows.Media;
using JetBrains.Annotations;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Visualizer.Extension_Methods;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.ContextActions.QuickActions.Breakpoints;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    /// <summary>
    /// Exported as one shared MEF instance, although ExceptionViewModel also builds its own
    /// instances directly.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StackTraceFlowDocumentBuilder
    {
        private readonly IThemingManager _themingManager;
        private readonly IRoslynServices _roslynServices;
        private readonly ExceptionFrameNavigator _frameNavigator;
        /// <summary>
        /// Brushes are refetched on each theme change, but Runs already built keep the old brush
        /// objects, so a document must be rebuilt to pick up new colours.
        /// </summary>
        private Brush _classBrush;
        private Brush _methodBrush;
        private Brush _nonUserCodeBrush;
        private Brush _defaultBrush;

        [ImportingConstructor]
        public StackTraceFlowDocumentBuilder(ExceptionFrameNavigator frameNavigator, IRoslynServices roslynServices, IThemingManager themingManager)
        {
            // A failure here is logged rather than thrown, so the part is still created, possibly
            // with null brushes or no theme subscription.
            try
            {
                _themingManager = themingManager;
                _roslynServices = roslynServices;
                _frameNavigator = frameNavigator;
                UpdateColorsByTheme();
                themingManager.ThemeChanged += (sender, args) => UpdateColorsByTheme();
            }
            catch (Exception x)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", x);
            }
        }

        private void UpdateColorsByTheme()
        {
            _classBrush = _themingManager.GetApplicationResourceBrush(ThemeResourcesStackTraceView.StackTraceClassBrushBrushKey);
            _methodBrush = _themingManager.GetApplicationResourceBrush(ThemeResourcesStackTraceView.StackTraceMethodBrushBrushKey);
            _nonUserCodeBrush = _themingManager.GetApplicationResourceBrush(ThemeResourcesStackTraceView.StackTraceNonUserCodeBrushBrushKey);
            _defaultBrush = _themingManager.GetApplicationResourceBrush(ThemeResourcesText.MainTextForegroundBrushKey);
        }

        /// <summary>
        /// Every frame produces one line ending in a LineBreak, so an empty sequence yields a
        /// document with one empty paragraph.
        /// </summary>
        public FlowDocument Build(IEnumerable<StackTraceElement> frames, StackTraceElement frameToEmphasize = null)
        {
            var doc = new FlowDocument {FontSize = 13, FontFamily = new FontFamily("Segoe UI")};
            var paragraph = new Paragraph();
            doc.Blocks.Add(paragraph);
            foreach (var stackTraceElement in frames)
            {
                WriteLine(paragraph, stackTraceElement);
                paragraph.Inlines.Add(new LineBreak());
            }

            // A wide page keeps long signatures and file links on one line rather than wrapping
            // them.
            doc.PageWidth = 3000;
            return doc;
        }

        private IEnumerable<Inline> CreateSignature(StackTraceElement element)
        {
            var type = _roslynServices.GetTypeSymbolByMetadataName(element.MethodType);
            // When the frame could not be parsed or its type is unknown to Roslyn, the whole
            // signature becomes one dimmed Run with no links.
            if (!element.ParsedSuccessfuly || type == null) // can't find type/method, just display the text without hyperlinks
            {
                return new[] {new Run(element.MethodSignature) {Foreground = _nonUserCodeBrush}}; 
            }

            return CreateSignatureWithClassAndMethodHyperlinks(element, type);
        }

        /// <summary>
        /// Builds the inlines lazily as namespace, each type segment, the member name, then the
        /// parameter list. For example, namespace "N.M" and signature "N.M.Outer.Run" give "N.M",
        /// ".Outer", ".Run" and the parameters.
        /// </summary>
        private IEnumerable<Inline> CreateSignatureWithClassAndMethodHyperlinks(StackTraceElement element, ITypeSymbol type)
        {
            var namespaceName = type.ContainingNamespace.ToDisplayString();
            // Frames with a source file are treated as user code and use the normal text brush;
            // the others are dimmed.
            var foreground = element.HasSourceFile ? _defaultBrush : _nonUserCodeBrush;
            yield return new Run(namespaceName) {Foreground = foreground};

            // Each dot past the namespace marks the end of a type prefix. For "N.M.Outer.Run" the
            // dots sit at 1, 3 and 9; only 9 exceeds the namespace length of 3, so the one prefix
            // is "N.M.Outer". The method name is added separately below.
            var parts = element.MethodSignature.IndicesOf(".")
                .Where(i => i > namespaceName.Length)
                .Select(i => element.MethodSignature.Substring(0, i))
                .Where(i => !i.EndsWith("."));
            foreach (var clazz in parts)
            {
                yield return new Run(".");
                yield return CreateTypeTextOrHyperlink(clazz);
            }

            // The member name is shown even when no overload matches; it is then plain text in the
            // method brush.
            var matchSymbol = FindMatchingSymbol(element, type);
            yield return new Run(".");
            yield return CreateTextOrHyperlink(matchSymbol, element.MethodOrPropertyName, _methodBrush);

            // Properties show no parameter list.
            if (!element.IsProperty)
            {
                var parameters = element.GetAllParamsIncludingParanthesis();
                yield return new Run(parameters) {Foreground = foreground};
            }
        }

        private Inline CreateTypeTextOrHyperlink(string clazz)
        {
            var symbol = _roslynServices.GetTypeSymbolByMetadataName(clazz);
            // For the prefix "N.M.Outer", the displayed text is the last segment, "Outer".
            string text = clazz.Substring(clazz.LastIndexOf(".") + 1);
            return CreateTextOrHyperlink(symbol, text, _classBrush);
        }
        
        private Inline CreateTextOrHyperlink(ISymbol symbol, string text, Brush brush)
        {
            // A link is made only when the symbol has at least one location in source; symbols
            // that exist only in metadata stay as coloured text.
            if (symbol != null && symbol.Locations.Any(l => l.IsInSource))
            {
                return CreateHyperlinkWithUnderlineOnHover(text, brush, new RoutedEventHandler((a, b) => VisualStudioNavigation.GoToSymbolLocation(symbol)));
            }
            else
            {
                return new Run(text) {Foreground = brush};
            }
        }
        
        /// <summary>
        /// A null brush leaves the foreground set by the hyperlink style. The file link uses this.
        /// </summary>
        private static Hyperlink CreateHyperlinkWithUnderlineOnHover(string text, [CanBeNull] Brush brush, Delegate onClick)
        {
            var link = new Hyperlink();
            // When the resource is missing or is not a Style, this yields null and the hyperlink
            // keeps its default look.
            var style = Application.Current.Resources["MainHyperlinkStyle"] as Style;
            link.Style = style;
            if (brush != null)
            {
                link.Foreground = brush;
            }
            link.Inlines.Add(text);
            // The style's underline is replaced by one that appears only while the pointer is over
            // the link.
            Interaction.GetBehaviors(link).Add(new UnderlineOnHoverBehavior());
            link.AddHandler(Hyperlink.ClickEvent, onClick);
            return link;
        }

        private static ISymbol FindMatchingSymbol(StackTraceElement element, ITypeSymbol type)
        {
            var symbols = type.GetMembers(element.MethodOrPropertyName);
            // All members with the frame's name, including every overload, are narrowed by the
            // frame's own matching. The first match wins, and null means no link.
            return element.MatchSymbolsToFrame(symbols).FirstOrDefault();
        }

        /// <summary>
        /// Any failure while formatting one frame is logged, and the raw signature is appended
        /// instead, so one bad frame does not abort the whole document.
        /// </summary>
        private void WriteLine(Paragraph paragraph, StackTraceElement frame)
        {
            try
            {
                paragraph.Inlines.AddRange(CreateSignature(frame));
                if (frame.HasSourceFile)
                {
                    paragraph.Inlines.Add(" in ");
                    var hyperlink = CreateHyperlink(frame);
                    paragraph.Inlines.Add(hyperlink);
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed on " + frame.MethodSignature, e);
                paragraph.Inlines.Add(frame.MethodSignature);
            }
        }

        private Hyperlink CreateHyperlink(StackTraceElement element)
        {
            var clickEventHandler = new RoutedEventHandler((sender, args) => _frameNavigator.NavigateToFrame(element));
            var text = Path.GetFileName(element.SourceFile) ?? string.Empty;
            if (element.LineNumber != null)
            {
                text += ": line: " + element.LineNumber;
            }
            return CreateHyperlinkWithUnderlineOnHover(text, null, clickEventHandler);
        }
    }
}
