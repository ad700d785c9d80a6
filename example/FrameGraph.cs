/*
 * Runs the frame and truss nodes on geometry alone, with no Revit document: a portal frame of
 * width 15, height 4.5 and angle 2 is copied at spacings 6, 5 and 4, and purlins are put on the
 * copies' beams. Bracings are made from the purlin points, and a Warren truss of length 12 with 8
 * divisions is built. Each node returns a dictionary, so every result is read by key and cast to
 * the nested list shape used here.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using StructuralDesign.Model;

namespace StructuralDesign.Example
{
    /// <summary>002 Model: a portal frame copied along its normal with purlins and X bracings, and a Warren truss.</summary>
    public static class FrameGraph
    {
        public static void Run()
        {
            var frame = (List<List<Line>>)Frame.ByWidthHeightAngles(width: 15, height: 4.5, angle: 2)["2DFrame"];
            Program.Print("Frame beams", frame[1]);

            // A List<Line> is not a List<Curve>, so each inner list is cast element by element and
            // rebuilt before Copy takes it.
            var copies = Frame.Copy(frame.Select(curves => curves.Cast<Curve>().ToList()).ToList(), false, varyingSpacing: new List<double> { 6, 5, 4 });
            Program.Print("Frame copies", ((List<List<List<Curve>>>)copies["2DFrames"]).Count);

            var purlins = Frame.Purlins((List<List<Curve>>)copies["Beams"], 5);
            var points = (List<List<List<Point>>>)purlins["Points"];
            Program.Print("Purlin points of the first rafter", points[0][0]);
            Program.Print("Purlins per rafter side and gap", ((List<List<List<Line>>>)purlins["Purlins"]).Select(side => side.Select(gap => gap.Count)));
            Program.Print("X bracings in zone 1", Frame.XBracings(points, new List<int> { 1 })[0].Count);
            Program.Print("V bracings in zone 2", Frame.VBracings(points, new List<int> { 2 })[0].Count);

            var truss = Model.WarrenTruss.Truss.Warren(length: 12, division: 8);
            Program.Print("Warren bottom chord nodes", ((List<Point>)truss["BottomChordNodes"]).Count);
            Program.Print("Warren diagonals", ((List<Line>)truss["Diagonals"]).Count);
            Program.Print("Warren posts", ((List<Line>)truss["Posts"]).Count);
            Program.Print("Warren first diagonal", ((List<Line>)truss["Diagonals"])[0]);
        }
    }
}
