using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SolvaVex.DebuggerSharedPro.Themes
{
    /// <summary>
    ///     Generic
    /// </summary>
    public class Generic : ResourceDictionary, IComponentConnector
    {
        private bool _contentLoaded;

        /// <summary>
        ///     InitializeComponent
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            var resourceLocater = new Uri("/SolvaVex.DebuggerSharedPro;component/themes/generic.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        ///     Connect
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }
    }
}
