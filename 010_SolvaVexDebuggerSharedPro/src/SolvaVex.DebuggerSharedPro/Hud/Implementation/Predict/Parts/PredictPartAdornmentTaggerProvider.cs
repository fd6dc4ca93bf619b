/*
 * Exported as an IViewTaggerProvider for InterLineAdornmentTag in code content, for primary
 * documents and predict margin projection views. All tagging behaviour comes from the base class,
 * keyed by "Predict".
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts
{
	[Export]
	[Export(typeof(IViewTaggerProvider))]
	[TagType(typeof(InterLineAdornmentTag))]
	[TextViewRole("PredictMarginProjectionRole")]
	[TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
	[ContentType("code")]
	class PredictPartAdornmentTaggerProvider : InterLineHudTaggerProvider
	{
		private const string Key = "Predict";

		[ImportingConstructor]
		public PredictPartAdornmentTaggerProvider() : base(Key)
		{
			
		}
	}
}
