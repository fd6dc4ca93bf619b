/*
 * Generic base that keeps a local copy of the breakpoints held by BreakpointsService, keyed by
 * BreakpointIdentifier, and turns the service's callbacks into Added, Updated, Deleted and
 * LocationChanged events. The constructor subscribes to the service and to the debugger's
 * break-mode event. On each break, setter breakpoints whose source position is no longer inside a
 * property of the recorded name are deleted through the service. Derived classes supply BuildInfo
 * and the add and delete handlers. The base composes breakpoint conditions, finds breakpoints by
 * location, and checks whether a property already has a matching setter breakpoint.
 */
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using JetBrains.Annotations;
using SolvaVex.DebuggerSharedPro;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.DataValues;
using DebuggerShared;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SolvaVex.DebuggerSharedPro.Services {
	public abstract class BreakpointsManagerBase<TBreakpointInfo>: IRespondToBreakpointChanges where TBreakpointInfo : BreakpointInfoBase {
		protected IRoslynServices _roslynServices;
		/// <summary>
		/// Written by the OnBreakpointAdded, OnBreakpointDeleted and OnBreakpointUpdated callbacks;
		/// readers take copies (Items, the ToList in DeleteRedundantSetterBreakpoint) because a
		/// delete through the service can call back and remove entries during enumeration.
		/// </summary>
		protected Dictionary<BreakpointIdentifier, TBreakpointInfo> _breakpoints;

		protected abstract TBreakpointInfo BuildInfo(DebuggerBreakpointInfo bp);

		protected BreakpointsService Service { get; private set; }
		protected BreakpointOnPropertyHelper Helper { get; private set; }

		/// <summary>
		/// Matches on ActualLocation, so breakpoints not yet bound to a source position never
		/// match; the first hit is returned.
		/// </summary>
		public TBreakpointInfo FindBreakpoint(FileLocation fileLocation) {
			return Items.FirstOrDefault(bp => bp.ActualLocation != null && bp.ActualLocation.Equals(fileLocation));
		}

		/// <summary>
		/// Each event starts with an empty handler, so raising it with no subscribers does nothing.
		/// </summary>
		public event EventHandler<BreakpointAddedEventArgs<TBreakpointInfo>> Added = delegate {};
		public event EventHandler<BreakpointUpdatedEventArgs<TBreakpointInfo>> Updated = delegate {};
		public event EventHandler<BreakpointDeletedEventArgs<TBreakpointInfo>> Deleted = delegate {};
		public event EventHandler<BreakpointLocationChangedEventArgs> LocationChanged = delegate { };

		protected BreakpointsManagerBase([NotNull] string tag, [NotNull] BreakpointsService service, [NotNull] BreakpointOnPropertyHelper helper, IRoslynServices roslynServices) {
			// Null, empty or whitespace tags all throw ArgumentNullException; roslynServices is
			// not checked and is only used when re-parsing files for setter cleanup.
			if (String.IsNullOrWhiteSpace(tag)) {
				throw new ArgumentNullException(nameof(tag));
			}
			if (service == null) {
				throw new ArgumentNullException(nameof(service));
			}
			if (helper == null) {
				throw new ArgumentNullException(nameof(helper));
			}
			Tag = tag;
			Service = service;
			Helper = helper;
			_roslynServices = roslynServices;
			VisualStudioEvents.DebuggerEnterBreakMode += DeleteRedundantSetterBreakpoint;
			// The dictionary exists before Service.Subscribe, so callbacks that arrive during
			// subscription can store entries.
			_breakpoints = new Dictionary<BreakpointIdentifier, TBreakpointInfo>();

			Service.Subscribe(this);
		}


		/// <summary>
		/// Finds the breakpoint at this value's setter location and requires its data to be exactly
		/// type T. For an ObjectInstance target it also requires a stored object ID equal to the
		/// holder's current ID; no new ID is made, so a holder without one yields an empty ID that
		/// won't match.
		/// </summary>
		public bool BreakpointExistsOnProperty<T>(IDataValue dataValue) where T : SetterBreakpointAdditionalData, new() {
			DebugValue debugValue = dataValue as DebugValue;
			if (debugValue == null) {
				return false;
			}
			if (!Helper.IsValidForASetterBreakpoint(debugValue)) {
				return false;
			}

			var location = new FunctionBreakpointLocation(Helper.GetPropertySetterMethodName(debugValue), 1, 1);
			T additionalData = GetBreakpointOnLocation(location)?.AdditionalData as T;

			// The as-cast accepts subclasses of T; the exact-type check rejects them.
			if (additionalData == null || additionalData.GetType() != typeof(T)) {
				return false;
			}

			//We have one.
			if (additionalData.BreakpointTargetType == BreakpointTargetType.ObjectInstance) {
				var newBreakpoint = Helper.GetAdditionalInfoFromDebugValue<T>(debugValue, false);
				return additionalData.CanHaveObjectId && String.Equals(additionalData.ObjectId, newBreakpoint.ObjectId);
			}

			//We have one.
			return true;
			
		}

		/// <summary>
		/// Compares the requested Location, not the resolved ActualLocation; derived classes can
		/// override.
		/// </summary>
		protected virtual bool BreakpointPredicate(TBreakpointInfo breakpoint, BreakpointLocation location) {
			return breakpoint.Location.Equals(location);
		}

		/// <summary>
		/// Returns the first match in dictionary order, or null when none matches.
		/// </summary>
		public TBreakpointInfo GetBreakpointOnLocation(BreakpointLocation location) {
			return _breakpoints.Values.FirstOrDefault(bp => BreakpointPredicate(bp, location));
		}

		protected void RaiseAdded(TBreakpointInfo breakpointInfo) {
			Added?.Invoke(this, new BreakpointAddedEventArgs<TBreakpointInfo>(breakpointInfo));
		}

		protected void RaiseUpdated(TBreakpointInfo newBreakpointInfo, TBreakpointInfo oldBreakpointInfo) {
			EventHandler<BreakpointUpdatedEventArgs<TBreakpointInfo>> handler = Updated;
			if (handler != null) {
				handler(this, new BreakpointUpdatedEventArgs<TBreakpointInfo>(newBreakpointInfo, oldBreakpointInfo));
			}
		}

		protected void RaiseDeleted(TBreakpointInfo breakpointInfo) {
			Deleted?.Invoke(this, new BreakpointDeletedEventArgs<TBreakpointInfo>(breakpointInfo));
		}

		protected void RaiseLocationChanged(BreakpointIdentifier identifier, BreakpointLocation location, FileLocation actuaLocation) {
			LocationChanged?.Invoke(this, new BreakpointLocationChangedEventArgs(identifier, location, actuaLocation));
		}

		/// <summary>
		/// Example: with IsConditionEnabled true, condition "x &gt; 5", a setter targeting
		/// ObjectInstance and ObjectId "$2", the result is "(x &gt; 5)&amp;&amp;(this == $2)". A
		/// disabled condition drops only the user part; non-setter or non-instance data gives just
		/// the user part or an empty string.
		/// </summary>
		protected string ComposeCondition(BreakpointInfoAdditionalDataBase additionalData, string condition = null) {
			List<string> conditions = new List<string>();
			condition = additionalData.IsConditionEnabled ? condition : String.Empty;
			if (!String.IsNullOrWhiteSpace(condition)) {
				conditions.Add($"({condition})");
			}

			if (!additionalData.BreakpointKind.HasFlag(BreakpointInfoKind.IsSetter)) {
				return String.Join("&&", conditions);
			}

			// The IsSetter flag is taken to mean the data is SetterBreakpointAdditionalData; any
			// other type makes this cast throw InvalidCastException.
			var breakpointData = (SetterBreakpointAdditionalData)additionalData;

			if (breakpointData.BreakpointTargetType != BreakpointTargetType.ObjectInstance) {
				return String.Join("&&", conditions);
			}
			if (!breakpointData.CanHaveObjectId) {
				throw new InvalidOperationException("This object cannot be assigned with an Object ID!");
			}
			if (String.IsNullOrWhiteSpace(breakpointData.ObjectId)) {
				throw new InvalidOperationException("No object Id was found for this object!");
			}
			conditions.Add($"{Helper.CreateConditionOnObjectId(breakpointData.ObjectId)}");
			return String.Join("&&", conditions);
		}

		public string Tag { get; private set; }

		/// <summary>
		/// Returns a copy of the values, so callers can enumerate while breakpoints change.
		/// </summary>
		public virtual IEnumerable<TBreakpointInfo> Items {
			get { return _breakpoints.Values.ToArray(); }
		}

		/// <summary>
		/// No-op here; derived classes override it to record entries and raise events.
		/// </summary>
		public virtual void OnBreakpointAdded(DebuggerBreakpointInfo bp) {
		}

		public virtual void OnBreakpointDeleted(DebuggerBreakpointInfo bp) {
		}


		/// <summary>
		/// Null is ignored, and nothing is removed locally; the entry leaves the dictionary when
		/// the service calls OnBreakpointDeleted.
		/// </summary>
		public void DeleteBreakpoint(TBreakpointInfo breakpoint) {
			if (breakpoint == null) {
				return;
			}
		
			Service.DeleteBreakpoint(breakpoint.Identifier);
		}

		/// <summary>
		/// Runs each time the debugger enters break mode.
		/// </summary>
		void DeleteRedundantSetterBreakpoint(object sender, DebuggerEnterBreakModeArgs debuggerEnterBreakModeArgs) {
			foreach (var setterBreakpoint in _breakpoints.Values.Where(bp => bp.AdditionalData.BreakpointKind.HasFlag(BreakpointInfoKind.IsSetter)).Where(bp => !SetterBreakpointPropertyStillExists(bp)).ToList()) {
				DeleteBreakpoint(setterBreakpoint);
			}
		}

		/// <summary>
		/// Breakpoints without an ActualLocation are kept. Otherwise the file is re-parsed and the
		/// nearest enclosing property declaration at that position is found; the breakpoint stays
		/// only if its identifier equals the stored PropertyName, so a property renamed from Name
		/// to Title, or a position outside any property, leads to deletion.
		/// </summary>
		bool SetterBreakpointPropertyStillExists(TBreakpointInfo bp) {
			if (bp.ActualLocation == null) {
				return true;
			}
			var syntaxTree = _roslynServices.ParseCodeFromFile(bp.ActualLocation.FilePath);
			var position = syntaxTree.GetPosition(bp.ActualLocation.Location);
			var propertyDeclarationSyntax = syntaxTree.GetRoot()
				.FindNode(new TextSpan(position, 0))
				.AncestorsAndSelf().OfType<PropertyDeclarationSyntax>().FirstOrDefault();
			if (propertyDeclarationSyntax != null) {
				return propertyDeclarationSyntax.Identifier.Value.Equals(((SetterBreakpointAdditionalData)bp.AdditionalData).PropertyName);
			}
			return false;
		}

		/// <summary>
		/// Null identifiers are ignored; local state changes only when the service calls back.
		/// </summary>
		public void EnableBreakpoint(BreakpointIdentifier identifier, bool enabled) {
			if (identifier == null) {
				return;
			}

			Service.EnableBreakpoint(identifier, enabled);
		}

		/// <summary>
		/// Updates for identifiers not tracked here are ignored; known ones are rebuilt with
		/// BuildInfo and replaced.
		/// </summary>
		public void OnBreakpointUpdated(DebuggerBreakpointInfo bp) {
			TBreakpointInfo prevBp;
			if (_breakpoints.TryGetValue(bp.Identifier, out prevBp)) {
				TBreakpointInfo newBp = BuildInfo(bp);
				_breakpoints[bp.Identifier] = newBp;
				RaiseUpdated(newBp, prevBp);
			}
		}

		/// <summary>
		/// Mutates the existing info in place and raises LocationChanged only if the location or
		/// actual location differs.
		/// </summary>
		protected void UpdateBreakpointLocation(TBreakpointInfo tpi, BreakpointLocation newLocation, FileLocation newActuaLocation) {
			if (tpi.Location.Equals(newLocation) && tpi.ActualLocation == newActuaLocation) {
				return;
			}

			tpi.Location = newLocation;
			tpi.ActualLocation = newActuaLocation;
			RaiseLocationChanged(tpi.Identifier, newLocation, newActuaLocation);
		}

		/// <summary>
		/// Raises only LocationChanged, not Updated, and only for tracked identifiers.
		/// </summary>
		public void OnBreakpointLocationChanged(DebuggerBreakpointInfo bp) {
			TBreakpointInfo prevBp;
			if (_breakpoints.TryGetValue(bp.Identifier, out prevBp)) {
				UpdateBreakpointLocation(prevBp, bp.Location, bp.ActualLocation);
			}
		}
	}

	/// <summary>
	/// The event-args types carry DataContract and DataMember attributes so their data can be
	/// serialized.
	/// </summary>
	[DataContract]
	public class BreakpointAddedEventArgs<TBreakpointInfo> : EventArgs where TBreakpointInfo : BreakpointInfoBase {
		public BreakpointAddedEventArgs([NotNull] TBreakpointInfo breakpointInfo) {
			if (breakpointInfo == null) {
				throw new ArgumentNullException(nameof(breakpointInfo));
			}
			BreakpointInfo = breakpointInfo;
		}

		[DataMember]
		public TBreakpointInfo BreakpointInfo { get; private set; }

		public override string ToString() {
			return $"BreakpointInfo: {BreakpointInfo}";
		}
	}

	[DataContract]
	public class BreakpointUpdatedEventArgs<TBreakpointInfo> : EventArgs where TBreakpointInfo : BreakpointInfoBase {
		/// <summary>
		/// Both infos are required; unlike the other event args, the properties have public
		/// setters.
		/// </summary>
		public BreakpointUpdatedEventArgs([NotNull] TBreakpointInfo newBreakpointInfo, [NotNull] TBreakpointInfo oldBreakpointInfo) {
			if (newBreakpointInfo == null) {
				throw new ArgumentNullException(nameof(newBreakpointInfo));
			}
			if (oldBreakpointInfo == null) {
				throw new ArgumentNullException(nameof(oldBreakpointInfo));
			}
			NewBreakpointInfo = newBreakpointInfo;
			OldBreakpointInfo = oldBreakpointInfo;
		}

		[DataMember]
		public TBreakpointInfo NewBreakpointInfo { get; set; }

		[DataMember]
		public TBreakpointInfo OldBreakpointInfo { get; set; }

		public override string ToString() {
			return $"NewBreakpointInfo: {NewBreakpointInfo}, OldBreakpointInfo: {OldBreakpointInfo}";
		}
	}

	[DataContract]
	public class BreakpointDeletedEventArgs<TBreakpointInfo> : EventArgs where TBreakpointInfo : BreakpointInfoBase {
		public BreakpointDeletedEventArgs([NotNull] TBreakpointInfo breakpointInfo) {
			if (breakpointInfo == null) {
				throw new ArgumentNullException(nameof(breakpointInfo));
			}
			BreakpointInfo = breakpointInfo;
		}

		[DataMember]
		public TBreakpointInfo BreakpointInfo { get; private set; }

		public override string ToString() {
			return $"BreakpointInfo: {BreakpointInfo}";
		}
	}

	[DataContract]
	public class BreakpointLocationChangedEventArgs : EventArgs {
		/// <summary>
		/// Identifier and location are required; actualLocation may be null, e.g. for a breakpoint
		/// not yet bound to source.
		/// </summary>
		public BreakpointLocationChangedEventArgs([NotNull] BreakpointIdentifier identifier, [NotNull] BreakpointLocation location, FileLocation actualLocation) {
			if (identifier == null) {
				throw new ArgumentNullException(nameof(identifier));
			}
			if (location == null) {
				throw new ArgumentNullException(nameof(location));
			}
			Identifier = identifier;
			Location = location;
			ActualLocation = actualLocation;
		}

		[DataMember]
		public BreakpointIdentifier Identifier { get; private set; }

		[DataMember]
		public BreakpointLocation Location { get; private set; }

		[DataMember]
		public FileLocation ActualLocation { get; private set; }

		public override string ToString() {
			return $"Identifier: {Identifier}, Location: {Location}, ActuaLocation: {ActualLocation}";
		}
	}
}
