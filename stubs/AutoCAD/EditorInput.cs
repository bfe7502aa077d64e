// Stand-in for AutoCAD's API: Autodesk.AutoCAD.EditorInput, the members that XDATAo1 calls. There is no
// pointing device here: a selection takes every object of the drawing, and a point or a distance is cancelled.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        None = 5000,
        OK = 5100,
        Cancel = -5002,
        Error = -5001
    }

    public class Editor
    {
        internal Editor(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public Matrix3d CurrentUserCoordinateSystem
        {
            // This is always the world system here, whatever the drawing sets as its UCS.
            get { return Matrix3d.Identity; }
        }

        public void WriteMessage(string message)
        {
            // Text goes to the console here, not to AutoCAD's command line.
            Console.Write(message);
        }

        public PromptSelectionResult SelectAll()
        {
            return Select(false);
        }

        public PromptSelectionResult GetSelection()
        {
            return Select(false);
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            // SinglePickInSpace is ignored here.
            return Select(options.SingleOnly);
        }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            WriteMessage(options.Message);
            return new PromptPointResult();
        }

        public PromptDoubleResult GetDistance(string message)
        {
            WriteMessage(message);
            return new PromptDoubleResult();
        }

        private PromptSelectionResult Select(bool singleOnly)
        {
            List<SelectedObject> objects = new List<SelectedObject>();
            foreach (ObjectId id in Document.Database.EntityIds())
            {
                objects.Add(new SelectedObject(id));
                if (singleOnly)
                {
                    break;
                }
            }
            if (objects.Count == 0)
            {
                return new PromptSelectionResult(PromptStatus.Error, null);
            }
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(objects));
        }
    }

    public class PromptSelectionOptions
    {
        public bool SingleOnly { get; set; }

        public bool SinglePickInSpace { get; set; }
    }

    public class PromptPointOptions
    {
        public PromptPointOptions(string message)
        {
            Message = message;
        }

        internal string Message { get; }

        public bool AllowArbitraryInput { get; set; }

        public bool AllowNone { get; set; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id)
        {
            ObjectId = id;
        }

        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable
    {
        private readonly List<SelectedObject> _objects;

        internal SelectionSet(List<SelectedObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }

        public SelectionSet Value { get; }
    }

    public class PromptPointResult
    {
        public PromptStatus Status
        {
            get { return PromptStatus.Cancel; }
        }

        public Point3d Value
        {
            get { return Point3d.Origin; }
        }
    }

    public class PromptDoubleResult
    {
        public PromptStatus Status
        {
            get { return PromptStatus.Cancel; }
        }

        public double Value
        {
            get { return 0; }
        }
    }
}
