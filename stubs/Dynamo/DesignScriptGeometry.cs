// Stand-in for Dynamo's geometry library (Autodesk.DesignScript.Geometry), written for this project's callers: it really computes points, vectors, lines, polycurves, planes and ruled surfaces; it is not Dynamo's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.DesignScript.Geometry
{
    /// <summary>Base of all geometry. Objects are immutable; every operation returns a new object.</summary>
    public abstract class Geometry : IDisposable
    {
        /// <summary>Moves a copy by <paramref name="distance"/> along the normalised direction (its magnitude is ignored; a zero direction does not move).</summary>
        public Geometry Translate(Vector direction, double distance)
        {
            if (direction == null) throw new ArgumentNullException(nameof(direction));
            double length = direction.Length;
            double f = length == 0 ? 0 : distance / length;
            return Moved(direction.X * f, direction.Y * f, direction.Z * f);
        }

        /// <summary>Line with Line only: one Point where coplanar segments cross, otherwise an empty array. Never null.</summary>
        public Geometry[] Intersect(Geometry other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            var a = this as Line;
            var b = other as Line;
            // Dynamo's Intersect also takes other pairs, such as a curve with a surface; this stub
            // throws NotSupportedException for any pair other than two Lines.
            if (a == null || b == null) throw new NotSupportedException("This stand-in intersects only a Line with a Line.");
            return Line.Crossing(a, b);
        }

        /// <summary>Nothing to release; other geometry is never affected.</summary>
        public void Dispose()
        {
        }

        internal abstract Geometry Moved(double dx, double dy, double dz);

        internal static string Format(double value)
        {
            return value.ToString("F3", CultureInfo.InvariantCulture);
        }
    }

    public class Point : Geometry
    {
        private Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point ByCoordinates(double x, double y, double z)
        {
            return new Point(x, y, z);
        }

        internal static Point Lerp(Point a, Point b, double t)
        {
            return new Point((1 - t) * a.X + t * b.X, (1 - t) * a.Y + t * b.Y, (1 - t) * a.Z + t * b.Z);
        }

        internal static Point Offset(Point p, Vector v, double f)
        {
            return new Point(p.X + f * v.X, p.Y + f * v.Y, p.Z + f * v.Z);
        }

        internal static double DistanceSquared(Point a, Point b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        internal override Geometry Moved(double dx, double dy, double dz)
        {
            return new Point(X + dx, Y + dy, Z + dz);
        }

        public override string ToString()
        {
            return "Point(X = " + Format(X) + ", Y = " + Format(Y) + ", Z = " + Format(Z) + ")";
        }
    }

    public class Vector
    {
        private Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector ByCoordinates(double x, double y, double z)
        {
            return new Vector(x, y, z);
        }

        /// <summary>end − start.</summary>
        public static Vector ByTwoPoints(Point start, Point end)
        {
            if (start == null) throw new ArgumentNullException(nameof(start));
            if (end == null) throw new ArgumentNullException(nameof(end));
            return new Vector(end.X - start.X, end.Y - start.Y, end.Z - start.Z);
        }

        /// <summary>Unit vector; throws for a zero vector.</summary>
        public Vector Normalized()
        {
            double length = Length;
            if (length == 0 || double.IsNaN(length)) throw new InvalidOperationException("A zero vector cannot be normalized.");
            return new Vector(X / length, Y / length, Z / length);
        }

        public Vector Scale(double f)
        {
            return new Vector(X * f, Y * f, Z * f);
        }

        public Vector Reverse()
        {
            return new Vector(-X, -Y, -Z);
        }

        public Vector Add(Vector v)
        {
            if (v == null) throw new ArgumentNullException(nameof(v));
            return new Vector(X + v.X, Y + v.Y, Z + v.Z);
        }

        /// <summary>Right-handed rotation by <paramref name="degrees"/> about plane.Normal (Rodrigues' formula); the plane's origin is irrelevant.</summary>
        public Vector Rotate(Plane plane, double degrees)
        {
            if (plane == null) throw new ArgumentNullException(nameof(plane));
            Vector k = plane.Normal.Normalized();
            double a = degrees * Math.PI / 180.0, c = Math.Cos(a), s = Math.Sin(a);
            Vector kxv = Cross(k, this);
            double kv = Dot(k, this) * (1 - c);
            return new Vector(X * c + kxv.X * s + k.X * kv, Y * c + kxv.Y * s + k.Y * kv, Z * c + kxv.Z * s + k.Z * kv);
        }

        internal static double Dot(Vector a, Vector b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        internal static Vector Cross(Vector a, Vector b)
        {
            return new Vector(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public override string ToString()
        {
            return "Vector(X = " + Geometry.Format(X) + ", Y = " + Geometry.Format(Y) + ", Z = " + Geometry.Format(Z) + ")";
        }
    }

    public class UV
    {
        internal UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }
    }

    public class Plane
    {
        private Plane(Point origin, Vector xAxis, Vector yAxis, Vector normal)
        {
            Origin = origin;
            XAxis = xAxis;
            YAxis = yAxis;
            Normal = normal;
        }

        public Point Origin { get; }
        public Vector XAxis { get; }
        public Vector YAxis { get; }
        public Vector Normal { get; }

        /// <summary>
        /// World XZ plane. Normal is +Y on purpose (rotations about it must turn +X towards +Z for a negative angle);
        /// XAxis/YAxis are the world X and Z axes, so here Normal is not XAxis × YAxis.
        /// </summary>
        public static Plane XZ()
        {
            return new Plane(Point.ByCoordinates(0, 0, 0), Vector.ByCoordinates(1, 0, 0), Vector.ByCoordinates(0, 0, 1), Vector.ByCoordinates(0, 1, 0));
        }

        /// <summary>XAxis = unit x; YAxis = unit part of y perpendicular to x; Normal = XAxis × YAxis.</summary>
        public static Plane ByOriginXAxisYAxis(Point origin, Vector xAxis, Vector yAxis)
        {
            if (origin == null) throw new ArgumentNullException(nameof(origin));
            if (xAxis == null) throw new ArgumentNullException(nameof(xAxis));
            if (yAxis == null) throw new ArgumentNullException(nameof(yAxis));
            Vector x = xAxis.Normalized();
            Vector y = yAxis.Add(x.Scale(-Vector.Dot(yAxis, x))).Normalized();
            return new Plane(origin, x, y, Vector.Cross(x, y).Normalized());
        }
    }

    /// <summary>Exists only so that a project alias to it resolves; nothing uses it.</summary>
    public class CoordinateSystem
    {
    }

    /// <summary>A curve with a normalised parameter 0..1 proportional to arc length.</summary>
    public abstract class Curve : Geometry
    {
        public abstract Point StartPoint { get; }
        public abstract Point EndPoint { get; }
        public abstract double Length { get; }

        public abstract Point PointAtParameter(double t);

        /// <summary>Parameter of the nearest point on the curve.</summary>
        public abstract double ParameterAtPoint(Point p);

        public abstract Curve TrimByParameter(double startParameter, double endParameter);

        public abstract Curve ExtendStart(double distance);

        public abstract Curve ExtendEnd(double distance);

        /// <summary>
        /// Internal here, while Dynamo offers reversal to callers as the public Curve.Reverse,
        /// which this stub lacks.
        /// </summary>
        internal abstract Curve Reversed();

        /// <summary>Point at arc length <paramref name="length"/> from StartPoint.</summary>
        public Point PointAtSegmentLength(double length)
        {
            double total = Length;
            return PointAtParameter(total == 0 ? 0 : length / total);
        }

        /// <summary>The n - 1 interior points that split the curve into n equal lengths, from start to end.</summary>
        public Point[] PointsAtEqualSegmentLength(int n)
        {
            if (n <= 1) return new Point[0];
            return Enumerable.Range(1, n - 1).Select(k => PointAtParameter((double)k / n)).ToArray();
        }

        public Curve TrimByStartParameter(double startParameter)
        {
            return TrimByParameter(startParameter, 1.0);
        }

        public Curve TrimByEndParameter(double endParameter)
        {
            return TrimByParameter(0.0, endParameter);
        }
    }

    public class Line : Curve
    {
        private readonly Point start;
        private readonly Point end;

        private Line(Point start, Point end)
        {
            this.start = start;
            this.end = end;
        }

        public override Point StartPoint => start;
        public override Point EndPoint => end;
        public override double Length => Math.Sqrt(Point.DistanceSquared(start, end));

        public static Line ByStartPointEndPoint(Point startPoint, Point endPoint)
        {
            if (startPoint == null) throw new ArgumentNullException(nameof(startPoint));
            if (endPoint == null) throw new ArgumentNullException(nameof(endPoint));
            return new Line(startPoint, endPoint);
        }

        /// <summary>From startPoint along the normalised direction for length.</summary>
        public static Line ByStartPointDirectionLength(Point startPoint, Vector direction, double length)
        {
            if (startPoint == null) throw new ArgumentNullException(nameof(startPoint));
            if (direction == null) throw new ArgumentNullException(nameof(direction));
            return new Line(startPoint, Point.Offset(startPoint, direction.Normalized(), length));
        }

        /// <summary>Lerp (1−t)·S + t·E; t = 0 and t = 1 reproduce StartPoint and EndPoint exactly.</summary>
        public override Point PointAtParameter(double t)
        {
            if (t == 0) return Point.ByCoordinates(start.X, start.Y, start.Z);
            if (t == 1) return Point.ByCoordinates(end.X, end.Y, end.Z);
            return Point.Lerp(start, end, t);
        }

        public override double ParameterAtPoint(Point p)
        {
            if (p == null) throw new ArgumentNullException(nameof(p));
            Vector d = Vector.ByTwoPoints(start, end);
            double dd = Vector.Dot(d, d);
            if (dd == 0) return 0;
            double t = Vector.Dot(Vector.ByTwoPoints(start, p), d) / dd;
            return Math.Max(0, Math.Min(1, t));
        }

        public override Curve TrimByParameter(double startParameter, double endParameter)
        {
            return new Line(PointAtParameter(startParameter), PointAtParameter(endParameter));
        }

        public override Curve ExtendStart(double distance)
        {
            return new Line(Point.Offset(start, Vector.ByTwoPoints(start, end).Normalized(), -distance), end);
        }

        public override Curve ExtendEnd(double distance)
        {
            return new Line(start, Point.Offset(end, Vector.ByTwoPoints(start, end).Normalized(), distance));
        }

        internal override Curve Reversed()
        {
            return new Line(end, start);
        }

        internal override Geometry Moved(double dx, double dy, double dz)
        {
            return new Line((Point)start.Moved(dx, dy, dz), (Point)end.Moved(dx, dy, dz));
        }

        /// <summary>Closest points of two finite segments; one Point if they meet within a size-relative tolerance and are not parallel.</summary>
        internal static Geometry[] Crossing(Line l1, Line l2)
        {
            // Collinear segments that overlap give an empty array here, whereas Dynamo returns
            // their shared part as a Line.
            Vector d1 = Vector.ByTwoPoints(l1.start, l1.end);
            Vector d2 = Vector.ByTwoPoints(l2.start, l2.end);
            Vector r = Vector.ByTwoPoints(l2.start, l1.start);
            double a = Vector.Dot(d1, d1), e = Vector.Dot(d2, d2), b = Vector.Dot(d1, d2);
            double c = Vector.Dot(d1, r), f = Vector.Dot(d2, r);
            double denom = a * e - b * b;
            // Degenerate, parallel or collinear (sin² of the angle below 1e-12): no single crossing point.
            if (a == 0 || e == 0 || denom <= 1e-12 * a * e) return new Geometry[0];
            double s = (b * f - c * e) / denom;
            double t = (a * f - b * c) / denom;
            double tol = 1e-6 * Math.Max(1.0, Math.Sqrt(Math.Max(a, e)));
            double ts = tol / Math.Sqrt(a), tt = tol / Math.Sqrt(e);
            if (s < -ts || s > 1 + ts || t < -tt || t > 1 + tt) return new Geometry[0];
            Point p1 = Point.Offset(l1.start, d1, s);
            Point p2 = Point.Offset(l2.start, d2, t);
            if (Point.DistanceSquared(p1, p2) > tol * tol) return new Geometry[0];
            return new Geometry[] { Point.Lerp(p1, p2, 0.5) };
        }

        public override string ToString()
        {
            return "Line(StartPoint = " + start + ", EndPoint = " + end + ")";
        }
    }

    /// <summary>A head-to-tail chain of curves; the parameter is proportional to length over the whole chain.</summary>
    public class PolyCurve : Curve
    {
        private readonly Curve[] pieces;

        private PolyCurve(Curve[] pieces)
        {
            this.pieces = pieces;
        }

        public override Point StartPoint => pieces[0].StartPoint;
        public override Point EndPoint => pieces[pieces.Length - 1].EndPoint;
        public override double Length => pieces.Sum(c => c.Length);

        /// <summary>Joins the curves in the given order; a curve whose end meets the chain is flipped. Throws if they do not chain within joinTolerance.</summary>
        public static PolyCurve ByJoinedCurves(IEnumerable<Curve> curves, double joinTolerance)
        {
            if (curves == null) throw new ArgumentNullException(nameof(curves));
            var list = new List<Curve>();
            double tol2 = joinTolerance * joinTolerance;
            foreach (var curve in curves)
            {
                if (curve == null) throw new ArgumentNullException(nameof(curves), "A curve is null.");
                if (list.Count == 0)
                {
                    list.Add(curve);
                    continue;
                }
                Point tail = list[list.Count - 1].EndPoint;
                if (Point.DistanceSquared(tail, curve.StartPoint) <= tol2) list.Add(curve);
                else if (Point.DistanceSquared(tail, curve.EndPoint) <= tol2) list.Add(curve.Reversed());
                else if (list.Count == 1 && Point.DistanceSquared(list[0].StartPoint, curve.StartPoint) <= tol2)
                {
                    list[0] = list[0].Reversed();
                    list.Add(curve);
                }
                else throw new ArgumentException("The curves do not form a connected chain.", nameof(curves));
            }
            if (list.Count == 0) throw new ArgumentException("No curves to join.", nameof(curves));
            return new PolyCurve(list.ToArray());
        }

        /// <summary>Index of the piece holding global parameter t, with that piece's local parameter (extrapolates at the ends).</summary>
        private int Locate(double t, out double local)
        {
            double total = Length, s = t * total, acc = 0;
            for (int i = 0; i < pieces.Length; i++)
            {
                double len = pieces[i].Length;
                if (s <= acc + len || i == pieces.Length - 1)
                {
                    local = len == 0 ? 0 : (s - acc) / len;
                    return i;
                }
                acc += len;
            }
            local = 0;
            return 0;
        }

        public override Point PointAtParameter(double t)
        {
            if (t == 0) return pieces[0].PointAtParameter(0);
            if (t == 1) return pieces[pieces.Length - 1].PointAtParameter(1);
            int i = Locate(t, out double local);
            return pieces[i].PointAtParameter(local);
        }

        public override double ParameterAtPoint(Point p)
        {
            if (p == null) throw new ArgumentNullException(nameof(p));
            double total = Length, acc = 0, best = double.MaxValue, result = 0;
            foreach (var piece in pieces)
            {
                double len = piece.Length, t = piece.ParameterAtPoint(p);
                double d = Point.DistanceSquared(piece.PointAtParameter(t), p);
                if (d < best)
                {
                    best = d;
                    result = total == 0 ? 0 : (acc + t * len) / total;
                }
                acc += len;
            }
            return result;
        }

        public override Curve TrimByParameter(double startParameter, double endParameter)
        {
            int i0 = Locate(startParameter, out double t0);
            int i1 = Locate(endParameter, out double t1);
            if (i0 == i1) return new PolyCurve(new[] { pieces[i0].TrimByParameter(t0, t1) });
            if (i0 > i1) return ((PolyCurve)Reversed()).TrimByParameter(1 - startParameter, 1 - endParameter);
            var kept = new List<Curve> { pieces[i0].TrimByParameter(t0, 1) };
            for (int i = i0 + 1; i < i1; i++) kept.Add(pieces[i]);
            kept.Add(pieces[i1].TrimByParameter(0, t1));
            return new PolyCurve(kept.ToArray());
        }

        public override Curve ExtendStart(double distance)
        {
            var copy = (Curve[])pieces.Clone();
            copy[0] = copy[0].ExtendStart(distance);
            return new PolyCurve(copy);
        }

        public override Curve ExtendEnd(double distance)
        {
            var copy = (Curve[])pieces.Clone();
            copy[copy.Length - 1] = copy[copy.Length - 1].ExtendEnd(distance);
            return new PolyCurve(copy);
        }

        internal override Curve Reversed()
        {
            return new PolyCurve(pieces.Reverse().Select(c => c.Reversed()).ToArray());
        }

        internal override Geometry Moved(double dx, double dy, double dz)
        {
            return new PolyCurve(pieces.Select(c => (Curve)c.Moved(dx, dy, dz)).ToArray());
        }
    }

    /// <summary>A ruled surface between two curves: point(u, v) = lerp(c0(u), c1(u), v).</summary>
    public class Surface : Geometry
    {
        private readonly Curve c0;
        private readonly Curve c1;

        private Surface(Curve c0, Curve c1)
        {
            this.c0 = c0;
            this.c1 = c1;
        }

        /// <summary>Ruled surface through exactly two cross sections.</summary>
        public static Surface ByLoft(IEnumerable<Curve> crossSections)
        {
            if (crossSections == null) throw new ArgumentNullException(nameof(crossSections));
            var list = crossSections.ToList();
            // Dynamo lofts two or more cross sections into one surface; this stub accepts exactly
            // two and throws for any other count.
            if (list.Count != 2) throw new ArgumentException("This stand-in lofts exactly two curves.", nameof(crossSections));
            if (list[0] == null || list[1] == null) throw new ArgumentNullException(nameof(crossSections), "A curve is null.");
            return new Surface(list[0], list[1]);
        }

        /// <summary>Host-side: builds the planar quad a Revit face converts to.</summary>
        internal static Surface ByCorners(Point p0, Point p1, Point p2, Point p3)
        {
            return new Surface(Line.ByStartPointEndPoint(p0, p1), Line.ByStartPointEndPoint(p3, p2));
        }

        private Point At(double u, double v)
        {
            return Point.Lerp(c0.PointAtParameter(u), c1.PointAtParameter(u), v);
        }

        private Vector DerivativeU(double u, double v)
        {
            const double h = 1e-6;
            double ua = Math.Max(0, u - h), ub = Math.Min(1, u + h);
            return Vector.ByTwoPoints(At(ua, v), At(ub, v)).Scale(1 / (ub - ua));
        }

        private static Vector UnitOrAsIs(Vector v)
        {
            return v.Length > 0 ? v.Normalized() : v;
        }

        /// <summary>Unit (dP/du × dP/dv); a degenerate spot returns the unnormalised (zero) cross product.</summary>
        public Vector NormalAtParameter(double u, double v)
        {
            Vector dv = Vector.ByTwoPoints(c0.PointAtParameter(u), c1.PointAtParameter(u));
            return UnitOrAsIs(Vector.Cross(DerivativeU(u, v), dv));
        }

        public Vector TangentAtUParameter(double u, double v)
        {
            return UnitOrAsIs(DerivativeU(u, v));
        }

        /// <summary>Boundary in loop order, head to tail: c0, c0.End→c1.End, c1 reversed, c1.Start→c0.Start; edges of zero length (a triangle's) are left out.</summary>
        public Curve[] PerimeterCurves()
        {
            return new Curve[]
            {
                c0,
                Line.ByStartPointEndPoint(c0.EndPoint, c1.EndPoint),
                c1.Reversed(),
                Line.ByStartPointEndPoint(c1.StartPoint, c0.StartPoint),
            }.Where(c => c.Length > 0).ToArray();
        }

        public double Perimeter => PerimeterCurves().Sum(c => c.Length);

        /// <summary>Sum of triangles over a 16×16 grid (exact for planar quads).</summary>
        public double Area
        {
            get
            {
                // The 16 by 16 triangle sum only approximates a twisted ruled surface, whereas
                // Dynamo computes the area of the surface itself.
                const int n = 16;
                var grid = new Point[n + 1, n + 1];
                for (int i = 0; i <= n; i++)
                    for (int j = 0; j <= n; j++)
                        grid[i, j] = At((double)i / n, (double)j / n);
                double area = 0;
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        area += Triangle(grid[i, j], grid[i + 1, j], grid[i + 1, j + 1]);
                        area += Triangle(grid[i, j], grid[i + 1, j + 1], grid[i, j + 1]);
                    }
                }
                return area;
            }
        }

        private static double Triangle(Point a, Point b, Point c)
        {
            return 0.5 * Vector.Cross(Vector.ByTwoPoints(a, b), Vector.ByTwoPoints(a, c)).Length;
        }

        /// <summary>UV of the nearest surface point: coarse grid search, then a shrinking local search.</summary>
        public UV UVParameterAtPoint(Point point)
        {
            if (point == null) throw new ArgumentNullException(nameof(point));
            double bu = 0, bv = 0, best = double.MaxValue;
            const int n = 20;
            for (int i = 0; i <= n; i++)
            {
                for (int j = 0; j <= n; j++)
                {
                    double d = Point.DistanceSquared(At((double)i / n, (double)j / n), point);
                    if (d < best)
                    {
                        best = d;
                        bu = (double)i / n;
                        bv = (double)j / n;
                    }
                }
            }
            for (double step = 1.0 / n; step > 1e-9; step /= 2)
            {
                double cu = bu, cv = bv;
                for (int i = -2; i <= 2; i++)
                {
                    for (int j = -2; j <= 2; j++)
                    {
                        double u = Math.Max(0, Math.Min(1, cu + i * step / 2));
                        double v = Math.Max(0, Math.Min(1, cv + j * step / 2));
                        double d = Point.DistanceSquared(At(u, v), point);
                        if (d < best)
                        {
                            best = d;
                            bu = u;
                            bv = v;
                        }
                    }
                }
            }
            // Gauss-Newton polish: the distance plateau limits the search above to about 1e-8.
            for (int k = 0; k < 3; k++)
            {
                Vector su = DerivativeU(bu, bv), sv = Vector.ByTwoPoints(c0.PointAtParameter(bu), c1.PointAtParameter(bu));
                Vector r = Vector.ByTwoPoints(At(bu, bv), point);
                double a = Vector.Dot(su, su), b = Vector.Dot(su, sv), c = Vector.Dot(sv, sv), det = a * c - b * b;
                if (det <= 1e-12 * a * c) break;
                double ru = Vector.Dot(su, r), rv = Vector.Dot(sv, r);
                bu = Math.Max(0, Math.Min(1, bu + (c * ru - b * rv) / det));
                bv = Math.Max(0, Math.Min(1, bv + (a * rv - b * ru) / det));
            }
            return new UV(bu, bv);
        }

        internal override Geometry Moved(double dx, double dy, double dz)
        {
            return new Surface((Curve)c0.Moved(dx, dy, dz), (Curve)c1.Moved(dx, dy, dz));
        }
    }
}
