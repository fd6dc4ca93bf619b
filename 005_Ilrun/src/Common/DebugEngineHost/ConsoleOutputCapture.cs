using System;
using System.IO;
using System.Reflection.Adds;

namespace Ilrun
{
    // Use this to capture the console output of the virtual machine to a particular TextWriter object.
    // You can create a new capture object of repoint the capture to another TextWriter object by calling
    // SetConsoleOutput. Use separate instances to capture streams from different virtual machine instances.
    // Call close when finished to guarantee you don't miss any data.
    internal class ConsoleOutputCapture : IDisposable
    {
        private VirtualMachine m_vm;
        private bool m_isClosed = false;
        private TextWriter m_output;

        public ConsoleOutputCapture(VirtualMachine vm)
        {
            m_vm = vm;
        }

        public void SetConsoleOutput(TextWriter output)
        {
            // Throws ObjectDisposedException once Close or Dispose has run.
            FailIfClosed();

            if (m_output != null)
            {
                // Flushes the previous writer before it is dropped, so text already buffered there
                // is not left behind.
                m_output.Flush();
            }

            m_output = output;

            // Set the output on the target machine.
            var consoleType = m_vm.TypeUniverse.GetKnownType(KnownType.System_Console);
            // SetOut is static, so the call has a null instance and the wrapped writer as its only
            // argument.
            m_vm.ExecuteMethod(consoleType.GetMethod("SetOut"), new CallArgs(null, new Slot[] { new TextWriterSlot(m_vm.Host, output) }));
        }

        /// <summary>
        /// This overload neither tracks nor flushes any writer. It only redirects the machine's
        /// console.
        /// </summary>
        public static void SetConsoleOutput(VirtualMachine vm, TextWriter output)
        {
            // Set the output on the target machine.
            var consoleType = vm.TypeUniverse.GetKnownType(KnownType.System_Console);
            vm.ExecuteMethod(consoleType.GetMethod("SetOut"), new CallArgs(null, new Slot[] { new TextWriterSlot(vm.Host, output) }));
        }

        // Disposable implementation.
        public void Dispose()
        {
            Close();
        }

        public void Close()
        {
            // Close can be called more than once. Later calls do nothing.
            if (m_isClosed)
                return;

            // Close only flushes and releases the host reference. The virtual machine's console
            // still points at the last writer.
            if (m_output != null)
            {
                m_output.Flush();
                m_output = null;
            }

            m_isClosed = true;
        }

        private void FailIfClosed()
        {
            if (m_isClosed)
            {
                throw new ObjectDisposedException("ConsoleOutputCapture");
            }
        }

        public TextWriter ConsoleOutput
        {
            get
            {
                return m_output;
            }
        }
    }
}
