// Stand-in for Petzold.Media3D: the wire visuals WireLine, WirePolyline and WireLines with
// the properties pBuild sets. Each builds its segments as two crossed flat strips of its Color. The real
// library keeps Thickness in screen pixels, which needs its renderer; here Thickness is a fixed width in
// world units (Thickness / 20), about a pixel at the scale of pBuild's 3-D chromatogram.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Petzold.Media3D
{
    public abstract class WireBase : ModelVisual3D
    {
        public static readonly DependencyProperty ColorProperty = Register("Color", typeof(Color), typeof(WireBase), Colors.Black);
        public static readonly DependencyProperty ThicknessProperty = Register("Thickness", typeof(double), typeof(WireBase), 1.0);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        protected static DependencyProperty Register(string name, Type type, Type owner, object default_value)
        {
            return DependencyProperty.Register(name, type, owner, new PropertyMetadata(default_value, OnChanged));
        }

        // A point collection filled after it is set (WireLines.Lines.Add) rebuilds through its Changed event.
        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WireBase wire = (WireBase)d;
            if (e.OldValue is Freezable old_value && !old_value.IsFrozen) old_value.Changed -= wire.OnContentChanged;
            if (e.NewValue is Freezable new_value && !new_value.IsFrozen) new_value.Changed += wire.OnContentChanged;
            wire.Rebuild();
        }

        private void OnContentChanged(object sender, EventArgs e)
        {
            Rebuild();
        }

        // End points of the segments, two by two.
        protected abstract IList<Point3D> Segments();

        /// <summary>
        /// Geometry is rebuilt only when a property or a watched collection changes, and the strips
        /// stay fixed in world space whatever the camera does, whereas the real library recomputes
        /// its lines as the view changes to keep them a constant width on screen.
        /// </summary>
        private void Rebuild()
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            IList<Point3D> points = Segments();
            // With the default Thickness of 1, half is 0.025, so each strip reaches 0.025 units to
            // either side of its segment and is 0.05 units wide.
            double half = Thickness / 40.0;
            for (int i = 0; points != null && i + 1 < points.Count; i += 2)
            {
                Point3D p = points[i], q = points[i + 1];
                Vector3D d = q - p;
                if (d.Length == 0) continue;
                Vector3D u = Vector3D.CrossProduct(d, new Vector3D(0, 1, 0));
                if (u.Length < 1e-9 * d.Length) u = Vector3D.CrossProduct(d, new Vector3D(1, 0, 0));
                u.Normalize();
                Vector3D v = Vector3D.CrossProduct(d, u);
                v.Normalize();
                foreach (Vector3D s in new[] { u * half, v * half })
                {
                    int n = mesh.Positions.Count;
                    mesh.Positions.Add(p - s);
                    mesh.Positions.Add(p + s);
                    mesh.Positions.Add(q + s);
                    mesh.Positions.Add(q - s);
                    foreach (int k in new[] { 0, 1, 2, 0, 2, 3 }) mesh.TriangleIndices.Add(n + k);
                }
            }
            // The colour is emitted over a black diffuse base, so the wire shows it whatever the light.
            Material material = new MaterialGroup { Children = { new DiffuseMaterial(Brushes.Black), new EmissiveMaterial(new SolidColorBrush(Color)) } };
            Content = new GeometryModel3D(mesh, material) { BackMaterial = material };
        }
    }

    public class WireLine : WireBase
    {
        public static readonly DependencyProperty Point1Property = Register("Point1", typeof(Point3D), typeof(WireLine), new Point3D());
        public static readonly DependencyProperty Point2Property = Register("Point2", typeof(Point3D), typeof(WireLine), new Point3D());

        public Point3D Point1
        {
            get { return (Point3D)GetValue(Point1Property); }
            set { SetValue(Point1Property, value); }
        }
        public Point3D Point2
        {
            get { return (Point3D)GetValue(Point2Property); }
            set { SetValue(Point2Property, value); }
        }

        protected override IList<Point3D> Segments()
        {
            return new[] { Point1, Point2 };
        }
    }

    public class WirePolyline : WireBase
    {
        public static readonly DependencyProperty PointsProperty = Register("Points", typeof(Point3DCollection), typeof(WirePolyline), null);

        public Point3DCollection Points
        {
            get { return (Point3DCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        protected override IList<Point3D> Segments()
        {
            List<Point3D> segments = new List<Point3D>();
            for (int i = 0; Points != null && i + 1 < Points.Count; i++)
            {
                segments.Add(Points[i]);
                segments.Add(Points[i + 1]);
            }
            return segments;
        }
    }

    public class WireLines : WireBase
    {
        public static readonly DependencyProperty LinesProperty = Register("Lines", typeof(Point3DCollection), typeof(WireLines), null);

        public Point3DCollection Lines
        {
            get { return (Point3DCollection)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }

        protected override IList<Point3D> Segments()
        {
            return Lines;
        }
    }
}
