// Stand-in for Dynamo's runtime attributes (Autodesk.DesignScript.Runtime, Dynamo.Graph.Nodes), its
// warning log (DynamoServices), DSCore.List.Flatten and its Revit services (RevitServices), written
// for this project's callers. It is not Dynamo's code.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.DesignScript.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MultiReturnAttribute : Attribute
    {
        public MultiReturnAttribute(params string[] keys) { Keys = keys; }
        public string[] Keys { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class DefaultArgumentAttribute : Attribute
    {
        public DefaultArgumentAttribute(string expression) { Expression = expression; }
        public string Expression { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class IsVisibleInDynamoLibraryAttribute : Attribute
    {
        public IsVisibleInDynamoLibraryAttribute(bool visible) { Visible = visible; }
        public bool Visible { get; }
    }
}

namespace Dynamo.Graph.Nodes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class NodeCategoryAttribute : Attribute
    {
        public NodeCategoryAttribute(string category) { Category = category; }
        public string Category { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class AlsoKnownAsAttribute : Attribute
    {
        public AlsoKnownAsAttribute(params string[] names) { Names = names; }
        public string[] Names { get; }
    }
}

namespace DynamoServices
{
    public static class LogWarningMessageEvents
    {
        /// <summary>Raised for each warning a node logs; the host listens to show it.</summary>
        public static event Action<string> LogWarningMessage;

        public static void OnLogWarningMessage(string message)
        {
            try { LogWarningMessage?.Invoke(message); }
            catch (Exception) { }
        }
    }
}

namespace DSCore
{
    public static class List
    {
        /// <summary>Flattens nested lists by the given number of levels, depth first; -1 flattens completely.</summary>
        public static IList Flatten(IList list, int amount)
        {
            var result = new ArrayList();
            foreach (object item in list)
            {
                if (item is IList inner && amount != 0) result.AddRange(Flatten(inner, amount - 1));
                else result.Add(item);
            }
            return result;
        }
    }
}

namespace RevitServices.Persistence
{
    public class DocumentManager
    {
        public static DocumentManager Instance { get; } = new DocumentManager();

        /// <summary>Set by the host when it opens a session.</summary>
        public UIApplication CurrentUIApplication { get; set; }

        public Document CurrentDBDocument => CurrentUIApplication?.ActiveUIDocument?.Document;
    }
}

namespace RevitServices.Transactions
{
    /// <summary>Opens one transaction on the current document and lets nodes join it.</summary>
    public class TransactionManager
    {
        private Document document;

        public static TransactionManager Instance { get; } = new TransactionManager();

        public void EnsureInTransaction(Document doc)
        {
            if (document == doc && doc.IsModifiable) return;
            document = doc;
            doc.IsModifiable = true;
        }

        public void TransactionTaskDone() { }

        public void ForceCloseTransaction()
        {
            if (document != null) document.IsModifiable = false;
            document = null;
        }
    }
}
