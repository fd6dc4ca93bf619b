/*
 * A fluent switch on runtime type: construct it with a value, chain Case calls, then end with
 * Default to get the result. The first matching Case runs and sets _break, so later Cases and
 * Default's block are skipped.
 */
using System;
using System.Diagnostics;

namespace SolvaVex.Infrastructure.ExtensionMethods
{
    public class SwitchOnType<T1, TResult>
    {
        private bool _break;
        private readonly T1 _objectSwitchedOn;
        private TResult _result;

        [DebuggerStepThrough]
        public SwitchOnType(T1 obj)
        {
            _objectSwitchedOn = obj;
        }

        [DebuggerStepThrough]
        public SwitchOnType<T1, TResult> Case<T2>(Func<T2, TResult> caseBlock) where T2 : T1
        {
            if (_break)
            {
                return this;
            }

            if (_objectSwitchedOn is T2)
            {
                // The cast goes through object so the generic conversion compiles; a null value
                // never matches because "is" is false for null.
                _result = caseBlock((T2) (object) _objectSwitchedOn);
                _break = true;
            }

            return this;
        }

        [DebuggerStepThrough]
        public TResult Default(Func<T1, TResult> caseBlock)
        {
            if (!_break)
            {
                _result = caseBlock(_objectSwitchedOn);
            }

            return _result;
        }
    }
}
