namespace SelraFen.TriangulationForUnity.Examples
{
    using SelraFen.TriangulationForUnity.Examples.Data;
    using UnityEngine;

    ///<summary>
    ///ExampleTriangulation2D class is used to create example triangulations in two-dimensional space.
    ///</summary>
    public class ExampleTriangulation2D
    {
        ///<summary>
        ///[UnityEngine.MonoBehaviour] The camera of the scene to be adjusted where needed.
        ///</summary>
        private Camera camera;

        ///<summary>
        ///[UnityEngine.MonoBehaviour] The game object that will display the points.
        ///</summary>
        private GameObject goPoints;

        ///<summary>
        ///[UnityEngine.MonoBehaviour] The game object that will display the lines.
        ///</summary>
        private GameObject goLines;

        ///<summary>
        ///[UnityEngine.MonoBehaviour] The game object that will display the triangles.
        ///</summary>
        private GameObject goTriangles;
        
        ///<summary>
        ///ExampleTriangulation2D constructor.
        ///</summary>
        ///<param name="cam">[UnityEngine.MonoBehaviour] The camera of the scene to be adjusted where needed.</param>
        ///<param name="points">[UnityEngine.MonoBehaviour] The game object that will display the points.</param>
        ///<param name="lines">[UnityEngine.MonoBehaviour] The game object that will display the lines.</param>
        ///<param name="triangles">[UnityEngine.MonoBehaviour] The game object that will display the triangles.</param>
        public ExampleTriangulation2D(Camera cam, GameObject points, GameObject lines, GameObject triangles)
        {
            this.camera = cam;
            this.goPoints = points;
            this.goLines = lines;
            this.goTriangles = triangles;
        }

        ///<summary>
        ///Sets the appropriate method based on the input name.
        ///</summary>
        ///<param name="example">The name of the method to be executed.</param>
        public void SetTriangulatedObject2D(string example)
        {
            // The name must match one of these cases exactly. Any other string, null included,
            // matches none, and the meshes and camera stay as they were.
            switch (example)
            {
                case "Complex Shape":
                    this.ComplexShape();
                    break;
                case "Circle":
                    this.Circle();
                    break;
                case "Grid":
                    this.Grid();
                    break;
                case "Star":
                    this.Star();
                    break;
                case "Horse":
                    this.Horse();
                    break;
                case "Owl":
                    this.Owl();
                    break;
                case "Random":
                    this.Random();
                    break;
            }
        }

        ///<summary>
        ///Adds the appropriate values to each game object.
        ///</summary>
        ///<param name="innerPoints">A reference to the points of the internal points of the mesh.</param>
        ///<param name="boundaryPoints">A reference to the boundary points of the mesh.</param>
        ///<param name="holes">A reference to the holes of the mesh.</param>
        private void CreateTriangulation2D(ref Vector3[] innerPoints, ref Vector3[] boundaryPoints, ref Vector3[][] holes)
        {
            TriangulationGenerator generator = new TriangulationGenerator();
            Mesh meshTria = generator.Triangulate2D(innerPoints, boundaryPoints, holes);
            // The wireframe copies the vertices of meshTria, so its line indices point at the same
            // positions as the triangles.
            Mesh meshLines = this.CreateWireframe(meshTria);
            // An empty mesh goes to the points object so that points left by an earlier example
            // are cleared. This example draws only lines and triangles.
            Mesh meshPoints = new Mesh();

            this.goLines.GetComponent<MeshFilter>().mesh = meshLines;
            this.goPoints.GetComponent<MeshFilter>().mesh = meshPoints;
            this.goTriangles.GetComponent<MeshFilter>().mesh = meshTria;
        }

        ///<summary>
        ///Creates the necessary values to derive a mesh wireframe based on the provided mesh.
        ///</summary>
        ///<param name="mesh">The mesh used to derive a wireframe from.</param>
        ///<returns>The derived wireframe.</returns>
        private Mesh CreateWireframe(Mesh mesh)
        {
            Mesh wireframe = new Mesh();
            // Submesh 0 is read as triangles, so every three indices form one face and the length
            // is taken to be a multiple of three.
            int[] indices = mesh.GetIndices(0);
            // Each triangle becomes three line segments of two indices each, which doubles the
            // count. For example, 4 triangles give 12 indices and 24 line indices.
            int[] wireIndices = new int[indices.Length * 2];
            
            for (int i = 0; i < indices.Length; i += 3)
            {
                // Triangle (a, b, c) is written as the segments a-b, b-c and c-a into slots i*2 to
                // i*2+5. For example, indices 4, 7, 9 at i = 0 give 4,7,7,9,9,4. An edge shared by
                // two triangles is written twice.
                wireIndices[i * 2] = indices[i];
                wireIndices[(i * 2) + 1] = indices[i + 1];
                wireIndices[(i * 2) + 2] = indices[i + 1];
                wireIndices[(i * 2) + 3] = indices[i + 2];
                wireIndices[(i * 2) + 4] = indices[i + 2];
                wireIndices[(i * 2) + 5] = indices[i];
            }

            wireframe.vertices = mesh.vertices;
            wireframe.SetIndices(wireIndices, MeshTopology.Lines, 0);

            return wireframe;
        }

        ///<summary>
        ///Example representing a triangulation of a circle.
        ///</summary>
        private void Circle()
        {
            float size = 2f;
            Vector3[] innerPoints;
            Vector3[] boundaryPoints = null;
            Vector3[][] holes = new Vector3[1][];
            System.Collections.Generic.List<Vector3> generatedPoints = new System.Collections.Generic.List<Vector3>();
            ShapeGenerator generator = new ShapeGenerator();

            // The innermost ring, of radius 2, is passed as a hole, and boundaryPoints stays null.
            holes[0] = generator.CreateCircle(size, 36);
            // This adds rings of radius 4, 6, 8 and 10 with 36 points each, giving 144 inner
            // points.
            for (int i = 2; i < 6; i++)
            {
                generatedPoints.AddRange(generator.CreateCircle(size * i, 36));
            }
            innerPoints = generatedPoints.ToArray();

            this.CreateTriangulation2D(ref innerPoints, ref boundaryPoints, ref holes);
            
            // The identity rotation looks along +z from z = -10 toward the origin.
            this.camera.transform.position = new Vector3(0, 0, -10f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }

        ///<summary>
        ///Example representing a triangulation of a complex shape.
        ///</summary>
        private void ComplexShape()
        {
            Vector3[][] data = null;
            Vector3[] boundaryPoints = null;
            Vector3[] innerPoints = null;
            Vector3[][] holes = null;

            // data[0] is taken as the outer boundary and every later entry as a hole. With only
            // one entry, the holes array is empty.
            ComplexShape3k.Data(ref data);
            boundaryPoints = data[0];
            // data must hold at least one ring, otherwise the array size here is negative.
            holes = new Vector3[data.Length - 1][];
            for (int i = 1; i < data.Length; i++)
            {
                holes[i - 1] = data[i];
            }

            this.CreateTriangulation2D(ref innerPoints, ref boundaryPoints, ref holes);

            this.camera.transform.position = new Vector3(3200, 2800, -1850f);
            // The camera is moved to the coordinates of this data set and turned 270 degrees about
            // z.
            this.camera.transform.rotation = Quaternion.Euler(0, 0, 270);
        }

        ///<summary>
        ///Example representing a triangulation of a grid.
        ///</summary>
        private void Grid()
        {
            Vector3[] innerPoints;
            Vector3[] boundaryPoints = null;
            Vector3[][] holes = null;
            ShapeGenerator generator = new ShapeGenerator();
            
            innerPoints = generator.CreateGrid(10, 8, 1);

            this.CreateTriangulation2D(ref innerPoints, ref boundaryPoints, ref holes);
            
            this.camera.transform.position = new Vector3(0, 0, -10f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }

        ///<summary>
        ///Example representing a triangulation of a horse.
        ///</summary>
        private void Horse()
        {
            Vector3[] innerPoints = null;
            Vector3[] boundaryPoints = null;
            Vector3[][] holes = null;

            innerPoints = Horse13k.Data;
            HullGenerator generator = new HullGenerator();
            // The hull of the same points, built with a maximum edge length of 20, serves as the
            // boundary. innerPoints still holds every data point, hull points included.
            boundaryPoints = generator.Hull2D(innerPoints, 20d).vertices;
            
            this.CreateTriangulation2D(ref innerPoints, ref boundaryPoints, ref holes);

            this.camera.transform.position = new Vector3(500, 385, -600f);
            this.camera.transform.rotation = new Quaternion(0, 0, 180f, 1);
        }

        ///<summary>
        ///Example representing a triangulation of an owl.
        ///</summary>
        private void Owl()
        {
            Vector3[] innerPoints = null;
            Vector3[] boundaryPoints = null;
            Vector3[][] holes = null;

            innerPoints = Owl15k.Data;
            HullGenerator generator = new HullGenerator();
            boundaryPoints = generator.Hull2D(innerPoints, 20d).vertices;
            
            this.CreateTriangulation2D(ref innerPoints, ref boundaryPoints, ref holes);
            
            this.camera.transform.position = new Vector3(450, 535, -800f);
            this.camera.transform.rotation = new Quaternion(0, 0, 180f, 1);
        }

        ///<summary>
        ///Example representing a triangulation of random points.
        ///</summary>
        private void Random()
        {
            Vector3[] innerPoints;
            Vector3[] boundaryPoints = null;
            Vector3[][] holes = null;
            ShapeGenerator generator = new ShapeGenerator();
            
            innerPoints = generator.CreateRandomPoints2D(100, 12, 12);

            this.CreateTriangulation2D(ref innerPoints, ref boundaryPoints, ref holes);
            
            this.camera.transform.position = new Vector3(0, 0, -12f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }

        ///<summary>
        ///Example representing a triangulation of a star.
        ///</summary>
        private void Star()
        {
            float size = 2f;
            Vector3[] innerPoints;
            Vector3[] boundaryPoints = null;
            Vector3[][] holes = new Vector3[1][];
            System.Collections.Generic.List<Vector3> generatedPoints = new System.Collections.Generic.List<Vector3>();
            ShapeGenerator generator = new ShapeGenerator();

            // Star sizes step by 2: the hole is at size 2, the inner stars run from 4 to 10, and
            // the boundary is at 12.
            holes[0] = generator.CreateStar(size);
            for (int i = 2; i < 6; i++)
            {
                generatedPoints.AddRange(generator.CreateStar(size * i));
            }
            boundaryPoints = generator.CreateStar(size * 6);
            innerPoints = generatedPoints.ToArray();

            this.CreateTriangulation2D(ref innerPoints, ref boundaryPoints, ref holes);
            
            this.camera.transform.position = new Vector3(0, 0, -12f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }
    }
}
