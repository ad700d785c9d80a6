/*
 * Wraps Revit rebar layout and distribution changes as Dynamo nodes. Each public method calls
 * Protection.CheckVersion and returns null for a null element. It then casts the wrapper's
 * internal element to a Revit Rebar and makes its one change between Transaction.Start and
 * Transaction.End. Each returns the same wrapper it was given. Spacing and array length inputs are
 * read in the document's display units and converted to feet, Revit's internal length unit, by
 * ConvertUserUnits.
 */
using Autodesk.Revit.DB.Structure;
using Revit.Elements;
using RevitServices.Persistence;
using System;
using Autodesk.Revit.DB;
using Element = Revit.Elements.Element;
using UnitUtils = Autodesk.Revit.DB.UnitUtils;

namespace StructuralDesign.Rebar
{
    public static class Layout
    {

        /// <summary>
        /// Only spacing is converted; the bar count and the flags pass straight to the shape-driven
        /// accessor.
        /// </summary>
        public static Element SetLayoutAsNumberWithSpacing(Element rebar, int numberOfBarPositions, double spacing, bool barsOnNormalSide = true, bool includeFirstBar = true, bool includeLastBar = true)
        {
            Protection.CheckVersion();

            if (rebar == null) return null;
            spacing = ConvertUserUnits(spacing);

            // A direct cast, so an element that is not a Revit Rebar throws InvalidCastException
            // before any transaction starts.
            var internalRebar = (Autodesk.Revit.DB.Structure.Rebar)rebar.InternalElement;
            Revit.Transaction.Transaction.Start(internalRebar);
            internalRebar.GetShapeDrivenAccessor().SetLayoutAsNumberWithSpacing(numberOfBarPositions, spacing, barsOnNormalSide, includeFirstBar, includeLastBar);
            Revit.Transaction.Transaction.End(internalRebar);
            return rebar;
        }

        public static Element SetLayoutAsFixedNumber(Element rebar, double arrayLength, int numberOfBarPositions = 2, bool barsOnNormalSide = true, bool includeFirstBar = true, bool includeLastBar = true)
        {
            Protection.CheckVersion();

            if (rebar == null) return null;
            // A non-positive length or fewer than two positions leaves the rebar unchanged and
            // opens no transaction. Conversion only scales by a positive factor, so the check
            // gives the same result before or after it.
            if (arrayLength <= 0 || numberOfBarPositions < 2) return rebar;
            arrayLength = ConvertUserUnits(arrayLength);

            var internalRebar = (Autodesk.Revit.DB.Structure.Rebar)rebar.InternalElement;
            Revit.Transaction.Transaction.Start(internalRebar);
            internalRebar.GetShapeDrivenAccessor().SetLayoutAsFixedNumber(numberOfBarPositions, arrayLength, barsOnNormalSide, includeFirstBar, includeLastBar);
            Revit.Transaction.Transaction.End(internalRebar);
            return rebar;
        }

        /// <summary>
        /// Converts both spacing and arrayLength. Unlike SetLayoutAsFixedNumber, it does not screen
        /// either value before the Revit call.
        /// </summary>
        public static Element SetLayoutAsMaximumSpacing(Element rebar, double spacing, double arrayLength, bool barsOnNormalSide = true, bool includeFirstBar = true, bool includeLastBar = true)
        {
            Protection.CheckVersion();

            if (rebar == null) return null;
            spacing = ConvertUserUnits(spacing);
            arrayLength = ConvertUserUnits(arrayLength);

            var internalRebar = (Autodesk.Revit.DB.Structure.Rebar)rebar.InternalElement;
            Revit.Transaction.Transaction.Start(internalRebar);
            internalRebar.GetShapeDrivenAccessor().SetLayoutAsMaximumSpacing(spacing,arrayLength,barsOnNormalSide, includeFirstBar, includeLastBar);
            Revit.Transaction.Transaction.End(internalRebar);
            return rebar;
        }

        public static Element SetLayoutAsMinimumClearSpacing(Element rebar, double spacing, double arrayLength, bool barsOnNormalSide = true, bool includeFirstBar = true, bool includeLastBar = true)
        {
            Protection.CheckVersion();

            if (rebar == null) return null;
            spacing = ConvertUserUnits(spacing);
            arrayLength = ConvertUserUnits(arrayLength);

            var internalRebar = (Autodesk.Revit.DB.Structure.Rebar)rebar.InternalElement;
            Revit.Transaction.Transaction.Start(internalRebar);
            internalRebar.GetShapeDrivenAccessor().SetLayoutAsMinimumClearSpacing(spacing, arrayLength, barsOnNormalSide, includeFirstBar, includeLastBar);
            Revit.Transaction.Transaction.End(internalRebar);
            return rebar;
        }

        /// <summary>
        /// Needs no unit conversion, since only the layout rule changes.
        /// </summary>
        public static Element SetLayoutAsSingle(Element rebar)
        {
            Protection.CheckVersion();

            if (rebar == null) return null;
            var internalRebar = (Autodesk.Revit.DB.Structure.Rebar)rebar.InternalElement;
            Revit.Transaction.Transaction.Start(internalRebar);
            internalRebar.GetShapeDrivenAccessor().SetLayoutAsSingle();
            Revit.Transaction.Transaction.End(internalRebar);
            return rebar;
        }

        /// <summary>
        /// True selects VaryingLength, and false, the default, selects UniformSpacing.
        /// </summary>
        public static Element SetDistributionType(Element rebar, bool distributionType = false)
        {
            Protection.CheckVersion();

            if (rebar == null) return null;
            var TempInternalRebar = (Autodesk.Revit.DB.Structure.Rebar)rebar.InternalElement;
            var TempDistributionType = (distributionType) ? DistributionType.VaryingLength : DistributionType.UniformSpacing;
            Revit.Transaction.Transaction.Start(TempInternalRebar);
            TempInternalRebar.DistributionType = TempDistributionType;
            Revit.Transaction.Transaction.End(TempInternalRebar);
            return rebar;
        }
        /// <summary>
        /// Metric documents treat the value as millimetres and imperial ones as inches. For
        /// example, 200 mm becomes 0.6562 ft and 12 in becomes 1 ft. Any other unit system name
        /// returns the value unchanged.
        /// </summary>
        private static double ConvertUserUnits(double value)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            // Matches on the enum's name, lower-cased, rather than on the enum value.
            var convert = doc.DisplayUnitSystem.ToString();
            if (convert.ToLower() == "metric")
            {
                value = UnitUtils.Convert(value, UnitTypeId.Millimeters, UnitTypeId.Feet);
            }
            else if (convert.ToLower() == "imperial")
            {
                value = UnitUtils.Convert(value, UnitTypeId.Inches, UnitTypeId.Feet);
            }
            return value;
        }
    }
}
