// Stand-in for AutoCAD's API: Autodesk.AutoCAD.Colors, the members that XDATAo1 calls.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByAci = 195
    }

    public class Color
    {
        private readonly ColorMethod _method;
        private readonly short _index;

        /// <summary>
        /// Internal here; AutoCAD makes a Color through Color.FromColorIndex and similar factories.
        /// </summary>
        internal Color(ColorMethod method, short index)
        {
            _method = method;
            _index = index;
        }

        public bool IsByAci
        {
            get { return _method == ColorMethod.ByAci; }
        }

        public short ColorIndex
        {
            get { return _index; }
        }
    }

    public struct Transparency
    {
        private readonly byte _alpha;

        public Transparency(byte alpha)
        {
            _alpha = alpha;
        }
    }
}
