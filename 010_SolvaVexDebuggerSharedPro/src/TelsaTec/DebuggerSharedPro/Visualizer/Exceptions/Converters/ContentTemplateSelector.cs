/*
 * Chooses the content template for the exceptions view: the error template unless the item is an
 * ExceptionsToolWindowViewModel that reports no error.
 */
using System.Windows;
using System.Windows.Controls;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions.ViewModels;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions.Converters
{
    public class ContentTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item or any other type also gets the error template.
            if (!(item is ExceptionsToolWindowViewModel viewModel) || viewModel.HasError)
            {
                return this.ErrorDataTemplate;
            }

            return this.ExceptionsDataTemplate;
        }

        /// <summary>
        /// Both templates are assigned from outside; an unset one returns null.
        /// </summary>
        public DataTemplate ErrorDataTemplate { get; set; }
        public DataTemplate ExceptionsDataTemplate { get; set; }
    }
}
