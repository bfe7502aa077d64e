namespace TorviRo.XDATAo1
{
    // In the order of XdataView.SetTypes: the index of its type list is cast to it.
    public enum DataTypes
    {
        /// <summary>
        /// Reordering or inserting members shifts every index cast from the type list.
        /// </summary>
        Point3d,
        DIR,
        DISP,
        DIST,
        Handle,
        Int,
        LAyer,
        LOng,
        Pos,
        Real,
        SCale,
        STr
    }
}
