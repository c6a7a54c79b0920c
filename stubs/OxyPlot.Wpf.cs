// Stand-in for the OxyPlot.Wpf package: its Plot control, with only the members pBuild uses. It is the
// view of the PlotModel bound to its Model property: OxyPlot.SkiaSharp's PngExporter draws the model at
// the control's size (laying out its plot area and axes), and the mouse goes to a PlotController, so the
// model's own handling runs (series and annotation MouseDown, zoom, pan, AxisChanged). The tracker, zoom
// rectangle, cursor and clipboard of the real control are left out.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot.SkiaSharp;

namespace OxyPlot.Wpf
{
    public class Plot : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PlotModel), typeof(Plot), new PropertyMetadata(null, OnModelChanged));

        private readonly PlotController controller = new PlotController();

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public PlotModel ActualModel { get { return Model; } }
        Model IView.ActualModel { get { return Model; } }
        public IController ActualController { get { return controller; } }
        public OxyRect ClientArea { get { return new OxyRect(0, 0, ActualWidth, ActualHeight); } }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Plot plot = (Plot)d;
            ((IPlotModel)e.OldValue)?.AttachPlotView(null);
            ((IPlotModel)e.NewValue)?.AttachPlotView(plot);
            plot.InvalidatePlot();
        }

        // Models are also invalidated from background workers: the update and redraw run on the UI thread.
        public void InvalidatePlot(bool updateData = true)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => InvalidatePlot(updateData)));
                return;
            }
            ((IPlotModel)Model)?.Update(updateData);
            InvalidateVisual();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidatePlot(false);
        }

        protected override void OnRender(DrawingContext dc)
        {
            Rect area = new Rect(0, 0, ActualWidth, ActualHeight);
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, area);
            if (Model == null || (int)ActualWidth < 1 || (int)ActualHeight < 1) return;
            using (MemoryStream stream = new MemoryStream())
            {
                new PngExporter { Width = (int)ActualWidth, Height = (int)ActualHeight }.Export(Model, stream);
                stream.Position = 0;
                dc.DrawImage(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad), area);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            CaptureMouse();
            // WPF numbers the buttons from Left = 0, OxyPlot from None = 0, Left = 1, in the same order.
            e.Handled = controller.HandleMouseDown(this, new OxyMouseDownEventArgs
            {
                ChangedButton = (OxyMouseButton)((int)e.ChangedButton + 1),
                ClickCount = e.ClickCount,
                Position = Position(e),
                ModifierKeys = Modifiers(),
            });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            e.Handled = controller.HandleMouseMove(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            e.Handled = controller.HandleMouseUp(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
            ReleaseMouseCapture();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            e.Handled = controller.HandleMouseWheel(this, new OxyMouseWheelEventArgs { Delta = e.Delta, Position = Position(e), ModifierKeys = Modifiers() });
        }

        private ScreenPoint Position(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            return new ScreenPoint(p.X, p.Y);
        }

        private static OxyModifierKeys Modifiers()
        {
            ModifierKeys keys = Keyboard.Modifiers;
            OxyModifierKeys result = OxyModifierKeys.None;
            if ((keys & ModifierKeys.Shift) != 0) result |= OxyModifierKeys.Shift;
            if ((keys & ModifierKeys.Control) != 0) result |= OxyModifierKeys.Control;
            if ((keys & ModifierKeys.Alt) != 0) result |= OxyModifierKeys.Alt;
            return result;
        }

        public void HideTracker() { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void SetClipboardText(string text) { }
        public void SetCursorType(CursorType cursorType) { }
        public void HideZoomRectangle() { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
    }
}
