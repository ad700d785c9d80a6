// Stand-in for the Revit application and UI API (Autodesk.Revit.ApplicationServices, Autodesk.Revit.UI,
// Autodesk.Revit.UI.Selection, Autodesk.Revit.Exceptions), written for this project's callers. It is
// not Revit's code: a session reports the version it was opened with, and the user's picks are
// queued by the host before a node runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        /// <summary>Host-side: a session of the given Revit version, e.g. "2020".</summary>
        public Application(string versionNumber) { VersionNumber = versionNumber; }

        public string VersionNumber { get; }
        public string VersionBuild => VersionNumber + ".0.0";
        public string VersionName => "Autodesk Revit " + VersionNumber;
        public string Username => Environment.UserName;
    }
}

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        /// <summary>Host-side: a session with the given application and open document.</summary>
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application, Document document)
        {
            Application = application;
            ActiveUIDocument = new UIDocument(document);
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; }
    }

    public class UIDocument
    {
        internal UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document);
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }
    }

    public static class TaskDialog
    {
        public static void Show(string title, string mainInstruction) => Console.WriteLine($"{title}: {mainInstruction}");
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing = 0, Element = 1, PointOnElement = 2, Edge = 3, Face = 4 }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private readonly Document document;
        private readonly Queue<IList<Reference>> picks = new Queue<IList<Reference>>();
        private ICollection<ElementId> selected = new List<ElementId>();

        internal Selection(Document document) { this.document = document; }

        /// <summary>The selected elements still in the document.</summary>
        public ICollection<ElementId> GetElementIds() => selected.Where(id => document.GetElement(id) != null).ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) { selected = elementIds.ToList(); }

        /// <summary>Host-side: what the user will pick at the next prompt.</summary>
        public void QueuePicks(params Reference[] references) { picks.Enqueue(references); }

        public IList<Element> PickElementsByRectangle() => NextPick().Select(r => document.GetElement(r)).ToList();

        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => NextPick().ToList();

        /// <summary>Only the picks the filter allows come back: whole elements by AllowElement, faces by AllowReference.</summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) =>
            NextPick().Where(r => r.GeometryObject == null
                ? selectionFilter.AllowElement(document.GetElement(r))
                : selectionFilter.AllowReference(r, null)).ToList();

        /// <summary>A prompt with nothing queued is the user pressing ESC.</summary>
        private IList<Reference> NextPick()
        {
            if (picks.Count == 0) throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
            return picks.Dequeue();
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.Exception
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class ArgumentNullException : ApplicationException
    {
        public ArgumentNullException(string message) : base(message) { }
    }

    public class ArgumentOutOfRangeException : ApplicationException
    {
        public ArgumentOutOfRangeException(string message) : base(message) { }
    }

    public class ArgumentsInconsistentException : ApplicationException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }

    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message) { }
    }

    public class ModificationOutsideTransactionException : ApplicationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }
}
