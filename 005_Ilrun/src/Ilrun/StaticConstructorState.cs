using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    /// <summary>
    /// Represents the state of the static constructor of a type.
    /// </summary>
    internal class StaticConstructorState
    {
        // state of static constructor
        private enum InternalState
        {
            // static ctor has not been run
            NotStarted,
            // in the middle of running cctor
            InProgress,
            // successfully run cctor
            Complete,
            // cctor threw an exception
            Failed
        }

        // cctor has not been run
        public static readonly StaticConstructorState NotRun = new StaticConstructorState(InternalState.NotStarted);
        // in the middle executing cctor. If cctor references any of its static fields,
        // we'll return a slot containing the default value for that type.
        public static readonly StaticConstructorState InProgress = new StaticConstructorState(InternalState.InProgress);
        // cctor has already been run -- proceed as normal
        public static readonly StaticConstructorState Complete = new StaticConstructorState(InternalState.Complete);

        /// <summary>
        /// Constructors are private, so the only non-failed states are the three shared instances.
        /// Callers compare states by reference against them.
        /// </summary>
        private StaticConstructorState(InternalState state)
        {
            m_state = state;
        }

        /// <summary>
        /// A failed state carries exactly one exception. TypeInitializationException is set here
        /// and InterpreterExecutionException stays null.
        /// </summary>
        private StaticConstructorState(Slot typeInitException)
        {
            m_state = InternalState.Failed;
            TypeInitializationException = typeInitException;
        }

        /// <summary>
        /// The reverse case: InterpreterExecutionException is set and TypeInitializationException
        /// stays null. EnsureStaticCtorRun tests TypeInitializationException first.
        /// </summary>
        private StaticConstructorState(InterpreterExecutionException exception)
        {
            m_state = InternalState.Failed;
            InterpreterExecutionException = exception;
        }

        /// <summary>
        /// Gives only the state name, without any exception details.
        /// </summary>
        public override string ToString()
        {
            return m_state.ToString();
        }

        // cctor threw a runtime exception within interpreter.
        // The exception will be of type TypeInitializationException and will have been translated to a slot of the right type.
        internal static StaticConstructorState GetFailedState(Slot typeInitException)
        {
            return new StaticConstructorState(typeInitException);
        }

        // cctor threw an interpreter exception
        internal static StaticConstructorState GetFailedState(InterpreterExecutionException exception)
        {
            return new StaticConstructorState(exception);
        }

        internal bool IsFailed
        {
            get { return m_state == InternalState.Failed; }
        }

        // Exception object of type TypeInitializationException
        public readonly Slot TypeInitializationException;
        // runtime exception if cctor threw an exception within interpreter
        public readonly InterpreterExecutionException InterpreterExecutionException;

        private readonly InternalState m_state;
    }
}
