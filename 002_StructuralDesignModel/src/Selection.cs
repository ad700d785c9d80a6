/*
 * Gathers Revit elements and faces for Dynamo, either from the current selection of the active
 * document or by prompting the user to pick in the model, and wraps each Revit element for Dynamo.
 * The public nodes first check the Revit version through Protect. A false refresh skips both
 * reading and prompting, so those nodes return an empty list, or null for the rectangle pick.
 * Category-restricted picking stores the categories in a static property of a filter class before
 * calling PickObjects, so that state is shared and the last assignment wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RevitServices;
using RevitServices.Persistence;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using UnitUtils = Autodesk.Revit.DB.UnitUtils;
using ForgeTypeId = Autodesk.Revit.DB.ForgeTypeId;
using Surface = Autodesk.DesignScript.Geometry.Surface;

using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI;

using StructuralDesign.Model;

using Autodesk.DesignScript.Geometry;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Revit.GeometryConversion;

namespace StructuralDesign.Model
{
    public static class Selection
    {
        /// <summary>
        /// Reads the selection of the active UI document on each call, so a document must be open
        /// in the Revit UI.
        /// </summary>
        private static Autodesk.Revit.UI.Selection.Selection GetSelection()
        {
            UIApplication revitUIApp = DocumentManager.Instance.CurrentUIApplication;            
            UIDocument revitUIDoc = revitUIApp.ActiveUIDocument;
            Autodesk.Revit.UI.Selection.Selection currentSelection = revitUIDoc.Selection;
            return currentSelection;

        }
        /// <summary>
        /// Produces one Dynamo wrapper per Revit element, keeping the input order.
        /// </summary>
        private static IList<Revit.Elements.Element> WrappingElements(IList<Autodesk.Revit.DB.Element> revitElements)
        {

            IList<Revit.Elements.Element> dsTypes = new List<Revit.Elements.Element>();
            foreach (Autodesk.Revit.DB.Element revitElement in revitElements)
            {
                dsTypes.Add(revitElement.ToDSType(true));
            }
            return dsTypes;

        }
        /// <summary>
        /// Matching is by category name only, so an empty category list lets no element through.
        /// </summary>
        private static bool FilterElementByCategory (Revit.Elements.Element element, IList<Revit.Elements.Category> categories)
        {
            IList<string> names = new List<string>();
            foreach (Revit.Elements.Category category in categories)
            {
                names.Add(category.Name);
            }
            if (names.Contains(element.GetCategory.Name)) { return true; }
            else { return false; }
        }

        [NodeCategory("Query")]
        public static IList<Revit.Elements.Element> ActiveSelection(bool refresh = true)
        {
            Protect.CheckVersion();
            IList<Revit.Elements.Element> elements = new List<Revit.Elements.Element>();
            if (refresh)
            {
                Document doc = DocumentManager.Instance.CurrentDBDocument;                
                ICollection<ElementId> elementsIds = GetSelection().GetElementIds();
                IList<Autodesk.Revit.DB.Element> revitElements = new List<Autodesk.Revit.DB.Element>();
                // Selected ids are resolved to elements in the order the selection returns them.
                foreach (ElementId elementId in elementsIds) { revitElements.Add(doc.GetElement(elementId)); }            
                 elements = WrappingElements(revitElements);
            }
            return elements;
        }

        [NodeCategory("Query")]
        public static IList<Revit.Elements.Element> ActiveSelectionOfCategory(IList<Revit.Elements.Category> category, bool refresh = true)
        {
            Protect.CheckVersion();
            // Filtering keeps the selection order and drops elements whose category name is not in
            // the given list.
            IList<Revit.Elements.Element> selectedElements = ActiveSelection(refresh);
            IList<Revit.Elements.Element> elements = new List<Revit.Elements.Element>();

            foreach (Revit.Elements.Element selectedElement in selectedElements)
            {
                if (FilterElementByCategory(selectedElement, category)) 
                {
                    elements.Add(selectedElement);
                            }
            }
            return elements;
        }


        public static IList<Revit.Elements.Element> PickElementsByRectangle(bool refresh= true)
        {
            Protect.CheckVersion();
            // Unlike the other pick nodes, a false refresh here gives null rather than an empty
            // list.
            if (refresh) return WrappingElements(GetSelection().PickElementsByRectangle());
            else return null;
        }

        public static IList<Revit.Elements.Element> PickElements (string statusPrompt = "Click to select multiple elements, TAB for alternates, ESC quit.", bool refresh = true)
        {
            Protect.CheckVersion();
            Document doc = DocumentManager.Instance.CurrentDBDocument;            
            IList<Revit.Elements.Element> elements = new List<Revit.Elements.Element>();           
            

            if (refresh) 
            {
            // The user picks whole elements until finishing the pick; each reference is then
            // resolved to its element and wrapped.
            IList<Autodesk.Revit.DB.Reference> references = GetSelection().PickObjects(ObjectType.Element, statusPrompt);
                
                foreach (Autodesk.Revit.DB.Reference reference in references)
                {
                    elements.Add(doc.GetElement(reference).ToDSType(true));
                }
            }
            return elements;
        }


        /// <summary>
        /// Returns faces taken from each picked element's own solid geometry rather than the picked
        /// face object. For each reference it reads the referenced face and its normal at UV (0,0),
        /// then scans every solid of the element, with family instances opened to their instance
        /// geometry, for faces whose area is exactly equal and whose normal at (0,0) is almost
        /// equal. Any face meeting both tests is added, so one pick can yield several faces or
        /// none.
        /// </summary>
        public static IList<Autodesk.Revit.DB.Face> PickFaces(string statusPrompt = "Click to select multiple faces, TAB for alternates, ESC quit.", bool refresh = true)
        {
            Protect.CheckVersion();
            Document doc = DocumentManager.Instance.CurrentDBDocument;            
            IList<Autodesk.Revit.DB.Face> faces = new List<Autodesk.Revit.DB.Face>();


            if (refresh)
            {
                IList<Autodesk.Revit.DB.Reference> references = GetSelection().PickObjects(ObjectType.Face, statusPrompt);

                Autodesk.Revit.DB.Face selectedFace;

                foreach (Autodesk.Revit.DB.Reference reference in references)
                {
                    // ComputeReferences is set so the faces read from the element geometry carry
                    // references.
                    Options options = new Options() { ComputeReferences = true };
                    GeometryObject geomObj = doc.GetElement(reference).GetGeometryObjectFromReference(reference);

                    Autodesk.Revit.DB.Face refFace = geomObj as Autodesk.Revit.DB.Face;
                    XYZ refNormal = refFace.ComputeNormal(new Autodesk.Revit.DB.UV());
                    // Only solids are searched; other geometry objects, such as curves, are passed
                    // over.
                    GeometryElement geomElem = doc.GetElement(reference).get_Geometry(options);
                    // A family instance's solids come wrapped in a geometry instance, which is opened here.
                    foreach (GeometryObject geomObject in geomElem.SelectMany(o => o is GeometryInstance gi ? gi.GetInstanceGeometry() : (IEnumerable<GeometryObject>)new[] { o }))
                    {
                        Autodesk.Revit.DB.Solid geomSolid = geomObject as Autodesk.Revit.DB.Solid;
                        if (null != geomSolid)
                        {
                            foreach (Autodesk.Revit.DB.Face face in geomSolid.Faces)
                            {
                                selectedFace = face;
                                // Areas are compared with exact equality, while normals use the
                                // API's tolerance comparison.
                                if ((selectedFace.Area == refFace.Area) && (selectedFace.ComputeNormal(new Autodesk.Revit.DB.UV()).IsAlmostEqualTo(refNormal)))
                                {
                                    faces.Add(selectedFace);
                                }
                            }
                        }
                    }


                }                
                }
            return faces;
        }


        public static IList<Revit.Elements.Element> PickObjects(int objectType = 1, string statusPrompt = "Click to select multiple elements, TAB for alternates, ESC quit.", bool refresh = true)
        {
            Protect.CheckVersion();
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            // The integer is cast straight to ObjectType, so it must match one of that enum's
            // values.
            ObjectType o = (ObjectType)objectType;
            List<Revit.Elements.Element> eleList = new List<Revit.Elements.Element>();
            if (refresh)
            {
                IList<Autodesk.Revit.DB.Reference> refList = GetSelection().PickObjects(o, statusPrompt);
                foreach (Autodesk.Revit.DB.Reference refer in refList)
                {
                    // Each reference is resolved to its owning element, so several picks on one
                    // element give repeated entries.
                    eleList.Add(doc.GetElement(refer).ToDSType(true));
                }
            }
            return eleList;
        }


        /// <summary>
        /// Single-category variant: it sets the static filter category, shows a dialog naming the
        /// object type before the prompt, and then picks with that filter.
        /// </summary>
        private static IList<Revit.Elements.Element> PickObjectsOfCategory(Revit.Elements.Category category, int objectType = 1, string statusPrompt = "Click to select multiple elements, TAB for alternates, ESC quit.", bool refresh = true)
        {
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            ObjectType o = (ObjectType)objectType;
            IList<Revit.Elements.Element> eleList = new List<Revit.Elements.Element>();
            CategorySelectionFilter.Category = category;
            ISelectionFilter s = new CategorySelectionFilter();
            TaskDialog.Show("Dynamo", o.ToString());
            if (refresh)
            {                
                IList<Autodesk.Revit.DB.Reference> refList = GetSelection().PickObjects(o, s, statusPrompt);
                foreach (Autodesk.Revit.DB.Reference refer in refList)
                {
                    eleList.Add(doc.GetElement(refer).ToDSType(true));
                }
            }
            return eleList;
        }

        public static IList<Revit.Elements.Element> PickObjectsOfCategory(IList<Revit.Elements.Category> category, int objectType = 1, string statusPrompt = "Click to select multiple elements, TAB for alternates, ESC quit.", bool preselection = false, bool refresh = true)
        {

            Protect.CheckVersion();
            Document doc = DocumentManager.Instance.CurrentDBDocument;            
            ObjectType o = (ObjectType)objectType;
            List<Revit.Elements.Element> eleList = new List<Revit.Elements.Element>();
 
            // Assigning the static list before creating the filter is required, because the filter
            // reads it whenever Revit tests an element during the pick.
            CategoriesSelectionFilter.Categories = category;
            ISelectionFilter s = new CategoriesSelectionFilter();
            
            // The current selection is read before the prompt, since the pick itself can change
            // it; with refresh false this is empty.
            IList<Revit.Elements.Element> presel = ActiveSelectionOfCategory(category, refresh);


            if (refresh)
            {
                IList<Autodesk.Revit.DB.Reference> refList = GetSelection().PickObjects(o, s, statusPrompt);
                foreach (Autodesk.Revit.DB.Reference refer in refList)
                {
                    eleList.Add(doc.GetElement(refer).ToDSType(true));
                }

                // Preselected elements are appended after the picked ones only when asked, and an
                // element both preselected and picked appears twice.
                if (preselection) eleList.AddRange(presel);
            }
            return eleList;
        }

        private static IList<Surface> GetSurfaceFromFace(Autodesk.Revit.DB.Face face)
        {
            IList<Surface> srf = new List<Surface>();
            // Every surface converted from the face is copied into a new list.
            foreach(Surface s in face.ToProtoType(true)) srf.Add(s);
            return srf;
        }
        private static IList<string> RevitInfo()
        {
            UIApplication revitUIApp = DocumentManager.Instance.CurrentUIApplication;


            // Collects the version number, build, version name and user name of the running Revit,
            // in that order.
            IList<string> revitInfo = new List<string>() {
            revitUIApp.Application.VersionNumber,
            revitUIApp.Application.VersionBuild,
            revitUIApp.Application.VersionName,
            revitUIApp.Application.Username
            };
            return revitInfo;
        }
    }
}
