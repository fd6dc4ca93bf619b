/*
 * Looks up a value attached to a text view under a given key.
 */
using System.Windows;
using System.Linq;

using Microsoft.VisualStudio.Text.Editor;

using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public static class EditorExtensions
    {
        public static T GetDependency<T>(this ITextView @this, object key)
        {
            // The lookup goes from the WPF view to its visual element, then to the dependencies
            // collection and the first entry whose Key Equals the key. A view that is not a WPF
            // view, or a lookup that finds nothing, gives default(T). A found value that is not a
            // T makes the cast throw.
            return
                (T)
                (@this as IWpfTextView)
                    .MapFromValue(wpfTextView => wpfTextView.VisualElement)
                    .Map(Editor.GetDependencies)
                    .Map(dependencies => dependencies.Items)
                    .Map(dependenciesCollection => dependenciesCollection.FirstOrDefault(dep => Equals(dep.Key, key)))
                    .Map(dependency => dependency.Value)
                    .ValueOrDefault((object)default(T));
        }
    }
}
