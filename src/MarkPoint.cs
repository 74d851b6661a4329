using ScottPlot.Plottable;

namespace DaltaRen
{
    /// <summary>
    /// Holds the chart marker, its sample index and the tooltip text shown together for one
    /// highlighted point.
    /// </summary>
    class MarkPoint
    {
        public MarkerPlot HighlightedPoint;//高亮显示点
        public int HighlightedIndex;//高亮点所在索引
        public Text Tip;//高亮信息提示
    }
}
