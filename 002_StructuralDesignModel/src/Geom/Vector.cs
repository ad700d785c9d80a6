/*
 * Turns a line into a vector from its start point to its end point, so the vector's length equals
 * the line's length. On a null line or any failure it logs a warning and returns null instead of
 * throwing.
 */
using System;

using DynamoServices;
using Dynamo.Graph.Nodes;

namespace StructuralDesign.Model.Geom
{
    public static class Vector
    {
        [NodeCategory("Create")]
        public static Autodesk.DesignScript.Geometry.Vector ByLine(Autodesk.DesignScript.Geometry.Line line)
        {
            try
            {
                // A null line is sent through the same catch as a failed ByTwoPoints call, so both
                // cases give one warning text and a null result.
                if (line != null)
                {
                    Autodesk.DesignScript.Geometry.Point sp = line.StartPoint;
                    Autodesk.DesignScript.Geometry.Point ep = line.EndPoint;
                    var iLine = Autodesk.DesignScript.Geometry.Vector.ByTwoPoints(sp, ep);
                    return iLine;
                }
                else
                {
                    throw new System.Exception();
                }
            }
            catch (System.Exception)
            {
                LogWarningMessageEvents.OnLogWarningMessage("Vector couldn't be created.");
                return null;
            }
        }
    }
}
