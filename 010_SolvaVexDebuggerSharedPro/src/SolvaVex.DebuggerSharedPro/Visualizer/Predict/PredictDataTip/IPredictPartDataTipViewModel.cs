using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Predict.PredictDataTip
{
    /// <summary>What the data tip of a predicted part shows: the values of its iterations, in a watch tree.</summary>
    public interface IPredictPartDataTipViewModel
    {
        /// <summary>The values to show (the columns of the tree).</summary>
        IDataValue[] WatchControlValues { get; }

        /// <summary>The tree showing the values, set by the data tip's watch control.</summary>
        WatchTree.Model.WatchTree WatchTreeViewModel { get; set; }

        bool IsDataTipOpen { get; set; }
    }
}
