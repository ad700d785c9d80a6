/*
 * Reads window and door openings and concrete beams or columns from the current Revit document and
 * returns their sizes and geometry as Dynamo multi-output dictionaries. For an opening, the width
 * and height come from the opening's type and the thickness from the host's type. The largest face
 * of the host gives the normal and the width direction, and the location point gives the origin of
 * a rectangle of corners, lines and a plane. For a beam or column, the rebar cover types, the cut
 * length and the length come from the instance parameters and b and h from the type parameters,
 * with GetCoverValue resolving each cover. Lengths arrive in Revit's internal feet and are
 * converted according to the document's display unit system. When a step fails, a warning is
 * logged and the pre-filled dictionary is returned instead of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dynamo.Graph.Nodes;
using Autodesk.DesignScript.Runtime;
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RevitServices.Persistence;
using DynamoServices;

namespace StructuralDesign.Model.Opening
{
    /// <summary>
    /// Static Dynamo node library; neither method keeps state between calls, and each reads the
    /// active document through DocumentManager.
    /// </summary>
    public static class Geometry
    {

        /// <summary>
        /// Output keys must match the MultiReturn names one for one, both in the dictionary of
        /// nulls and in the final result.
        /// </summary>
        [NodeCategory("Query")]
        [MultiReturn(new[] { "Curves", "Plane", "Host", "HostWidth", "Normal", "Category", "Width", "Height", "Points" })]
        public static Dictionary<string, Object> WindowDoorOpeningCharacteristics(Revit.Elements.Element opening, [DefaultArgument("StructuralDesign.Model.Default.SetValue()")] IList<string> dimensionParamNames = null, string hostThicknessParamName = "Width")
        {
            Protect.CheckVersion();
            // Any list that does not hold exactly two names is replaced, so First() and Last()
            // below always pick the width and height names.
            if (dimensionParamNames == null || dimensionParamNames.Count != 2)
            {
                dimensionParamNames = new List<string>() { "Width", "Height" };
            }
            // Returned on every early exit, so Dynamo still receives all nine outputs, each set to
            // null.
            Dictionary<string, Object> dict = new Dictionary<string, object>()
                {
                    {"Curves", null},
                    {"Plane", null},
                    {"Host", null},
                    {"HostWidth", null},
                    {"Normal", null},
                    {"Category", null},
                    {"Width", null},
                    {"Height", null},
                    {"Points", null}
                };
            // hostArea starts at zero, so the first face with a positive area becomes the
            // candidate. A parameter that is never found leaves its value at zero.
            double w = 0, h = 0, hostThick = 0, hostArea = 0;
            Autodesk.Revit.DB.Face hostFace = null;
            XYZ Normal_XYZ, xVector;
            Autodesk.DesignScript.Geometry.Curve segment1, segment2, segment3, segment4;
            Autodesk.DesignScript.Geometry.Point p1, p2, p3, p4;
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            Element opn = opening.InternalElement;
            // Width and height are read from the family type, not the instance, so instance-level
            // overrides of those names are not seen.
            ElementId opnId = opn.GetTypeId();
            Element opnType = doc.GetElement(opnId);
            ParameterSet opnParams = opnType.Parameters;
            string category;
            // Only the Windows category is tested; every other category, including any non-door,
            // is labelled "Doors", which later decides whether the outline is closed.
            if (opnType.Category.Id.Equals(doc.Settings.Categories[BuiltInCategory.OST_Windows].Id))
            { category = "Windows"; }
            else { category = "Doors"; }


            // A direct cast, so an element that is not a family instance throws
            // InvalidCastException here, outside any try block.
            FamilyInstance opnF = (FamilyInstance)opn;
            LocationPoint plc = opnF.Location as LocationPoint;
            Element hostE = opnF.Host;
            ElementId hostId = hostE.GetTypeId();
            Element hostType = doc.GetElement(hostId);
            ParameterSet hostParams = hostType.Parameters;

            //geometry of the host, read with default options
            Options opt = new Options();
            GeometryElement geomHost = hostE.get_Geometry(opt);

            // Scans every solid's faces and keeps the one with the largest area across all of
            // them; on equal areas the face found first is kept.
            foreach (GeometryObject geobj in geomHost)
            {
                Autodesk.Revit.DB.Solid geomSolid = geobj as Autodesk.Revit.DB.Solid;

                foreach (Autodesk.Revit.DB.Face geoface in geomSolid.Faces)
                {
                    if (geoface.Area > hostArea)
                    {
                        hostFace = geoface;
                        hostArea = geoface.Area;
                    }
                }

            }
            // A host whose largest face is not planar, such as a curved wall, gives the dict of nulls.
            var Planar_Face = hostFace as PlanarFace;
            if (Planar_Face == null)
            {
                LogWarningMessageEvents.OnLogWarningMessage("The host's largest face is not planar.");
                return dict;
            }

            //extraction geometry
            Normal_XYZ = Planar_Face.FaceNormal;
            // XVector of the host's big face is used as the opening's width direction; only its X
            // and Y components are used below, so the corners are offset horizontally and the
            // height is added purely along Z.
            xVector = Planar_Face.XVector;


            //computing opening corners coordinates


            try
            {
                // Names are compared exactly and case-sensitively. If several parameters share a
                // name, the last one enumerated wins.
                foreach (Parameter param in opnParams) //windows/doors
                {
                    if (param.Definition.Name == dimensionParamNames.First()) //window/door width
                    {
                        w = param.AsDouble();
                    }
                    if (param.Definition.Name == dimensionParamNames.Last()) //window/door height
                    {
                        h = param.AsDouble();
                    }
                }

                foreach (Parameter param in hostParams)//host
                {
                    // Read in internal feet, like w and h, until the conversion block below.
                    if (param.Definition.Name == hostThicknessParamName)
                        hostThick = param.AsDouble();

                }

                try
                {
                    Exception wrongHostThickVal = new Exception();
                    // A thickness of zero or less, for example when no host parameter carries
                    // hostThicknessParamName, logs a warning and returns the dictionary of nulls.
                    if (hostThick <= 0)
                    {
                        throw wrongHostThickVal;
                    }
                }


                catch (Exception)
                {
                    LogWarningMessageEvents.OnLogWarningMessage("Check definition of your host thickness parameter. Wrong value the node could not be executed.");
                    return dict;
                }

                
                
                try
                {
                    // The DisplayUnitSystem enum name is compared as a string; only METRIC
                    // switches the values to millimetres.
                    string displayUnit = doc.DisplayUnitSystem.ToString();
                    if (displayUnit == "METRIC")
                    {

                        // Example: a width of 3 ft becomes 914.4 mm.
                        w = UnitUtils.Convert(w, UnitTypeId.Feet, UnitTypeId.Millimeters);
                        h = UnitUtils.Convert(h, UnitTypeId.Feet, UnitTypeId.Millimeters);
                        hostThick = UnitUtils.Convert(hostThick, UnitTypeId.Feet, UnitTypeId.Millimeters);
                    }
                    else
                    {
                        w = UnitUtils.Convert(w, UnitTypeId.Feet, UnitTypeId.Feet);
                        h = UnitUtils.Convert(h, UnitTypeId.Feet, UnitTypeId.Feet);
                        hostThick = UnitUtils.Convert(hostThick, UnitTypeId.Feet, UnitTypeId.Feet);
                    }
                }

                catch (Exception)
                {
                    LogWarningMessageEvents.OnLogWarningMessage("Check your project units.");
                    return dict;
                }



                // The Revit location point is converted to a Dynamo point with unit conversion
                // enabled, so it is in the same space as the corners built from it.
                var location = Revit.GeometryConversion.GeometryPrimitiveConverter.ToPoint(plc.Point, true);

                // p1 is half the width along xVector from the location at the location's own Z.
                // Example: location (0,0,0), xVector (1,0,0), w=900, h=2100 gives p1 (450,0,0).
                p1 = Autodesk.DesignScript.Geometry.Point.ByCoordinates(location.X + (w / 2 * xVector.X),
                                                                        location.Y + (w / 2 * xVector.Y),
                                                                        location.Z);

                // p2 is straight above p1 by the height, giving (450,0,2100) in the example.
                p2 = Autodesk.DesignScript.Geometry.Point.ByCoordinates(p1.X,
                                                                        p1.Y,
                                                                        p1.Z + h);

                // Moves the full width back along -xVector, giving p3 (-450,0,2100).
                p3 = Autodesk.DesignScript.Geometry.Point.ByCoordinates(p2.X + (w * -xVector.X),
                                                                        p2.Y + (w * -xVector.Y),
                                                                        p2.Z);

                // Drops by the height to the other bottom corner, giving p4 (-450,0,0).
                p4 = Autodesk.DesignScript.Geometry.Point.ByCoordinates(p3.X,
                                                                        p3.Y,
                                                                        p3.Z - h);

                // Segments run p1→p2→p3→p4→p1, forming a closed rectangle in that order.
                segment1 = Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(p1, p2);
                segment2 = Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(p2, p3);
                segment3 = Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(p3, p4);
                segment4 = Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(p4, p1);

                // location is only needed for its coordinates, which were copied into the new
                // points, so it is disposed here.
                location.Dispose();

            }
            catch (Exception)
            {
                // Catches failures from the parameter loops and the point and line construction;
                // the thickness and unit checks above have their own handlers.
                LogWarningMessageEvents.OnLogWarningMessage("Check definition of your input parameters. Probably you made a spelling mistake in your parameter name.");
                return dict;
            }

            //defining opening plan to have it on it
            Autodesk.DesignScript.Geometry.Plane insertionPlan = Autodesk.DesignScript.Geometry.Plane.ByOriginXAxisYAxis((Autodesk.DesignScript.Geometry.Point)p1,
                                                                                                                               Autodesk.DesignScript.Geometry.Vector.ByTwoPoints(p1, p4),
                                                                                                                               Autodesk.DesignScript.Geometry.Vector.ByTwoPoints(p1, p2));



            // Doors get three segments and drop segment4 (p4→p1), leaving the bottom edge open;
            // windows get the full four-sided loop.
            Autodesk.DesignScript.Geometry.Curve[] curves;
            if (category == "Doors")
            {
                curves = new Autodesk.DesignScript.Geometry.Curve[3] { segment1, segment2, segment3 };
            }
            else
            {
                curves = new Autodesk.DesignScript.Geometry.Curve[4] { segment1, segment2, segment3, segment4 };
            }

            // Corners are kept in the same p1..p4 order as the segments.
            Autodesk.DesignScript.Geometry.Point[] ptsArray = new Autodesk.DesignScript.Geometry.Point[4] { (Autodesk.DesignScript.Geometry.Point)p1, (Autodesk.DesignScript.Geometry.Point)p2, (Autodesk.DesignScript.Geometry.Point)p3, (Autodesk.DesignScript.Geometry.Point)p4 }; //window or door opening points

            //output conversion to Dynamo types
            Dictionary<string, Object> result = new Dictionary<string, Object>()

                {
                    {"Curves", curves},
                    {"Plane", insertionPlan},
                    {"Host", Revit.Elements.ElementWrapper.ToDSType(hostE, true)},
                    {"HostWidth", hostThick},
                    {"Normal", Revit.GeometryConversion.GeometryPrimitiveConverter.ToVector(Normal_XYZ)},
                    {"Category", category},
                    {"Width", w},
                    {"Height", h},
                    {"Points", ptsArray}
                };

            return result;
        }
	




/// <summary>
/// Returns the faces, rebar covers, section size b/h, cut length and length of a concrete beam or
/// column that can host rebar.
/// </summary>
[NodeCategory("Query")]
        [MultiReturn(new[] { "Faces", "Cover", "Width", "Height", "CutLength", "Length" })]
        [AlsoKnownAs("StructuralDesign.Rebar.Designs.ClosedStirrupShapeCurves")]
        public static Dictionary<string, Object> ConcreteBeamColumnCharacteristics(Revit.Elements.Element element)
        {
            Protect.CheckVersion();
            Dictionary<string, Object> cover = new Dictionary<string, Object>();
            double w = 0, h = 0, cl = 0, l = 0;
            // CutLength and Length start as boxed zeros rather than null, so early returns report
            // 0 for them and null for the other keys.
            Dictionary<string, Object> returnOutput = new Dictionary<string, Object>()
                {
                    {"Faces", null},
                    {"Cover", null},
                    {"Width", null},
                    {"Height", null},
                    {"CutLength", cl},
                    {"Length", l}
                };
            Document doc = DocumentManager.Instance.CurrentDBDocument;

            Element el = element.InternalElement;
            // A direct cast; an element that is not a family instance throws here before any
            // warning is logged.
            FamilyInstance famInst = (FamilyInstance)el;
            ParameterSet famInstPrms = famInst.Parameters;

            // The yes/no value is read as its integer, 1 for yes, whatever the UI language.
            Parameter isRebarHostPrm = el.get_Parameter(BuiltInParameter.STRUCTURAL_ELEM_CAN_HOST_REBAR);

            // Any value other than 1, meaning the element cannot host rebar, logs a warning and
            // returns the defaults.
            if (isRebarHostPrm.AsInteger() != 1)
            {
                LogWarningMessageEvents.OnLogWarningMessage("The element you selected can't host rebar.");
                return returnOutput;
            }




            ElementId typeId = el.GetTypeId();
            Element type = doc.GetElement(typeId);
            ParameterSet typePrms = type.Parameters;

            // Top Face and Exterior Face share the key "Top/Exterior", and Bottom Face and
            // Interior Face share "Bottom/Interior". If both of a pair exist, Dictionary.Add
            // throws on the duplicate key, and that exception lands in the catch below.
            try
            {
                foreach (Parameter param in famInstPrms)
                {
                    if (param.Definition.Name == "Rebar Cover - Top Face" || param.Definition.Name == "Rebar Cover - Exterior Face")
                    {

                        cover.Add("Top/Exterior", GetCoverValue(doc, param));
                    }
                    else if (param.Definition.Name == "Rebar Cover - Bottom Face" || param.Definition.Name == "Rebar Cover - Interior Face")
                    {

                        cover.Add("Bottom/Interior", GetCoverValue(doc, param));
                    }
                    else if (param.Definition.Name == "Rebar Cover - Other Faces")
                    {
                        cover.Add("Other", GetCoverValue(doc, param));
                    }
                    else if (param.Definition.Name == "Cut Length")
                    {
                        // Stored in internal feet; it is converted together with the other lengths
                        // after the loops.
                        cl = param.AsDouble();

                    }
                    else if (param.Definition.Name == "Length")
                    {
                        l = param.AsDouble();
                    }
                }
            }


            catch (Exception)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Check definition of your input parameters. Probably you made a spelling mistake in your parameter name.");
                return returnOutput;
            }

            try
            {
                foreach (Parameter param in typePrms)
                {
                    // Section size comes only from type parameters named exactly "b" and "h";
                    // without them, w and h stay zero.
                    if (param.Definition.Name == "b")
                    {
                        w = param.AsDouble();
                    }
                    else if (param.Definition.Name == "h")
                    {
                        h = param.AsDouble();
                    }
                    else
                    { continue; }
                }
            }

            catch (Exception)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Check definition of your input parameters. Probably you made a spelling mistake in your parameter name.");
                return returnOutput;
            }

            // Dynamo surfaces of the element, passed through without unit conversion.
            Autodesk.DesignScript.Geometry.Surface[] faces = element.Faces;
            {

                // Metric documents give millimetres and others give inches. Example: b = 1 ft
                // gives 304.8 mm or 12 in. Cover values were already converted by GetCoverValue.
                string displayUnit = doc.DisplayUnitSystem.ToString();
                if (displayUnit == "METRIC")
                {

                    w = UnitUtils.Convert(w, UnitTypeId.Feet, UnitTypeId.Millimeters);
                    h = UnitUtils.Convert(h, UnitTypeId.Feet, UnitTypeId.Millimeters);
                    cl = UnitUtils.Convert(cl, UnitTypeId.Feet, UnitTypeId.Millimeters);
                    l = UnitUtils.Convert(l, UnitTypeId.Feet, UnitTypeId.Millimeters);

                }
                else
                {
                    w = UnitUtils.Convert(w, UnitTypeId.Feet, UnitTypeId.Inches);
                    h = UnitUtils.Convert(h, UnitTypeId.Feet, UnitTypeId.Inches);
                    cl = UnitUtils.Convert(cl, UnitTypeId.Feet, UnitTypeId.Inches);
                    l = UnitUtils.Convert(l, UnitTypeId.Feet, UnitTypeId.Inches);
                }
            }



            Dictionary<string, Object> result = new Dictionary<string, Object>()
            {
                {"Faces", faces},
                {"Cover", cover},
                {"Width", w},
                {"Height", h},
                {"CutLength", cl},
                {"Length", l}
            };

            return result;
        }

        /// <summary>
        /// The cover parameter holds an element id that refers to a RebarCoverType. That element's
        /// CoverDistance, in feet, is converted to millimetres or inches using the same METRIC
        /// test. Example: 0.125 ft gives 38.1 mm or 1.5 in.
        /// </summary>
        private static double GetCoverValue(Document document, Parameter param)
        {
            ElementId Id = param.AsElementId();
            Element coverType = document.GetElement(Id);
            // A direct cast; an id that refers to a non-cover element throws InvalidCastException,
            // which the caller's catch turns into a warning.
            RebarCoverType coverTypeRb = (RebarCoverType)coverType;
            double val;
            string displayUnit = document.DisplayUnitSystem.ToString();
            if (displayUnit == "METRIC")
            {

                val = UnitUtils.Convert(coverTypeRb.CoverDistance, UnitTypeId.Feet, UnitTypeId.Millimeters);


            }
            else
            {
                val = UnitUtils.Convert(coverTypeRb.CoverDistance, UnitTypeId.Feet, UnitTypeId.Inches);
            }

            return val;

        }
    }
}
