/*
 * Decides whether a debugger value stands for a property that can take a setter breakpoint, and
 * builds the data such a breakpoint needs. The value is mapped to a Roslyn property symbol through
 * SymbolFinder. The object that holds the property is taken from the value's Parent, or else by
 * evaluating the receiver part of its internal name through the expression cache. From these it
 * fills a SetterBreakpointAdditionalData subtype with class name, property name and object ID,
 * composes the setter's function name, and writes the "(this == id)" clause that limits a
 * breakpoint to one instance.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Services {
	/// <summary>
	/// Exported as a single shared MEF instance, so every importer gets the same helper.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class BreakpointOnPropertyHelper {
		readonly SymbolFinder _symbolFinder;
		readonly ExpressionEvaluationCache _cache;

		[ImportingConstructor]
		public BreakpointOnPropertyHelper(SymbolFinder symbolFinder, ExpressionEvaluationCache cache) {
			try {
				_symbolFinder = symbolFinder;
				_cache = cache;
			} catch (Exception ex) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",ex);
			}
		}

		/// <summary>
		/// Returns true only for a DebugValue whose symbol is a property that is not an indexer,
		/// not static, has a setter and is declared in a reference type; every other case returns
		/// false.
		/// </summary>
		public bool IsValidForASetterBreakpoint(IDataValue value) {
			var debugValue = value as DebugValue;
			if (debugValue == null) {
				return false;
			}

			var property = GetProperty(debugValue);
			if (property == null) {
				return false;
			}

			if (property.IsIndexer) {
				return false;
			}

			if (property.SetMethod == null) {
				return false;
			}

			if (property.IsStatic) {
				return false;
			}

			if (property.GetContainingTypeOrThis().IsValueType) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Throws ArgumentNullException on null, and SolvaVexException when the holding object's
		/// declared type can't be resolved.
		/// </summary>
		public T GetAdditionalInfoFromDebugValue<T>(DebugValue debugValue, bool makeObjectIdIfNecessary = true) where T : SetterBreakpointAdditionalData, new() {
			if (debugValue == null) {
				throw new ArgumentNullException(nameof(debugValue));
			}
			DebugValue container = GetContainingObject(debugValue);
			bool canHaveObjectId = container.CanHaveObjectId();
			// ObjectId stays empty when the holder can't take an ID, or has none and
			// makeObjectIdIfNecessary is false; BreakpointExistsOnProperty passes false so that a
			// check never creates a new ID.
			string objectId = String.Empty;
			if (canHaveObjectId) {
				if (container.HasObjectId()) {
					objectId = container.GetObjectIdAsText();
				} else {
					if (makeObjectIdIfNecessary) {
						objectId = container.MakeObjectId();
					}
				}
			}

			var containingTypeSymbol = container.GetDeclaredType();
			if (containingTypeSymbol == null) {
				throw new SolvaVexException("Could not determine object type for " + container.DeclaredTypeReference);
			}
			// ClassName is the bare type name, while FullyQualifiedClassName uses the C#
			// error-message display format.
			T additionalData = new T {
				ClassName = containingTypeSymbol.Name,
				PropertyName = GetProperty(debugValue).Name,
				CanHaveObjectId = canHaveObjectId,
				ObjectId = objectId,
				FullyQualifiedClassName = containingTypeSymbol.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat)
			};
			return additionalData;
		}

		IPropertySymbol GetProperty(DebugValue debugValue) {
			return _symbolFinder.FindSymbolByDataValue(debugValue) as IPropertySymbol;
		}

		public string GetPropertySetterMethodName(DebugValue debugValue) {
			return ComposePropertySetterMethodName(GetProperty(debugValue));
		}

		string ComposePropertyName(IPropertySymbol property) {
			return $"{property.ContainingType.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat)}.{property.Name}";
		}

		/// <summary>
		/// For property Name on a class, gives the class in VS class-library format followed by
		/// ".set_Name", the setter method's name, which serves as a function breakpoint location.
		/// </summary>
		public string ComposePropertySetterMethodName(IPropertySymbol property) {
			return $"{property.ContainingType.ToDisplayStringInVSClassLibraryFormat()}.set_{property.Name}";
		}

		/// <summary>
		/// Always calls MakeObjectId, even if the holder already has an ID, and throws
		/// InvalidOperationException when the holder can't take one.
		/// </summary>
		public string CreateConditionOnObjectId(DebugValue debugValue) {
			DebugValue container = GetContainingObject(debugValue);
			if (!container.CanHaveObjectId()) {
				throw new InvalidOperationException("The parent of the specified value cannot be assigned with an object ID!");
			}
			return CreateConditionOnObjectId(container.MakeObjectId());
		}


		/// <summary>
		/// The ID is inserted as given, e.g. "$1" yields "(this == $1)".
		/// </summary>
		public string CreateConditionOnObjectId(string objectId) {
			return $"(this == {objectId})";
		}

		/// <summary>
		/// Parent wins when set; otherwise the receiver expression is evaluated at once, and the
		/// result is null if the evaluation doesn't yield a DebugValue.
		/// </summary>
		DebugValue GetContainingObject(DebugValue debugValue) {
			if (debugValue.Parent != null) {
				return debugValue.Parent;
			}
			return _cache.EvaluateNow(GetContainingObjectExpression(debugValue)) as DebugValue;
		}

		/// <summary>
		/// E.g. InternalName "a.b.Prop" parses to a member access whose receiver is "a.b"; a bare
		/// "Prop" is not a member access, so "this" is returned.
		/// </summary>
		static string GetContainingObjectExpression(DebugValue debugValue) {
			var memberAccess = SyntaxFactory.ParseExpression(debugValue.InternalName) as MemberAccessExpressionSyntax;
			return memberAccess?.Expression.ToString() ?? "this";
		}
	}
}
