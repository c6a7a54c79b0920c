// Stand-in for the OxyPlot.Wpf package (not served): its Plot control, with only the members pBuild
// uses. It holds the PlotModel bound to its Model property and takes ActualWidth/ActualHeight from the
// control; the WPF renderer that draws the model is not rebuilt, so the control shows nothing.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class Plot : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PlotModel), typeof(Plot), new PropertyMetadata(null));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}
