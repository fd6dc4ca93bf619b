/*
 * Supplies classification taggers to editable text views whose content type is "TracepointCSharp",
 * and declares a classification type named "Tracepoint Curly Braces Scope". MEF builds the
 * provider once with the classification registry, and the provider passes that registry to a new
 * TracepointClassificationTagger on every CreateTagger call. Exceptions from the constructor or
 * from tagger creation are logged without showing any error UI.
 */
using DebuggerShared.Services;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.Editor;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.Editor.SyntaxHighlighting
{
  /// <summary>
  /// Classification tagger provider.
  /// </summary>
  [Export(typeof(IViewTaggerProvider))]
  [ContentType("TracepointCSharp")]
  [TextViewRole(PredefinedTextViewRoles.Editable)]
  [TagType(typeof(ClassificationTag))]
  public class TracepointClassificationTaggerProvider : IViewTaggerProvider
  {
    /// <summary>
    /// Set only in the importing constructor and shared by every tagger this provider creates.
    /// </summary>
    private readonly IClassificationTypeRegistryService _classificationTypeRegistryService;

    [ImportingConstructor]
    public TracepointClassificationTaggerProvider(IClassificationTypeRegistryService classificationTypeRegistryService)
    {
      // If this fails, the exception is logged and the field stays null, so later taggers receive
      // a null registry.
      try
      {
        _classificationTypeRegistryService = classificationTypeRegistryService;
      }
      catch (System.Exception ex)
      {
        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.Error);
      }
    }

    /// <summary>
    /// Each call builds a fresh tagger, so no tagger state is shared between views or buffers.
    /// </summary>
    public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
    {
      try
      {
        // The as-cast yields null instead of throwing when the tagger does not implement
        // ITagger<T> for the requested T.
        return new TracepointClassificationTagger(_classificationTypeRegistryService) as ITagger<T>;
      }
      catch (System.Exception ex)
      {
        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex, WarnOrErrorLevel.Error);
        // A null result means the editor gets no tagger for this view and buffer.
        return null;
      }
    }
  }

  /// <summary>
  /// Tracepoint classification type definitions.
  /// </summary>
  public sealed class TracepointTaggerFormats
  {
    /// <summary>
    /// Name of the text marker classification.
    /// </summary>
    internal const string CurlyBracesScopeFormatName = "Tracepoint Curly Braces Scope";

    /// <summary>
    /// Defines the classification type.
    /// </summary>
    [Export]
    [Name(CurlyBracesScopeFormatName)]
    public static readonly ClassificationTypeDefinition CurlyBracesScopeDefinition = null;
  }
}
