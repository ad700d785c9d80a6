using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using DynamoServices;
using StructuralDesign.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StructuralDesign.Tests
{
    /// <summary>
    /// Opens a stand-in Revit session with the example's sample model for each test and collects
    /// the warnings nodes log while it is open.
    /// </summary>
    public abstract class Session : IDisposable
    {
        protected readonly List<string> Warnings = new List<string>();
        protected Document Doc;
        protected SampleModel Model;

        protected Session() { Open("2020", DisplayUnitSystem.METRIC); LogWarningMessageEvents.LogWarningMessage += Warnings.Add; }

        protected void Open(string version, DisplayUnitSystem units)
        {
            Doc = Host.OpenSession(version, units);
            Model = new SampleModel(Doc);
        }

        public void Dispose() => LogWarningMessageEvents.LogWarningMessage -= Warnings.Add;
    }
}
