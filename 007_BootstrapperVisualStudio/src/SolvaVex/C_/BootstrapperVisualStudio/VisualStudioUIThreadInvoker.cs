/*
 * Runs a delegate with the given arguments on the WPF application's dispatcher thread, blocking
 * the caller until the delegate completes.
 */
using SolvaVex.Infrastructure.Common.Services;
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace SolvaVex.BootstrapperVisualStudio
{
    [Export(typeof(IUIThreadInvoker))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VisualStudioUIThreadInvoker : IUIThreadInvoker
    {
        public void Invoke(Action method, params object[] args)
        {
            Application.Current.Dispatcher.Invoke(method,args);
        }
    }
}
