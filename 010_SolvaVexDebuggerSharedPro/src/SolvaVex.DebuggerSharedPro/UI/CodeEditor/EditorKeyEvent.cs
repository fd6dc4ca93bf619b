/*
 * Wraps a WPF key event from a text view with an optional character and the Shift and Ctrl states
 * fixed at construction, and gives equality over those four values.
 */
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using System;
using System.Windows.Input;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
	public abstract class EditorKeyEvent : EditorEventBase
	{
		[NotNull]
		private readonly KeyEventArgs _originalArgs;
		private readonly char? _matchingCharacter;
		private readonly bool _isShiftPressed;
		private readonly bool _isCtrlPressed;
		public override bool Equals(object obj)
		{
			return Equals(obj as EditorKeyEvent);
		}
		protected bool Equals(EditorKeyEvent other)
		{
			// The WPF arguments are matched by reference, so two events are equal only when they
			// wrap the same KeyEventArgs instance.
			if (!ReferenceEquals(other, null) && _originalArgs == other._originalArgs)
			{
				int? ownCharacter = _matchingCharacter;
				int? otherCharacter = other._matchingCharacter;
				// Two null characters count as equal, but null and '\0' do not: GetValueOrDefault
				// gives 0 for both, while HasValue differs.
				if (ownCharacter.GetValueOrDefault() == otherCharacter.GetValueOrDefault() & ownCharacter.HasValue == otherCharacter.HasValue)
				{
					return _isShiftPressed.Equals(other._isShiftPressed) && _isCtrlPressed.Equals(other._isCtrlPressed);
				}
			}
			return false;
		}
		public override int GetHashCode()
		{
			// Mixes the same four values that Equals compares, so equal events hash alike; a null
			// character hashes as 0.
			return (((_originalArgs.GetHashCode() * 397 ^ _matchingCharacter.GetHashCode()) * 397 ^ _isShiftPressed.GetHashCode()) * 397 ^ _isCtrlPressed.GetHashCode());
		}
		public static bool operator ==(EditorKeyEvent left, EditorKeyEvent right)
		{
			// object.Equals handles null on either side before it calls the override.
			return Equals(left, right);
		}
		public static bool operator !=(EditorKeyEvent left, EditorKeyEvent right)
		{
			return !Equals(left, right);
		}
		protected EditorKeyEvent(ITextView relatedTextView, KeyEventArgs originalArgs, char? matchingCharacter, bool isShiftPressed, bool isCtrlPressed) : base(relatedTextView)
		{
			_originalArgs = originalArgs;
			_matchingCharacter = matchingCharacter;
			_isShiftPressed = isShiftPressed;
			_isCtrlPressed = isCtrlPressed;
		}
		public char? MatchingCharacter
		{
			get
			{
				return _matchingCharacter;
			}
		}
		/// <summary>
		/// Reads and writes the wrapped arguments directly, so marking this event handled also
		/// marks the WPF event handled.
		/// </summary>
		public bool Handled
		{
			get
			{
				return this.OriginalArgs.Handled;
			}
			set
			{
				this.OriginalArgs.Handled = value;
			}
		}
		public Key Key
		{
			get
			{
				return this.OriginalArgs.Key;
			}
		}
		public KeyEventArgs OriginalArgs
		{
			get
			{
				return _originalArgs;
			}
		}
		public bool IsShiftPressed
		{
			get
			{
				return _isShiftPressed;
			}
		}
		public bool IsCtrlPressed
		{
			get
			{
				return _isCtrlPressed;
			}
		}
	}
}
