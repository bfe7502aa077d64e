using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using TorviRo;
using TorviRo.XDATAo1;
using Xunit;

namespace XDATAo1.Tests
{
    // The rows that the INDEX and MODIFY tabs list, read as XdataView reads them from the drawing.
    public class GetUserXDataTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from its own empty
        /// Database.
        /// </summary>
        private readonly Database _db = new Database();

        /// <summary>
        /// With no values the entity gets no XDATA and its XData reads null. The object is returned
        /// through GetObject, as a transaction read gives it.
        /// </summary>
        private DBObject AddEntity(params TypedValue[] xdata)
        {
            Entity entity = new Entity();
            using (Transaction tr = _db.TransactionManager.StartTransaction())
            {
                tr.AddNewlyCreatedDBObject(entity, true);
                if (xdata.Length > 0)
                {
                    entity.XData = new ResultBuffer(xdata);
                }
                tr.Commit();
                return tr.GetObject(entity.ObjectId, OpenMode.ForRead);
            }
        }

        /// <summary>
        /// Read passes its own references on, so the assertions on the callers' lists rely on
        /// GetUserXData adding to the lists it is given.
        /// </summary>
        private static XDATAEnity Read(DBObject obj, HashSet<string> appnames, List<UserProp> rows)
        {
            XDATAEnity xde = new XDATAEnity();
            Assert.True(TorviRoGV.GetUserXData(obj, ref xde, ref appnames, ref rows));
            return xde;
        }

        [Fact]
        public void ListsEveryGroupCodeOfTwoApplicationsAsRowsOfTheirApplication()
        {
            // Twelve group codes map to types: 1000 STr, 1003 LAyer, 1005 Handle, 1010 Point3d,
            // 1011 Pos, 1012 DISP, 1013 DIR, 1040 Real, 1041 DIST, 1042 SCale, 1070 Int, 1071
            // LOng. The 1001 names and 1002 braces make no row, so 17 values give 13 rows.
            DBObject obj = AddEntity(
                new TypedValue(1001, "PIPING"),
                new TypedValue(1000, "Tag=P-101"),
                new TypedValue(1002, "{"),
                new TypedValue(1003, "0"),
                new TypedValue(1005, "2A"),
                new TypedValue(1010, new Point3d(1, 2, 3)),
                new TypedValue(1011, new Point3d(4, 5, 6)),
                new TypedValue(1012, new Point3d(7, 8, 9)),
                new TypedValue(1013, new Point3d(0, 0, 1)),
                new TypedValue(1002, "}"),
                new TypedValue(1001, "SURVEY"),
                new TypedValue(1040, 2.5),
                new TypedValue(1041, 12.5),
                new TypedValue(1042, 0.5),
                new TypedValue(1070, (short)7),
                new TypedValue(1071, 70000),
                new TypedValue(1000, "checked"));
            HashSet<string> appnames = new HashSet<string>();
            List<UserProp> rows = new List<UserProp>();

            XDATAEnity xde = Read(obj, appnames, rows);
            List<XDATAEnity> apps = new List<XDATAEnity>();
            TorviRoGV.GetAllXDATAApps(appnames, xde, ref apps);

            string[][] expected =
            {
                new[] { "PIPING", "Tag", "P-101", "STr" },
                new[] { "PIPING", "-", "0", "LAyer" },
                new[] { "PIPING", "-", "2A", "Handle" },
                new[] { "PIPING", "-", "(1,2,3)", "Point3d" },
                new[] { "PIPING", "-", "(4,5,6)", "Pos" },
                new[] { "PIPING", "-", "(7,8,9)", "DISP" },
                new[] { "PIPING", "-", "(0,0,1)", "DIR" },
                new[] { "SURVEY", "-", 2.5.ToString(), "Real" },
                new[] { "SURVEY", "-", 12.5.ToString(), "DIST" },
                new[] { "SURVEY", "-", 0.5.ToString(), "SCale" },
                new[] { "SURVEY", "-", "7", "Int" },
                new[] { "SURVEY", "-", "70000", "LOng" },
                new[] { "SURVEY", "-", "checked", "STr" }
            };
            Assert.Equal(expected.Length, rows.Count);
            // UserProp does not override Equals, so this checks that the very same row objects are
            // in both lists, in the same order.
            Assert.Equal(rows, xde.GridProperties);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], new[] { rows[i].ApplicationName, rows[i].Key, rows[i].Value, rows[i]._Type.ToString() });
                Assert.True(rows[i].ID == obj.ObjectId);
            }

            Assert.Equal(new[] { "PIPING", "SURVEY" }, appnames);
            Assert.Equal(2, apps.Count);
            Assert.Equal("PIPING", apps[0].ApplicationName);
            // The rows split where the application changes: indexes 0 to 6 are PIPING's 7 and
            // indexes 7 to 12 are SURVEY's 6, as the same objects.
            Assert.Equal(rows.GetRange(0, 7), apps[0].GridProperties);
            Assert.Equal("SURVEY", apps[1].ApplicationName);
            Assert.Equal(rows.GetRange(7, 6), apps[1].GridProperties);
            Assert.True(apps[1].ID == obj.ObjectId);
        }

        // A row's point is what the MODIFY tab writes back when another row of its application is deleted.
        [Fact]
        public void KeepsThePointOfEachPointRow()
        {
            Point3d[] points = { new Point3d(1, 2, 3), new Point3d(4, 5, 6), new Point3d(7, 8, 9), new Point3d(0, 0, 1) };
            List<UserProp> rows = new List<UserProp>();

            Read(AddEntity(
                new TypedValue(1001, "PIPING"),
                new TypedValue(1010, points[0]),
                new TypedValue(1011, points[1]),
                new TypedValue(1012, points[2]),
                new TypedValue(1013, points[3])), new HashSet<string>(), rows);

            // Row i must hold points[i]: each of 1010 to 1013 keeps its own Point3d.
            Assert.Equal(points, rows.ConvertAll(row => row.PT));
        }

        // A value may hold "=" itself: the key ends at the first one, so the MODIFY tab writes the row back whole.
        [Fact]
        public void KeepsTheEqualsSignsOfAValue()
        {
            List<UserProp> rows = new List<UserProp>();

            Read(AddEntity(
                new TypedValue(1001, "PIPING"),
                new TypedValue(1000, "Length=L=2*R")), new HashSet<string>(), rows);

            // The first = is at index 6 of Length=L=2*R, so the key is Length and the value L=2*R.
            Assert.Equal(new[] { "Length", "L=2*R" }, new[] { rows[0].Key, rows[0].Value });
        }

        [Fact]
        public void NamesTheEntityByItsClassOrByItsPnPClassName()
        {
            XDATAEnity plain = Read(AddEntity(
                new TypedValue(1001, "PIPING"),
                new TypedValue(1000, "Tag=P-101")), new HashSet<string>(), new List<UserProp>());
            // The pnpclassname string names the entity even as its last value.
            XDATAEnity pump = Read(AddEntity(
                new TypedValue(1001, "PIPING"),
                new TypedValue(1000, "Tag=P-102"),
                new TypedValue(1000, "pnpclassname=Pump")), new HashSet<string>(), new List<UserProp>());

            Assert.Equal("Entity", plain.Name);
            Assert.Equal("Pump", pump.Name);
        }

        [Fact]
        public void AnObjectWithoutXdataAddsNoRowAndNoApplication()
        {
            HashSet<string> appnames = new HashSet<string>();
            List<UserProp> rows = new List<UserProp>();

            // Without XDATA the call still returns true, but the name stays empty, while an entity
            // with XDATA is named even without pnpclassname.
            XDATAEnity xde = Read(AddEntity(), appnames, rows);

            Assert.Empty(rows);
            Assert.Empty(appnames);
            Assert.Empty(xde.GridProperties);
            Assert.Equal("", xde.Name);
        }
    }
}
