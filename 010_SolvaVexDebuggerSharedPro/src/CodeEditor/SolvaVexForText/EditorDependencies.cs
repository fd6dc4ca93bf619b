/*
 * WPF objects that attach key/value pairs to an editor. EditorDependencies holds a freezable
 * collection of EditorDependency entries whose Key and Value are dependency properties, so they
 * can be set or bound from markup. EditorExtensions.GetDependency looks these entries up by key.
 */
using System.Windows;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public class EditorDependencies : DependencyObject
    {
        public EditorDependencies()
        {
            Items = new EditorDependenciesCollection();
        }

        public EditorDependenciesCollection Items { get; set; }

        /// <summary>
        /// Shared instance whose collection starts empty.
        /// </summary>
        internal static readonly EditorDependencies Empty = new EditorDependencies();
    }

    public class EditorDependenciesCollection : FreezableCollection<EditorDependency>
    {
        /// <summary>
        /// Freezable calls this when it needs a fresh instance of the collection, for example when
        /// cloning.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new EditorDependenciesCollection();
        }
    }

    public class EditorDependency : DependencyObject
    {
        public object Key
        {
            get { return GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Both properties default to null until they are set.
        /// </summary>
        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(object), typeof(EditorDependency), new PropertyMetadata(null));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(EditorDependency), new PropertyMetadata(null));
    }
}
