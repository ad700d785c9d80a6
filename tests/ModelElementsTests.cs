/*
 * Runs the model element nodes against the session's test document. The nodes covered are copying
 * and deleting elements, turning Revit faces into Dynamo surfaces, reading view types and
 * parameter names, the selection and pick nodes, and the structural framing end nodes. Each test
 * works on the Model elements, Doc and Warnings inherited from Session. The pick tests queue
 * references on the UI selection before calling the node that consumes them, so the queue has to
 * be filled first. A refused input is checked as a null result plus a message in Warnings; the one
 * exception is a prompt with nothing queued, which throws.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB.Structure;
using Revit.Elements;
using RevitServices.Persistence;
using StructuralDesign.Model.RevitFrame;
using Xunit;
using DB = Autodesk.Revit.DB;
using Geometry = StructuralDesign.Model.Geometry;
using Selection = StructuralDesign.Model.Selection;

namespace StructuralDesign.Tests
{
    public class ModelElementsTests : Session
    {
        /// <summary>
        /// The active UI document's selection serves two roles: SetElementIds presets what is
        /// already selected, and QueuePicks lines up the answers the next pick prompt will get.
        /// </summary>
        private static Autodesk.Revit.UI.Selection.Selection Ui => DocumentManager.Instance.CurrentUIApplication.ActiveUIDocument.Selection;

        /// <summary>
        /// Builds a fresh one-item category list on every access, so a node that changes the list
        /// cannot affect a later test.
        /// </summary>
        private static IList<Category> Framing => new List<Category> { Category.ByName("Structural Framing") };

        /// <summary>
        /// Without a face the reference picks the whole element; with a face it picks that face of
        /// the element, which the face and category filters below tell apart.
        /// </summary>
        private static DB.Reference Ref(DB.Element element, DB.GeometryObject face = null) => new DB.Reference(element, face);

        /// <summary>
        /// Takes the first object of the element's geometry under default options and casts it to a
        /// Solid, so it throws if that first object is anything else. The indices used below (1 to
        /// 4) select faces from this solid's face list.
        /// </summary>
        private static IList<DB.Face> Faces(DB.Element element) => ((DB.Solid)element.get_Geometry(new DB.Options()).First()).Faces;

        /// <summary>
        /// Unwraps Dynamo elements into their Revit elements so node results can be compared
        /// directly with the Model elements.
        /// </summary>
        private static IEnumerable<DB.Element> Of(IEnumerable<Element> elements) => elements.Select(e => e.InternalElement);

        [Fact]
        public void CopyElementMovesTheWallAndItsInsertsByMillimetresAndDeleteElementRemovesThem()
        {
            // Copying the wall also copies its inserts, giving three results. The first result is
            // the wall, located by a curve; the second is an insert located by a point.
            var copies = Geometry.CopyElement(Model.Wall.ToDSType(true), Vector.ByCoordinates(0, 1000, 0)).ToList();
            Assert.Equal(3, copies.Count);
            // The 1000 offset reaches both copies as Y 1000, so the vector is read in millimetres
            // in this metric document.
            Assert.Equal(1000, ((Curve)copies[0].GetLocation()).StartPoint.Y, 6);
            Assert.Equal(1000, ((Point)copies[1].GetLocation()).Y, 6);
            // The copied insert is hosted by the copied wall, not by the original.
            Assert.Same(copies[0].InternalElement, ((DB.FamilyInstance)copies[1].InternalElement).Host);

            // The copies are selected first so the empty ActiveSelection below shows that deletion
            // also clears them from the selection.
            Ui.SetElementIds(copies.Select(c => c.InternalElement.Id).ToList());
            // Only the copied wall is passed, yet the next check finds all three copies gone, so
            // its inserts are deleted with it.
            Geometry.DeleteElement(copies[0]);
            Assert.All(copies, c => Assert.Null(Doc.GetElement(c.InternalElement.Id)));
            Assert.Empty(Selection.ActiveSelection());
            // Deleting the copies leaves the original window in place.
            Assert.NotNull(Doc.GetElement(Model.Window.Id));
            // The document is still open for changes here; the frame node tests below check for
            // the opposite.
            Assert.True(Doc.IsModifiable);
        }

        [Fact]
        public void CopyElementReadsInchesInAnImperialDocument()
        {
            // Reopens the session on an imperial document, so the vector's 12 is taken as inches:
            // one foot, checked as a start X of 1.
            Open("2020", DB.DisplayUnitSystem.IMPERIAL);
            var copy = Geometry.CopyElement(Model.Beam.ToDSType(true), Vector.ByCoordinates(12, 0, 0)).Single();
            Assert.Equal(1, ((Curve)copy.GetLocation()).StartPoint.X, 9);
        }

        [Fact]
        public void SurfacesFromFaceGiveMillimetresAndWallOriginLocationTheSide()
        {
            // Faces 2 and 3 of the wall's solid are the two opposite sides used as outer and
            // inner.
            var outer = Geometry.SurfacesFromFace(Faces(Model.Wall)[2]);
            var inner = Geometry.SurfacesFromFace(Faces(Model.Wall)[3]);
            // The face becomes exactly one surface, whose area is checked in square millimetres
            // (6096 by 3048).
            Assert.Equal(6096 * 3048, Assert.Single(outer).Area, 3);
            Assert.Equal(-100, outer[0].PerimeterCurves()[0].StartPoint.Y, 6);
            // The two opposite sides give the two answers, "TOP" and "BOTTOM".
            Assert.Equal("TOP", Geometry.WallOriginLocation(outer[0]));
            Assert.Equal("BOTTOM", Geometry.WallOriginLocation(inner[0]));
        }

        [Fact]
        public void WallOriginLocationIsBottomForANegativeXOrAnXThatRoundsToZero()
        {
            // Face 4 gives "BOTTOM" for a normal with a negative X.
            Assert.Equal("BOTTOM", Geometry.WallOriginLocation(Geometry.SurfacesFromFace(Faces(Model.Wall)[4])[0]));
            // The face spans (-1, 0.004, 0) and Z, so its normal is about (0.004, 1, 0) up to
            // sign. That X of 0.004 rounds to zero, which also yields "BOTTOM".
            var tilted = new DB.PlanarFace(new DB.XYZ(0, 0, 0), new DB.XYZ(-1, 0.004, 0), new DB.XYZ(-1, 0.004, 1), new DB.XYZ(0, 0, 1));
            Assert.Equal("BOTTOM", Geometry.WallOriginLocation(Geometry.SurfacesFromFace(tilted)[0]));
        }

        [Fact]
        public void ViewTypeAndParametersReadTheElement()
        {
            // ViewType returns the Revit view type's name as a string, such as "ThreeD" or
            // "FloorPlan".
            Assert.Equal("ThreeD", Geometry.ViewType((Revit.Elements.Views.View)Model.View3D.ToDSType(true)));
            Assert.Equal("FloorPlan", Geometry.ViewType((Revit.Elements.Views.View)Model.Plan.ToDSType(true)));
            // Assert.Equal on sequences is ordered, so Parameters must list the steel beam's
            // parameter names in exactly this order.
            Assert.Equal(new[] { "Cut Length", "Length", "Cross-Section Rotation", "Structural Material", "Structural" },
                Geometry.Parameters(Model.SteelBeam.ToDSType(true)));
        }

        [Fact]
        public void SelectionNodesReturnTheSelectionAndThePicks()
        {
            Ui.SetElementIds(new List<DB.ElementId> { Model.Beam.Id, Model.Wall.Id });
            // ActiveSelection keeps the order in which the ids were set.
            Assert.Equal(new DB.Element[] { Model.Beam, Model.Wall }, Of(Selection.ActiveSelection()));
            // The category filter keeps the framing beam and drops the wall.
            Assert.Equal(new DB.Element[] { Model.Beam }, Of(Selection.ActiveSelectionOfCategory(Framing)));

            // One rectangle pick consumes both queued references.
            Ui.QueuePicks(Ref(Model.Wall), Ref(Model.Floor));
            Assert.Equal(new DB.Element[] { Model.Wall, Model.Floor }, Of(Selection.PickElementsByRectangle()));
            Ui.QueuePicks(Ref(Model.Door));
            Assert.Equal(new DB.Element[] { Model.Door }, Of(Selection.PickElements()));
            Ui.QueuePicks(Ref(Model.Window));
            Assert.Equal(new DB.Element[] { Model.Window }, Of(Selection.PickObjects()));
            Ui.QueuePicks(Ref(Model.SteelBeam));
            // With preselection the pick comes first, followed by the beam still selected from
            // above; the preselected wall is dropped by the framing filter.
            Assert.Equal(new DB.Element[] { Model.SteelBeam, Model.Beam }, Of(Selection.PickObjectsOfCategory(Framing, preselection: true)));
        }

        [Fact]
        public void PickFacesReturnsTheSolidFaceWithTheAreaAndNormalOfThePick()
        {
            // Face 1 of the beam's solid is used as its top.
            DB.Face top = Faces(Model.Beam)[1];
            Ui.QueuePicks(Ref(Model.Beam, top));
            // PickFaces returns the very Face object of the solid, not a copy.
            Assert.Same(top, Assert.Single(Selection.PickFaces()));

            // A family instance's solids come inside a geometry instance.
            Model.Beam.Geometry = new DB.GeometryElement(new[] { new DB.GeometryInstance(Model.Beam.Geometry) });
            Ui.QueuePicks(Ref(Model.Beam, top));
            // The same face is still found after the solid has been moved inside the instance.
            Assert.Same(top, Assert.Single(Selection.PickFaces()));
        }

        [Fact]
        public void RevitFrameSetsJoinsAndFlipsTheEndsInItsOwnTransaction()
        {
            // The wrapper is passed to the frame nodes; the Revit beam is checked directly through
            // StructuralFramingUtils.
            var beam = (StructuralFraming)Model.Beam.ToDSType(true);
            // On success the node returns the same wrapper it was given.
            Assert.Same(beam, RevitFrame.DisallowJoinAtEnd(beam, 0));
            Assert.False(StructuralFramingUtils.IsJoinAllowedAtEnd(Model.Beam, 0));
            Assert.True(RevitFrame.CanFlipEnds(beam));
            Assert.Same(beam, RevitFrame.FlipEnds(beam));
            // After the flip the beam's start reads X 6096 mm.
            Assert.Equal(6096, ((Curve)beam.GetLocation()).StartPoint.X, 6);
            // The join disallowed at end 0 is now reported at end 1, so the flip carries the end's
            // join state with it.
            Assert.False(StructuralFramingUtils.IsJoinAllowedAtEnd(Model.Beam, 1));
            // With true as the third argument the call allows the join at that end again, as the
            // next check shows.
            RevitFrame.DisallowJoinAtEnd(beam, 1, true);
            Assert.True(StructuralFramingUtils.IsJoinAllowedAtEnd(Model.Beam, 1));
            // Each frame node runs and closes its own transaction, so nothing stays open
            // afterwards and no warnings are raised.
            Assert.False(Doc.IsModifiable);
            Assert.Empty(Warnings);
        }

        [Fact]
        public void SelectionWithRefreshFalseAsksNothing()
        {
            // A preselected beam and a queued wall pick are both available, yet none of the calls
            // below with refresh false reads either.
            Ui.SetElementIds(new List<DB.ElementId> { Model.Beam.Id });
            Ui.QueuePicks(Ref(Model.Wall));
            Assert.Empty(Selection.ActiveSelection(false));
            Assert.Empty(Selection.ActiveSelectionOfCategory(Framing, false));
            // Unlike the other nodes, the rectangle pick returns null rather than an empty list
            // when not refreshed.
            Assert.Null(Selection.PickElementsByRectangle(false));
            Assert.Empty(Selection.PickElements(refresh: false));
            Assert.Empty(Selection.PickFaces(refresh: false));
            Assert.Empty(Selection.PickObjects(refresh: false));
            Assert.Empty(Selection.PickObjectsOfCategory(Framing, preselection: true, refresh: false));
            // The wall pick queued above is still waiting, which proves that none of the
            // refresh-false calls consumed it.
            Assert.Equal(new DB.Element[] { Model.Wall }, Of(Selection.PickElements()));
        }

        [Fact]
        public void PickObjectsOfCategoryDropsPicksOfOtherCategoriesAndFaces()
        {
            // Three picks are queued: a window (wrong category), the steel beam, and a face of the
            // beam (a face, not an element).
            Ui.QueuePicks(Ref(Model.Window), Ref(Model.SteelBeam), Ref(Model.Beam, Faces(Model.Beam)[1]));
            // Only the steel beam passes both filters.
            Assert.Equal(new DB.Element[] { Model.SteelBeam }, Of(Selection.PickObjectsOfCategory(Framing)));
        }

        [Fact]
        public void APromptWithNoPickIsTheUserPressingEsc()
        {
            // With no queued pick the prompt throws the Revit cancel exception, as if Esc were
            // pressed; the node does not turn this into a warning.
            Assert.Throws<Autodesk.Revit.Exceptions.OperationCanceledException>(() => Selection.PickElements());
        }

        [Fact]
        public void AnEndIndexOfTwoIsReportedAndChangesNothing()
        {
            var beam = (StructuralFraming)Model.Beam.ToDSType(true);
            // An end outside 0 and 1 returns null with one warning and leaves both ends joinable,
            // with no transaction left open.
            Assert.Null(RevitFrame.DisallowJoinAtEnd(beam, 2));
            Assert.Equal(new[] { "end must be 0 or 1." }, Warnings);
            Assert.True(StructuralFramingUtils.IsJoinAllowedAtEnd(Model.Beam, 0) && StructuralFramingUtils.IsJoinAllowedAtEnd(Model.Beam, 1));
            Assert.False(Doc.IsModifiable);
        }

        [Fact]
        public void AColumnIsNotFramingForTheFrameNodes()
        {
            // The instance is added in the column category with a vertical curve. It is still
            // wrapped as StructuralFraming, so only the nodes' own category check can refuse it.
            var column = (StructuralFraming)Doc.Add(new DB.FamilyInstance
            {
                Category = Doc.Settings.Categories[DB.BuiltInCategory.OST_StructuralColumns],
                Location = new DB.LocationCurve(DB.Line.CreateBound(new DB.XYZ(0, 0, 0), new DB.XYZ(0, 0, 10))),
            }).ToDSType(true);
            Assert.Null(RevitFrame.DisallowJoinAtEnd(column, 0));
            Assert.Null(RevitFrame.FlipEnds(column));
            Assert.False(RevitFrame.CanFlipEnds(column));
            // Three calls produce only two copies of this message, so CanFlipEnds returns false
            // without adding it.
            Assert.Equal(2, Warnings.Count(w => w == "The input element is not of a structural framing category."));
            Assert.False(Doc.IsModifiable);
        }
    }
}
