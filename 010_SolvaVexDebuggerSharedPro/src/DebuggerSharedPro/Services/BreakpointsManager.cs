/*
 * Concrete manager for BreakpointInfo entries tagged with a fixed marker. It sends new or changed
 * breakpoints to BreakpointsService and mirrors the service's add and delete callbacks into the
 * base class's dictionary, raising Added, Updated or Deleted. AddOrUpdateBreakpoint reads the
 * dictionary right after calling the service, so it depends on OnBreakpointAdded having stored the
 * entry by then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using EnvDTE;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common;
using DataValues = SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Services {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class BreakpointsManager: BreakpointsManagerBase<BreakpointInfo> {
		/// <summary>
		/// Becomes the base Tag and is part of every BreakpointIdentifier this manager creates.
		/// </summary>
		protected const string BreakpointMarker = "SolvaVexBreakpoint";

		[ImportingConstructor]
		public BreakpointsManager(IRoslynServices roslynServices, BreakpointsService service, BreakpointOnPropertyHelper helper) : base(BreakpointMarker, service, helper, roslynServices) {
		}


		/// <summary>
		/// A fresh Guid per call means each setter breakpoint gets a new identifier.
		/// </summary>
		public BreakpointInfo AddSetterBreakpoint([NotNull] BreakpointLocation location, [NotNull] SetterBreakpointAdditionalData additionalData) {
			if (location == null) {
				throw new ArgumentNullException(nameof(location));
			}
			if (additionalData == null) {
				throw new ArgumentNullException(nameof(additionalData));
			}
			// If a setter breakpoint already sits at the same location, its BreakpointTargetType
			// overwrites the caller's value before the condition is composed.
			InitializeSetterBreakpointData(location, additionalData);
			return AddOrUpdateBreakpoint(Guid.NewGuid(), location, additionalData, additionalData.UserDefinedCondition);
		}

		/// <summary>
		/// The condition passed to the service combines the user condition with any object-ID
		/// clause through ComposeCondition, which throws InvalidOperationException for
		/// instance-targeted data lacking an ID.
		/// </summary>
		public BreakpointInfo AddOrUpdateBreakpoint(Guid guid, BreakpointLocation location, BreakpointInfoAdditionalDataBase additionalData, string condition = null, string filterBy = null, int hitCount = 0, dbgHitCountType hitCountType = dbgHitCountType.dbgHitCountTypeNone) {
			BreakpointIdentifier identifier = new BreakpointIdentifier(Tag, guid);
			DebuggerBreakpointInfo bp = new DebuggerBreakpointInfo(identifier) {
				Location = location,
				AdditionalData = additionalData,
				Condition = ComposeCondition(additionalData, condition),
				BreakWhenHit = true,
				Enabled = true,
				FilterBy = filterBy,
				HitCountTarget = hitCount,
				HitCountType = (int)hitCountType
			};
			Service.AddOrUpdateBreakpoint(bp);
			// The indexer throws KeyNotFoundException if OnBreakpointAdded has not stored this
			// identifier by the time the service call returns.
			return _breakpoints[identifier];
		}

		void InitializeSetterBreakpointData(BreakpointLocation location, SetterBreakpointAdditionalData additionalData) {
			BreakpointInfo breakpoint = GetBreakpointOnLocation(location);
			if (breakpoint == null) {
				return;
			}
			SetterBreakpointAdditionalData setterBreakpointData = breakpoint.AdditionalData as SetterBreakpointAdditionalData;
			if (setterBreakpointData == null) {
				return;
			}
			additionalData.BreakpointTargetType = setterBreakpointData.BreakpointTargetType;
		}

		/// <summary>
		/// A repeated add for a known identifier is reported as Updated, with the old info, rather
		/// than Added.
		/// </summary>
		public override void OnBreakpointAdded(DebuggerBreakpointInfo bp) {
			BreakpointInfo newBp = BuildInfo(bp);
			BreakpointInfo oldBp;
			if (_breakpoints.TryGetValue(bp.Identifier, out oldBp)) {
				_breakpoints[newBp.Identifier] = newBp;
				RaiseUpdated(newBp, oldBp);
			} else {
				_breakpoints[newBp.Identifier] = newBp;
				RaiseAdded(newBp);
			}
		}

		/// <summary>
		/// Identifiers not tracked here are ignored, so Deleted fires only for known breakpoints.
		/// </summary>
		public override void OnBreakpointDeleted(DebuggerBreakpointInfo bp) {

			BreakpointInfo prevBp;
			if (!_breakpoints.TryGetValue(bp.Identifier, out prevBp)) {
				return;
			}
			_breakpoints.Remove(bp.Identifier);

			RaiseDeleted(prevBp);
		}

		/// <summary>
		/// Copies only location, actual location, additional data and enabled state; condition,
		/// filter and hit-count settings are not kept.
		/// </summary>
		protected override BreakpointInfo BuildInfo(DebuggerBreakpointInfo bp) {
			return new BreakpointInfo(bp.Identifier) {
				Location = bp.Location,
				ActualLocation = bp.ActualLocation,
				AdditionalData = bp.AdditionalData,
				Enabled = bp.Enabled
			};
		}
	}
}
