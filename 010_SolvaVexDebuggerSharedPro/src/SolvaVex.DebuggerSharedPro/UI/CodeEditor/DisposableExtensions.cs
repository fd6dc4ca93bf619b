using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public static class DisposableExtensions
    {
        /// <returns>One disposable that disposes all the given ones.</returns>
        public static IDisposable Combine(this IEnumerable<IDisposable> disposables)
        {
            return new CompositeDisposable(disposables);
        }
    }
}
