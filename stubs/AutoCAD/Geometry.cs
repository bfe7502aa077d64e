// Stand-in for AutoCAD's API: Autodesk.AutoCAD.Geometry, the members that XDATAo1 calls.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _z;

        public Point3d(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public static Point3d Origin
        {
            get { return new Point3d(0, 0, 0); }
        }

        public double X
        {
            get { return _x; }
        }

        public double Y
        {
            get { return _y; }
        }

        public double Z
        {
            get { return _z; }
        }

        public double DistanceTo(Point3d point)
        {
            double dx = point._x - _x;
            double dy = point._y - _y;
            double dz = point._z - _z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString()
        {
            return "(" + _x + "," + _y + "," + _z + ")";
        }
    }

    // Only the identity can be had here (the stand-in's UCS is the WCS), so a matrix holds no numbers.
    public struct Matrix3d
    {
        public static Matrix3d Identity
        {
            get { return new Matrix3d(); }
        }

        public Matrix3d Inverse()
        {
            return this;
        }
    }

    public struct Extents3d
    {
        private Point3d _min;
        private Point3d _max;

        public Extents3d(Point3d min, Point3d max)
        {
            _min = min;
            _max = max;
        }

        public Point3d MinPoint
        {
            get { return _min; }
        }

        public Point3d MaxPoint
        {
            get { return _max; }
        }

        // The identity leaves the extents as they are.
        public void TransformBy(Matrix3d transform)
        {
        }
    }
}
