// Stand-in for the 3DTools library: MathUtils with the three members pBuild calls to
// project 3-D axis labels onto a canvas. Matrices use WPF's row-vector convention (p * M).
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace _3DTools
{
    public static class MathUtils
    {
        // World to camera space (look-at from Position, LookDirection and UpDirection). The camera's
        // Transform is left out: the caller inverts and prepends it itself.
        public static Matrix3D GetViewMatrix(PerspectiveCamera camera)
        {
            Vector3D z = -camera.LookDirection;
            z.Normalize();
            Vector3D x = Vector3D.CrossProduct(camera.UpDirection, z);
            x.Normalize();
            Vector3D y = Vector3D.CrossProduct(z, x);
            Vector3D p = (Vector3D)camera.Position;
            return new Matrix3D(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Vector3D.DotProduct(x, p), -Vector3D.DotProduct(y, p), -Vector3D.DotProduct(z, p), 1);
        }

        // Camera space to projection space; FieldOfView is horizontal, in degrees, as in WPF.
        public static Matrix3D GetProjectionMatrix(PerspectiveCamera camera, double aspectRatio)
        {
            double xScale = 1.0 / Math.Tan(camera.FieldOfView * Math.PI / 360.0);
            double yScale = aspectRatio * xScale;
            double zn = camera.NearPlaneDistance;
            double zf = camera.FarPlaneDistance;
            double m33 = double.IsPositiveInfinity(zf) ? -1 : zf / (zn - zf);
            double m43 = double.IsPositiveInfinity(zf) ? -zn : zn * zf / (zn - zf);
            return new Matrix3D(xScale, 0, 0, 0, 0, yScale, 0, 0, 0, 0, m33, -1, 0, 0, m43, 0);
        }

        public static double GetAspectRatio(Size size)
        {
            return size.Width / size.Height;
        }
    }
}
