using Revit.Elements;
using Dynamo.Graph.Nodes;
using DynamoServices;
using System;
using Revit.Elements.Views;
using Autodesk.DesignScript.Runtime;
using Revit.GeometryConversion;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace StructuralDesign.Model.RevitFrame
{
    //Set of nodes allowing to manipulate structural families
    public static class RevitFrame
    {


        /// <summary>
        /// Sets or clears the join flag at one end of a framing member and returns the same input
        /// so nodes can be chained; on any caught Revit argument error it logs a warning and
        /// returns null.
        /// </summary>
        public static StructuralFraming DisallowJoinAtEnd(StructuralFraming structuralFraming, int end, bool allow = false)
        {
            //Check your revit API version compatibility
            Protect.CheckVersion();
            // Only the three Revit argument exceptions are caught; any other exception propagates
            // to Dynamo. The transaction started below is ended in every case.
            try
            {
                //Convert dynamo element to Revit family instance element type
                Autodesk.Revit.DB.FamilyInstance inputElement = structuralFraming.InternalElement as Autodesk.Revit.DB.FamilyInstance;

                //Revit element modification start
                Revit.Transaction.Transaction.Start(inputElement);

                //Node main instructions
                
                if (allow == false)
                {
                    // The default allow = false disallows the join, so calling the node without
                    // the flag removes joins at that end.
                    StructuralFramingUtils.DisallowJoinAtEnd(inputElement, end);
                }
                else
                {
                    StructuralFramingUtils.AllowJoinAtEnd(inputElement, end);
                }
                
                

                // Returns the input wrapper rather than a new element, since the member is
                // modified in place.
                return structuralFraming;
            }

            catch (Autodesk.Revit.Exceptions.ArgumentNullException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("A non-optional argument was NULL");
                return null;
            }
            catch (Autodesk.Revit.Exceptions.ArgumentOutOfRangeException)
            {
                // Revit reports an end index outside 0 and 1 as out of range, so this branch is
                // reached through the end argument.
                LogWarningMessageEvents.OnLogWarningMessage("end must be 0 or 1.");
                return null;
            }
            catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("The input element is not of a structural framing category.");
                return null;
            }
            finally
            {
                //Revit element modification end
                Revit.Transaction.Transaction.End(structuralFraming);
            }
        }





        /// <summary>
        /// Swaps the start and end of the member in place inside its own transaction and returns
        /// the input wrapper.
        /// </summary>
        public static StructuralFraming FlipEnds(StructuralFraming structuralFraming)
        {
            //Check your revit API version compatibility
            Protect.CheckVersion();
            try
            {
                //Convert dynamo element to Revit family instance element type
                Autodesk.Revit.DB.FamilyInstance inputElement = structuralFraming.InternalElement as Autodesk.Revit.DB.FamilyInstance;

                //Revit element modification start
                Revit.Transaction.Transaction.Start(inputElement);

                //Node main instructions
                StructuralFramingUtils.FlipEnds(inputElement);

                return structuralFraming;
            }

            catch (Autodesk.Revit.Exceptions.ArgumentNullException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("A non-optional argument was NULL");
                return null;
            }
            catch (Autodesk.Revit.Exceptions.ArgumentOutOfRangeException)
            {
                // FlipEnds takes no end index, so this message does not point to a caller input
                // here.
                LogWarningMessageEvents.OnLogWarningMessage("end must be 0 or 1.");
                return null;
            }
            catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("The input element is not of a structural framing category.");
                return null;
            }
            finally
            {
                //Revit element modification end
                Revit.Transaction.Transaction.End(structuralFraming);
            }
        }



        /// <summary>
        /// Read-only query, so no transaction is opened around it.
        /// </summary>
        [Dynamo.Graph.Nodes.NodeCategoryAttribute("Query")]
        public static bool CanFlipEnds(StructuralFraming structuralFraming)
        {
            //Check your revit API version compatibility
            Protect.CheckVersion();
            try
            {
                //Convert dynamo element to Revit family instance element type
                Autodesk.Revit.DB.FamilyInstance inputElement = structuralFraming.InternalElement as Autodesk.Revit.DB.FamilyInstance;

                

                //Node main instructions
                bool boolResult = StructuralFramingUtils.CanFlipEnds(inputElement);

                
                // A non-FamilyInstance input becomes null through the as-cast, is reported as a
                // null argument and yields false.
                return boolResult;
            }

            catch (Autodesk.Revit.Exceptions.ArgumentNullException)
            {
                LogWarningMessageEvents.OnLogWarningMessage("A non-optional argument was NULL");
                return false;
            }

        }

    }
}
