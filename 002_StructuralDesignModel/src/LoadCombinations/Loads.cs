/*
 * Creates the Revit objects that load combinations are built from, namely load cases, load usages,
 * load components and load combinations, and updates an existing combination's components or
 * usages. Load cases or existing combinations feed LoadComponent together with a factor. Lists of
 * components feed LoadCombination or LoadCombinationComponents, and ids from LoadUsage feed
 * LoadCombinationUsage. Every node checks the version first, works inside a Dynamo transaction,
 * and on an exception in its try logs the message and returns null.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using RevitServices.Persistence;
using RevitServices.Transactions;
using Revit.GeometryConversion;
using static Revit.Elements.ElementWrapper;
using DynamoServices;
using Dynamo.Graph.Nodes;
using System.Collections;

namespace StructuralDesign.Model.LoadCombinations
{
    public static class Loads
    {
        [NodeCategory("Create")]
        public static LoadComponent LoadComponent(
            Revit.Elements.Element loadCaseOrCombination,
            double factor
            )
        {
            Protect.CheckVersion();

            try
            {
                Document dbDoc = DocumentManager.Instance.CurrentDBDocument;
                Element loadCaseOrCombinationElem = loadCaseOrCombination == null ? null : loadCaseOrCombination.InternalElement;
                TransactionManager.Instance.EnsureInTransaction(dbDoc);
                // A null input throws at .Id and the node returns null. The factor is passed
                // through as given, so 1.5 stays 1.5 with no range check.
                LoadComponent loadComponent = new LoadComponent(loadCaseOrCombinationElem.Id, factor);
                TransactionManager.Instance.TransactionTaskDone();
                return loadComponent;
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }
        }

        [NodeCategory("Create")]
        public static Revit.Elements.Element LoadCombination(
            string name,
            string type,
            string state,
            List<LoadComponent> components
            )
        {

            Protect.CheckVersion();

            try
            {
                Document dbDoc = DocumentManager.Instance.CurrentDBDocument;
                // A type or state that names no member throws and is logged as a warning.
                LoadCombinationType lCombType = (LoadCombinationType)Enum.Parse(typeof(LoadCombinationType), type);
                LoadCombinationState lCombState = (LoadCombinationState)Enum.Parse(typeof(LoadCombinationState), state);
                TransactionManager.Instance.EnsureInTransaction(dbDoc);
                // The combination is created first and then filled. If SetComponents throws, the
                // empty combination is deleted again and the node returns null.
                LoadCombination loadCombination = Autodesk.Revit.DB.Structure.LoadCombination.Create(dbDoc, name, lCombType, lCombState);
                try { loadCombination.SetComponents(components); }
                catch (Exception) { dbDoc.Delete(loadCombination.Id); throw; }
                TransactionManager.Instance.TransactionTaskDone();
                // The result is wrapped for Dynamo only after SetComponents has succeeded and the
                // transaction task is done.
                return loadCombination.ToDSType(false);
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }
        }

        [NodeCategory("Create")]
        public static Revit.Elements.Element LoadCase(
            string name,
            Revit.Elements.Element nature,
            string loadCaseCategory
            )
        {

            Protect.CheckVersion();

            try
            {
                Document dbDoc = DocumentManager.Instance.CurrentDBDocument;
                // A null nature leaves natureElem null. The node then throws at natureElem.Id
                // after the transaction is opened, and returns null.
                Element natureElem = nature == null ? null : nature.InternalElement;
                // An unknown category string throws and is logged as a warning.
                LoadCaseCategory cat = (LoadCaseCategory)Enum.Parse(typeof(LoadCaseCategory), loadCaseCategory);
                TransactionManager.Instance.EnsureInTransaction(dbDoc);
                LoadCase loadCase = Autodesk.Revit.DB.Structure.LoadCase.Create(dbDoc, name, natureElem.Id, cat);
                TransactionManager.Instance.TransactionTaskDone();
                return loadCase.ToDSType(false);
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }
        }

        [NodeCategory("Create")]
        public static ElementId LoadUsage(string name)
        {
            Protect.CheckVersion();

            try
            {
                Document dbDoc = DocumentManager.Instance.CurrentDBDocument;

                TransactionManager.Instance.EnsureInTransaction(dbDoc);
                // Only the name is supplied, and whatever Create throws for it ends in the
                // logged-warning path.
                LoadUsage loadUsage = Autodesk.Revit.DB.Structure.LoadUsage.Create(dbDoc, name);
                TransactionManager.Instance.TransactionTaskDone();
                // The raw ElementId is returned rather than a wrapped element, because that is the
                // form LoadCombinationUsage takes in its usageIds list.
                return loadUsage.Id;
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }
        }

        public static Revit.Elements.Element LoadCombinationComponents(
            Revit.Elements.Element loadCombination,
            IList<LoadComponent> components
            )
        {
            Protect.CheckVersion();

            try
            {
                Document dbDoc = DocumentManager.Instance.CurrentDBDocument;
                LoadCombination loadComb = loadCombination == null ? null : (LoadCombination)loadCombination.InternalElement;
                TransactionManager.Instance.EnsureInTransaction(dbDoc);
                // SetComponents sets the combination's components from the given list. The input
                // wrapper is then replaced by a fresh wrapper of the same element.
                loadComb.SetComponents(components);
                TransactionManager.Instance.TransactionTaskDone();
                loadCombination = loadComb.ToDSType(false);
                return loadCombination;
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }
        }

        public static Revit.Elements.Element LoadCombinationUsage(
            Revit.Elements.Element loadCombination,
            List<ElementId> usageIds
            )
        {
            Protect.CheckVersion();

            try
            {
                Document dbDoc = DocumentManager.Instance.CurrentDBDocument;
                LoadCombination loadComb = loadCombination == null ? null : (LoadCombination)loadCombination.InternalElement;
                TransactionManager.Instance.EnsureInTransaction(dbDoc);
                // SetUsageIds sets the usages from ElementIds such as those returned by LoadUsage.
                // A null combination or a wrong element type throws before or at this call, and
                // the node returns null.
                loadComb.SetUsageIds(usageIds);
                TransactionManager.Instance.TransactionTaskDone();
                loadCombination = loadComb.ToDSType(false);
                return loadCombination;
            }
            catch (Exception e)
            {
                LogWarningMessageEvents.OnLogWarningMessage(e.Message);
                return null;
            }
        }
    }
}
