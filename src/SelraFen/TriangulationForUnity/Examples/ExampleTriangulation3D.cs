namespace SelraFen.TriangulationForUnity.Examples
{
    using UnityEngine;

    ///<summary>
    ///ExampleTriangulation3D class is used to create example triangulations in three-dimensional space.
    ///</summary>
    public class ExampleTriangulation3D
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
        ///ExampleTriangulation3D constructor.
        ///</summary>
        ///<param name="cam">[UnityEngine.MonoBehaviour] The camera of the scene to be adjusted where needed.</param>
        ///<param name="points">[UnityEngine.MonoBehaviour] The game object that will display the points.</param>
        ///<param name="lines">[UnityEngine.MonoBehaviour] The game object that will display the lines.</param>
        ///<param name="triangles">[UnityEngine.MonoBehaviour] The game object that will display the triangles.</param>
        public ExampleTriangulation3D(Camera cam, GameObject points, GameObject lines, GameObject triangles)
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
        public void SetTriangulatedObject3D(string example)
        {
            // Only these three names do anything. Any other string leaves the meshes and camera
            // unchanged.
            switch (example)
            {
                case "Sphere":
                    this.Sphere();
                    break;
                case "Cube":
                    this.Cube();
                    break;
                case "Random":
                    this.Random();
                    break;
            }
        }

        ///<summary>
        ///Adds the appropriate values to each game object.
        ///</summary>
        ///<param name="points">A reference to the points used to triangulate.</param>
        private void CreateTriangulation3D(ref Vector3[] points)
        {
            TriangulationGenerator generator = new TriangulationGenerator();
            // Only the wireframe is shown, because the points and triangles objects receive empty
            // meshes. This also clears whatever an earlier example left on them.
            Mesh meshTria = generator.Triangulate3D(points, false, false);
            Mesh meshLines = this.CreateWireframe(meshTria);
            
            this.goLines.GetComponent<MeshFilter>().mesh = meshLines;
            this.goPoints.GetComponent<MeshFilter>().mesh = new Mesh();
            this.goTriangles.GetComponent<MeshFilter>().mesh = new Mesh();
        }

        ///<summary>
        ///Creates the necessary values to derive a mesh wireframe based on the provided mesh.
        ///</summary>
        ///<param name="mesh">The mesh used to derive a wireframe from.</param>
        ///<returns>The derived wireframe.</returns>
        private Mesh CreateWireframe(Mesh mesh)
        {
            Mesh wireframe = new Mesh();
            int[] indices = mesh.GetIndices(0);
            // Each triangle of submesh 0 becomes three segments, so the line index count is twice
            // the triangle index count.
            int[] wireIndices = new int[indices.Length * 2];

            for (int i = 0; i < indices.Length; i += 3)
            {
                // Triangle (a, b, c) becomes the segments a-b, b-c and c-a. For example, 4, 7, 9
                // gives 4,7,7,9,9,4. Shared edges appear once per triangle.
                wireIndices[i * 2] = indices[i];
                wireIndices[(i * 2) + 1] = indices[i + 1];
                wireIndices[(i * 2) + 2] = indices[i + 1];
                wireIndices[(i * 2) + 3] = indices[i + 2];
                wireIndices[(i * 2) + 4] = indices[i + 2];
                wireIndices[(i * 2) + 5] = indices[i];
            }

            // The vertices are copied unchanged so the triangle indices remain valid as line
            // indices.
            wireframe.vertices = mesh.vertices;
            wireframe.SetIndices(wireIndices, MeshTopology.Lines, 0);

            return wireframe;
        }

        ///<summary>
        ///Example representing a triangulation of a cube.
        ///</summary>
        private void Cube()
        {
            Data.ShapeGenerator generator = new Data.ShapeGenerator();
            Vector3[] innerPoints = generator.CreateCube(10, 8, 7, 2);

            this.CreateTriangulation3D(ref innerPoints);
            
            this.camera.transform.position = new Vector3(0, 0, -24f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }

        ///<summary>
        ///Example representing a triangulation of random points.
        ///</summary>
        private void Random()
        {
            Data.ShapeGenerator generator = new Data.ShapeGenerator();
            Vector3[] innerPoints = generator.CreateRandomPoints3D(100, 8, 7, 6);
            
            this.CreateTriangulation3D(ref innerPoints);
            
            this.camera.transform.position = new Vector3(0, 0, -10f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }

        ///<summary>
        ///Example representing a triangulation of a sphere.
        ///</summary>
        private void Sphere()
        {
            Data.ShapeGenerator generator = new Data.ShapeGenerator();
            Vector3[] innerPoints = generator.CreateSphere(10, 36, 36);
            
            this.CreateTriangulation3D(ref innerPoints);
            
            this.camera.transform.position = new Vector3(0, 0, -20f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }
    }
}
