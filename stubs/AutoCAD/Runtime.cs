// Stand-in for AutoCAD's API: Autodesk.AutoCAD.Runtime, the members that XDATAo1 calls.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        /// <summary>
        /// Only the global name here; AutoCAD's also takes group and flags.
        /// </summary>
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public class RXClass
    {
        internal RXClass(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
