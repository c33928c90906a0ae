namespace SelraFen.TriangulationForUnity.Examples
{
    using UnityEngine;

    ///<summary>
    ///ExampleVoronoi3D class is used to create example voronoi diagrams in three-dimensional space.
    ///</summary>
    public class ExampleVoronoi3D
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
        ///ExampleVoronoi3D constructor.
        ///</summary>
        ///<param name="cam">[UnityEngine.MonoBehaviour] The camera of the scene to be adjusted where needed.</param>
        ///<param name="points">[UnityEngine.MonoBehaviour] The game object that will display the points.</param>
        ///<param name="lines">[UnityEngine.MonoBehaviour] The game object that will display the lines.</param>
        ///<param name="triangles">[UnityEngine.MonoBehaviour] The game object that will display the triangles.</param>
        public ExampleVoronoi3D(Camera cam, GameObject points, GameObject lines, GameObject triangles)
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
        public void SetVoronoiObject3D(string example)
        {
            // "Random" is the only example. Any other name leaves the meshes and camera unchanged.
            switch (example)
            {
                case "Random":
                    this.Random();
                    break;
            }
        }

        ///<summary>
        ///Adds the appropriate values to each game object.
        ///</summary>
        ///<param name="points">A reference to the points that represent the Voronoi diagram.</param>
        private void CreateVoronoi3D(ref Vector3[] points)
        {
            // Indices 0 to n-1 make the Points topology draw each seed exactly once. The 100
            // random points give 100 indices here.
            int[] indices = new int[points.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }

            VoronoiDiagramGenerator generator = new VoronoiDiagramGenerator();
            Mesh voronoi = generator.Voronoi3D(points);
            Mesh expansion = new Mesh();
            expansion.vertices = points;
            expansion.SetIndices(indices, MeshTopology.Points, 0);

            // The Voronoi cells are drawn as lines and the seeds as points. The triangles object
            // is emptied so nothing from an earlier example stays visible.
            this.goLines.GetComponent<MeshFilter>().mesh = voronoi;
            this.goPoints.GetComponent<MeshFilter>().mesh = expansion;
            this.goTriangles.GetComponent<MeshFilter>().mesh = new Mesh();
        }

        ///<summary>
        ///Example representing a Voronoi diagram of a triangulated mesh of random points.
        ///</summary>
        private void Random()
        {
            Data.ShapeGenerator generator = new Data.ShapeGenerator();
            Vector3[] points = generator.CreateRandomPoints3D(100, 8, 7, 6);
            
            this.CreateVoronoi3D(ref points);

            // The identity rotation looks along +z from z = -10 toward the origin.
            this.camera.transform.position = new Vector3(0, 0, -10f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }
    }
}
