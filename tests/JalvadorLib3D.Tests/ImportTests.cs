using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using SharpDX;
using Xunit;

namespace JalvadorLib3D.Tests
{
    public class ImportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lib3d-" + Guid.NewGuid().ToString("N"));

        public ImportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        // two triangles of the unit square in the XY plane, sharing the diagonal
        private const string AsciiSquare =
            "solid square\n" +
            "facet normal 0 0 1\n outer loop\n  vertex 0 0 0\n  vertex 1 0 0\n  vertex 1 1 0\n endloop\nendfacet\n" +
            "facet normal 0 0 1\n outer loop\n  vertex 0 0 0\n  vertex 1 1 0\n  vertex 0 1 0\n endloop\nendfacet\n" +
            "endsolid square\n";

        private static Vector3[] Corners(Mesh mesh)
        {
            var faces = mesh.Faces;
            var points = new List<Vector3>();
            for (int i = 0; i < faces.Values.Length; i += faces.ComponentsPerVertex)
                points.Add(mesh.DataSet.VertexPoints[faces.Values[i]]);
            return points.ToArray();
        }

        [Fact]
        public void AsciiStlGivesTheTrianglesAndGroupsEqualCorners()
        {
            var problems = new List<string>();
            var mesh = STLImport.FromSTL(WriteFile("square.stl", AsciiSquare), new STLImport.Options { group_vertices = true }, problems);

            Assert.Equal("square", mesh.Name);
            Assert.Equal(2, mesh.Faces.FaceCount);
            Assert.Equal(4, mesh.DataSet.VertexPoints.Length);
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0),
                                 new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) }, Corners(mesh));
            Assert.Empty(problems);
        }

        [Fact]
        public void BinaryStlFillsMissingNormalsFromTheWinding()
        {
            var path = Path.Combine(_dir, "tri.stl");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(new byte[80]);
                w.Write(1);
                foreach (var f in new float[] { 0, 0, 0, /* corners */ 0, 0, 0, 2, 0, 0, 0, 3, 0 })
                    w.Write(f);
                w.Write((ushort)0);
            }

            var mesh = STLImport.FromSTL(path, null, new List<string>());

            Assert.Equal(1, mesh.Faces.FaceCount);
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 3, 0) }, Corners(mesh));
            Assert.All(mesh.DataSet.Normals, n => Assert.Equal(Vector3.UnitZ, n));
        }

        [Fact]
        public void BinaryStlReadsItsTrianglesWhenTheOptionsSayBinary()
        {
            var path = Path.Combine(_dir, "tri.stl");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(new byte[80]);
                w.Write(1);
                foreach (var f in new float[] { 0, 0, 1, /* corners */ 0, 0, 0, 2, 0, 0, 0, 3, 0 })
                    w.Write(f);
                w.Write((ushort)0);
            }

            var mesh = STLImport.FromSTL(path, new STLImport.Options { is_binary = true }, new List<string>());

            Assert.Equal(1, mesh.Faces.FaceCount);
        }

        [Fact]
        public void ObjGroupsBecomeMeshesWithTheirMaterial()
        {
            WriteFile("quad.mtl", "newmtl red\nKd 1 0 0\n");
            var obj = WriteFile("quad.obj",
                "mtllib quad.mtl\n" +
                "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\n" +
                "g first\nusemtl red\nf 1 2 3\n" +
                "g second\nf 1 3 4\n");
            var files = new DataFileSet(obj);
            var problems = new List<string>();

            var meshes = OBJImport.FromOBJ(obj, files, problems);

            Assert.Equal(new[] { "first", "second" }, meshes.Select(m => m.Name).ToArray());
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) }, Corners(meshes[0]));
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) }, Corners(meshes[1]));
            Assert.Equal("red", meshes[0].Material.Name);
            Assert.Equal(new[] { "quad.obj", "quad.mtl" }, files.Files.ToArray());
            Assert.Empty(problems);
        }

        [Fact]
        public void ObjWithBareSmoothingAndGroupLinesKeepsSmoothingOff()
        {
            var obj = WriteFile("bare.obj", "v 0 0 0\nv 1 0 0\nv 1 1 0\ns\ns off\ng\nf 1 2 3\n");

            var mesh = Assert.Single(OBJImport.FromOBJ(obj, null, new List<string>()));

            Assert.Equal(1, mesh.Faces.FaceCount);
            Assert.False(mesh.SmoothShading);
        }

        [Fact]
        public void ObjWithNormalsAndTextureCoordinatesBeforeTheVerticesImports()
        {
            var obj = WriteFile("first.obj", "vt 0 0\nvn 0 0 1\nv 0 0 0\nv 1 0 0\nv 1 1 0\nf 1/1/1 2/1/1 3/1/1\n");

            var mesh = Assert.Single(OBJImport.FromOBJ(obj, null, new List<string>()));

            Assert.Equal(1, mesh.Faces.FaceCount);
        }

        [Fact]
        public void BinaryGeometryFileReadsBackWhatWasWritten()
        {
            var mesh = STLImport.FromSTL(WriteFile("square.stl", AsciiSquare), null, new List<string>());
            var path = Path.Combine(_dir, "square.tbg3d");

            BinarySerializer.WriteBinaryGeometry(path, new List<Mesh> { mesh }, "square");
            var read = BinarySerializer.LoadBinaryGeometry(path, null, new List<string>());

            var back = Assert.Single(read);
            Assert.Equal("square", back.Name);
            Assert.Equal(mesh.Faces.Values, back.Faces.Values);
            Assert.Equal(mesh.Faces.DataFormat, back.Faces.DataFormat);
            Assert.Equal(mesh.DataSet.VertexPoints, back.DataSet.VertexPoints);
            Assert.Equal(mesh.DataSet.Normals, back.DataSet.Normals);
        }

        [Fact]
        public void RobotFileLoadsItsGeometryAndHangsTheMeshUnderItsJoint()
        {
            WriteFile("arm.stl", AsciiSquare);
            var robo = WriteFile("arm.mprobo",
                "<robo>\n" +
                "  <geometries><geometry file=\"arm.stl\" /></geometries>\n" +
                "  <tree>\n" +
                "    <joint name=\"J1\" type=\"Rotary\" move_max=\"90\" move_min=\"-90\" pointBase=\"0 0 0\" axisZ=\"0 0 1\">\n" +
                "      <assoc name=\"square\" />\n" +
                "    </joint>\n" +
                "  </tree>\n" +
                "</robo>\n");
            var problems = new List<string>();

            var cad = CadRobo.FromFile(robo, problems);

            Assert.True(cad.HasGeometry);
            Assert.True(cad.ContainsGeometryFile("arm.stl"));
            var joint = Assert.IsType<Joint>(Assert.Single(cad.Children));
            Assert.Equal("J1", joint.Name);
            Assert.Equal("square", Assert.Single(joint.Children).Name);
            Assert.Empty(problems);
        }
    
        [Fact]
        public void SavedRobotLoadsBackWithALinearJointAndItsGeometryCopied()
        {
            var stl = WriteFile("arm.stl", AsciiSquare);
            var cad = CadRobo.FromFile(stl, new List<string>());
            var joint = new Joint(Joint.JointType.Linear, 100, 0, 0) { Name = "J1" };
            cad.AddChild(joint);
            Assert.Single(cad.Children.OfType<Mesh>()).Parent = joint;
            var target = Path.Combine(_dir, "saved");
            Directory.CreateDirectory(target);

            cad.SaveRobot(Path.Combine(target, "arm.mprobo"));
            var back = CadRobo.FromFile(Path.Combine(target, "arm.mprobo"), new List<string>());

            Assert.True(File.Exists(Path.Combine(target, "arm.stl")));
            var j = Assert.IsType<Joint>(Assert.Single(back.Children));
            Assert.Equal(Joint.JointType.Linear, j.Type);
            Assert.Equal(100, j.MaxMovement);
            Assert.Equal("square", Assert.Single(j.Children).Name);
        }

        [Fact]
        public void RobotGeometryWrittenAsBinaryGeometryLoadsAsARobot()
        {
            var cad = CadRobo.FromFile(WriteFile("arm.stl", AsciiSquare), new List<string>());
            var tbg = Path.Combine(_dir, "arm.tbg3d");

            cad.WriteBinaryGeometry(tbg);
            var back = CadRobo.FromFile(tbg, new List<string>());

            var mesh = Assert.IsType<Mesh>(Assert.Single(back.Children));
            Assert.Equal(2, mesh.Faces.FaceCount);
            Assert.True(back.ContainsGeometryFile("arm.tbg3d"));
        }
    
        [Fact]
        public void LegacyTextRobotKeepsTheReaderHintOfItsModel()
        {
            var cad = CadRobo.FromFile(WriteFile("arm.stl", AsciiSquare), new List<string>(), false, CadRobo.GeometrySourceType.STL);
            var legacy = Path.Combine(_dir, "legacy.mprobo");

            cad.SaveRobot(legacy, false);
            var back = CadRobo.FromFile(legacy, new List<string>());

            Assert.Contains("hint stl", File.ReadAllText(legacy));
            Assert.Equal("square", Assert.Single(back.Children).Name);
        }

        [Fact]
        public void LegacyTextRobotFindsAParentJointWhoseNameHasSpaces()
        {
            var robo = WriteFile("arm.mprobo", "joint Base Link\ntype Rotary\n\njoint Lower Arm\ntype Linear\nparent Base Link\n");

            var cad = CadRobo.FromFile(robo, new List<string>());

            var joint = Assert.IsType<Joint>(Assert.Single(cad.Children));
            Assert.Equal("Lower Arm", Assert.Single(joint.Children).Name);
        }

        [Fact]
        public void RobotGeometryOutsideTheRobotFolderIsRejected()
        {
            WriteFile("outside.stl", AsciiSquare);
            Directory.CreateDirectory(Path.Combine(_dir, "robot"));
            var robo = WriteFile(Path.Combine("robot", "arm.mprobo"),
                "<robo><geometries><geometry file=\"../outside.stl\" /></geometries></robo>\n");

            Assert.Throws<IOException>(() => CadRobo.FromFile(robo, new List<string>()));
        }

        [Fact]
        public void FileInASiblingFolderStartingWithTheRootNameIsOutsideTheSet()
        {
            var files = new DataFileSet(Path.Combine(_dir, "robot", "arm.mprobo"));

            Assert.Throws<ArgumentException>(() => files.RemoveRootPath(Path.Combine(_dir, "robot2", "arm.stl")));
        }
    }
}
