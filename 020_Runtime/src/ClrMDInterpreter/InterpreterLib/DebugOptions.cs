namespace Ilrun
{
    /// <summary>
    /// Flags used to enable diagnostic output for the interpreter.
    /// </summary>
    public static class DebugOptions
    {
        /// <summary>
        /// Emit a trace message when entering a method
        /// </summary>
        public static bool OutputMethodEntry { get; set; }

        /// <summary>
        /// Emit a trace message when leaving a method
        /// </summary>
        public static bool OutputMethodExit { get; set; }

        /// <summary>
        /// Emit a trace message for each instruction executed
        /// </summary>
        public static bool OutputInstructions { get; set; }

        /// <summary>
        /// Emit a trace message for local loads and stores
        /// </summary>
        public static bool OutputLoadStore { get; set; }

        /// <summary>
        /// Emit a trace message for arithmetic operations
        /// </summary>
        public static bool OutputArithmetic { get; set; }

        /// <summary>
        /// Emit a trace message for a hooked method call
        /// </summary>
        public static bool OutputHookedMethods { get; set; }

        /// <summary>
        /// Forward output messages to Debug.WriteLine
        /// </summary>
        public static bool SendOutputToDebugger { get; set; }

        /// <summary>
        /// Verify that there is actual IL to interpert
        /// </summary>
        public static bool AssertOnNoIL { get; set; }

        /// <summary>
        /// Verify that we were able to FuncEval a delegate
        /// </summary>
        public static bool AssertOnFailedDelegateFuncEval { get; set; }

        /// <summary>
        /// Verify that the interpreter should NOT have generated this exception.  It's usually a sign of a bad interpreter implementation
        /// </summary>
        public static bool AssertOnInterpreterException { get; set; }

        /// <summary>
        /// Verify that the interpreter should NOT have generated this exception.  It's usually a sign of a bad interpreter implementation
        /// </summary>
        public static bool AssertOnInterpreterExecutionException { get; set; }

        /// <summary>
        /// Sanity check to make sure that a managed callback is still present
        /// </summary>
        public static bool SanityCheckMethodHooks { get; set; }

        /// <summary>
        /// Make sure that our setup code didn't improperly bind this assembly's managed callback.
        /// </summary>
        public static bool AssertOnMethodNotHooked { get; set; }

        /// <summary>
        /// Verify that construction of an interpreter exception didn't generate this exception
        /// </summary>
        public static bool AssertOnInterpreterExceptionConstructor { get; set; }

        /// <summary>
        /// Assert on a field access on a hooked ObjectSlot
        /// </summary>
        public static bool AssertOnFieldAccessOnHookedObjectSlot { get; set; }

        /// <summary>
        /// Static auto-properties start false, so every flag here is off until set, and
        /// MethodToBreakOn starts null. Because they are static, a setting applies process-wide.
        /// </summary>
        public static bool AssertOnCreatingObjectSlotOfSpecialType { get; set; }

        /// <summary>
        /// Same default and scope as the flags above.
        /// </summary>
        public static bool AssertOnReflectionInvokerException { get; set; }

        /// <summary>
        /// You can break when a particular method is first entered by attaching the debugger and setting this value
        /// with a method name
        /// </summary>
        public static string MethodToBreakOn { get; set; }

        /// <summary>
        /// Turn on all trace output options
        /// </summary>
        public static void SetLogAll()
        {
            // Only the six trace flags are set; SendOutputToDebugger and the assert and sanity
            // flags keep their values.
            OutputMethodEntry = OutputMethodExit = OutputInstructions
                = OutputLoadStore = OutputArithmetic = OutputHookedMethods = true;
        }

        /// <summary>
        /// Turn the method, instruction and load/store trace output on or off
        /// </summary>
        /// <param name="isEnabled">True to enable the output, false to disable it</param>
        public static void EnableSendToDebugger(bool isEnabled)
        {
            // Sets only these four flags; OutputArithmetic, OutputHookedMethods and
            // SendOutputToDebugger are left as they are.
            OutputMethodEntry = OutputMethodExit = OutputInstructions
                = OutputLoadStore = isEnabled;
        }
    }
}
