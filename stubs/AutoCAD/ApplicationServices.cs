// Stand-in for AutoCAD's API: Autodesk.AutoCAD.ApplicationServices, the members that XDATAo1 calls, and
// DocumentCollection.Add for the host's side, which opens a drawing.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>
    /// Only ACADVER is known here, while AutoCAD has many system variables.
    /// </summary>
    public static class Application
    {
        private static readonly Dictionary<string, object> _systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "ACADVER", "25.0s (stand-in)" }
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static object GetSystemVariable(string name)
        {
            object value;
            if (_systemVariables.TryGetValue(name, out value))
            {
                return value;
            }
            // Any other name gives an empty string here, where AutoCAD throws for a name it does
            // not know.
            return "";
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    // acmgd's Application: XDATAo1 names it in using aliases only.
    public static class Application
    {
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public class DocumentCollection
    {
        private readonly List<Document> _documents = new List<Document>();

        internal DocumentCollection()
        {
        }

        /// <summary>
        /// No drawing is ever closed here, so this event is never raised.
        /// </summary>
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        public event DocumentCollectionEventHandler DocumentActivated;

        public Document MdiActiveDocument { get; private set; }

        public int Count
        {
            get { return _documents.Count; }
        }

        // For the host's side: opens a new, empty drawing and makes it the active one.
        public Document Add(string name)
        {
            // AutoCAD's Add takes a template file name; here the string only becomes the
            // document's Name, and the activation event fires at once, inside this call.
            Document document = new Document(name);
            _documents.Add(document);
            MdiActiveDocument = document;
            if (DocumentActivated != null)
            {
                DocumentActivated(this, new DocumentCollectionEventArgs(document));
            }
            return document;
        }
    }

    public class DocumentLock : IDisposable
    {
        /// <summary>
        /// Nothing is locked or unlocked here, unlike AutoCAD's document lock.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Document
    {
        // AutoCAD makes one instance of a command's class for each drawing.
        private readonly Dictionary<Type, object> _commandObjects = new Dictionary<Type, object>();

        internal Document(string name)
        {
            Name = name;
            Database = new Database();
            Editor = new Editor(this);
        }

        public event CommandEventHandler CommandWillStart;

        public string Name { get; }

        public Database Database { get; }

        public Editor Editor { get; }

        public TransactionManager TransactionManager
        {
            get { return Database.TransactionManager; }
        }

        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }

        // The command line: runs the [CommandMethod] that the string names; any other command is only echoed.
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // AutoCAD queues the string and runs it later, when it is idle; here the command runs
            // at once, inside this call, and its exception reaches the caller. The three flags are
            // ignored.
            string line = command.TrimStart('.', '_').TrimEnd();
            string name = line.Split(' ')[0];
            if (CommandWillStart != null)
            {
                CommandWillStart(this, new CommandEventArgs(name.ToUpperInvariant()));
            }

            MethodInfo method = FindCommand(name);
            if (method == null)
            {
                Editor.WriteMessage("\nCommand: " + line + "\n");
                return;
            }

            object target = null;
            try
            {
                if (!method.IsStatic && !_commandObjects.TryGetValue(method.DeclaringType, out target))
                {
                    target = Activator.CreateInstance(method.DeclaringType);
                    _commandObjects.Add(method.DeclaringType, target);
                }
                method.Invoke(target, null);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        private static MethodInfo FindCommand(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                    {
                        CommandMethodAttribute attribute = method.GetCustomAttribute<CommandMethodAttribute>();
                        if (attribute != null && attribute.GlobalName.Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                            return method;
                        }
                    }
                }
            }
            return null;
        }
    }
}
