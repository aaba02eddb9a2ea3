/*
 * Measures how big a 3D model looks on screen. Get2DBoundingBox projects the eight corners of the
 * model content's bounds into the viewport's 2D space and keeps their extremes, and
 * GetScreenHeight reduces that rectangle to its height. Any case with nothing to project yields
 * Rect.Empty, which GetScreenHeight turns into 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace McSkin3D
{
    public static class ScreenSpaceCalculator
    {
        public static Rect Get2DBoundingBox(ModelVisual3D model, Viewport3D viewport)
        {
            if (model.Content == null) return Rect.Empty;

            Rect3D bounds3D = model.Content.Bounds;
            if (bounds3D.IsEmpty) return Rect.Empty;

            GeneralTransform3DTo2D transform;
            try
            {
                // Traduce le coordinate 3D locali del modello nello spazio 2D del viewport.
                transform = model.TransformToAncestor(viewport);
            }
            catch
            {
                // A failure to build the transform, such as the viewport not being an ancestor of
                // the model, gives an empty rectangle instead of an exception.
                return Rect.Empty;
            }

            // All eight corners are projected because, under perspective, any of them can become
            // the outermost point.
            Point3D[] corners = new Point3D[]
            {
                new Point3D(bounds3D.X, bounds3D.Y, bounds3D.Z),
                new Point3D(bounds3D.X + bounds3D.SizeX, bounds3D.Y, bounds3D.Z),
                new Point3D(bounds3D.X, bounds3D.Y + bounds3D.SizeY, bounds3D.Z),
                new Point3D(bounds3D.X + bounds3D.SizeX, bounds3D.Y + bounds3D.SizeY, bounds3D.Z),
                new Point3D(bounds3D.X, bounds3D.Y, bounds3D.Z + bounds3D.SizeZ),
                new Point3D(bounds3D.X + bounds3D.SizeX, bounds3D.Y, bounds3D.Z + bounds3D.SizeZ),
                new Point3D(bounds3D.X, bounds3D.Y + bounds3D.SizeY, bounds3D.Z + bounds3D.SizeZ),
                new Point3D(bounds3D.X + bounds3D.SizeX, bounds3D.Y + bounds3D.SizeY, bounds3D.Z + bounds3D.SizeZ)
            };

            // Seeded to opposite extremes so the first corner sets both bounds.
            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;

            foreach (var corner in corners)
            {
                Point p = transform.Transform(corner);
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }

            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        public static double GetScreenHeight(ModelVisual3D model, Viewport3D viewport)
        {
            Rect rect = Get2DBoundingBox(model, viewport);
            return rect.IsEmpty ? 0 : rect.Height;
        }
    }
}
