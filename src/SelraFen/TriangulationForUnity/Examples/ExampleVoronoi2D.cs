namespace SelraFen.TriangulationForUnity.Examples
{
    using SelraFen.TriangulationForUnity.Examples.Data;
    using UnityEngine;

    ///<summary>
    ///ExampleVoronoi2D class is used to create example voronoi diagrams in two-dimensional space.
    ///</summary>
    public class ExampleVoronoi2D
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
        ///ExampleVoronoi2D constructor.
        ///</summary>
        ///<param name="cam">[UnityEngine.MonoBehaviour] The camera of the scene to be adjusted where needed.</param>
        ///<param name="points">[UnityEngine.MonoBehaviour] The game object that will display the points.</param>
        ///<param name="lines">[UnityEngine.MonoBehaviour] The game object that will display the lines.</param>
        ///<param name="triangles">[UnityEngine.MonoBehaviour] The game object that will display the triangles.</param>
        public ExampleVoronoi2D(Camera cam, GameObject points, GameObject lines, GameObject triangles)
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
        public void SetVoronoiObject2D(string example)
        {
            // Only these four names do anything. Any other string, null included, leaves the scene
            // as it was.
            switch (example)
            {
                case "Circle":
                    this.Circle();
                    break;
                case "Grid":
                    this.Grid();
                    break;
                case "Star":
                    this.Star();
                    break;
                case "Random":
                    this.Random();
                    break;
            }
        }

        ///<summary>
        ///Adds the appropriate values to each game object.
        ///</summary>
        ///<param name="points">A reference to the points that represent the Voronoi diagram.</param>
        private void CreateVoronoi2D(ref Vector3[] points)
        {
            // There is one index per point, running from 0 to n-1, so the Points topology draws
            // every input point exactly once. For the circle example n is 160.
            int[] indices = new int[points.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }

            VoronoiDiagramGenerator generator = new VoronoiDiagramGenerator();
            Mesh voronoi = generator.Voronoi2D(points);
            Mesh expansion = new Mesh();
            expansion.vertices = points;
            expansion.SetIndices(indices, MeshTopology.Points, 0);

            // The Voronoi edges go to the lines object and the seed points to the points object.
            // The triangles object is emptied so an earlier example's faces do not remain.
            this.goLines.GetComponent<MeshFilter>().mesh = voronoi;
            this.goPoints.GetComponent<MeshFilter>().mesh = expansion;
            this.goTriangles.GetComponent<MeshFilter>().mesh = new Mesh();
        }

        ///<summary>
        ///Example representing a Voronoi diagram of a circle.
        ///</summary>
        private void Circle()
        {
            float size = 2f;
            Vector3[] points;
            System.Collections.Generic.List<Vector3> generatedPoints = new System.Collections.Generic.List<Vector3>();
            ShapeGenerator generator = new ShapeGenerator();

            // The loop starts at 1, so there is no hole here. Five rings at radius 2, 4, 6, 8 and
            // 10 with 32 points each give 160 seeds.
            for (int i = 1; i < 6; i++)
            {
                generatedPoints.AddRange(generator.CreateCircle(size * i, 32));
            }
            points = generatedPoints.ToArray();

            this.CreateVoronoi2D(ref points);

            this.camera.transform.position = new Vector3(0, 0, -12f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }

        ///<summary>
        ///Example representing a Voronoi diagram of a grid.
        ///</summary>
        private void Grid()
        {
            Vector3[] points;
            ShapeGenerator generator = new ShapeGenerator();
            
            points = generator.CreateGrid(10, 8, 1);

            this.CreateVoronoi2D(ref points);
            
            this.camera.transform.position = new Vector3(0, 0, -10f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }

        ///<summary>
        ///Example representing a Voronoi diagram of random points.
        ///</summary>
        private void Random()
        {
            Vector3[] points;
            ShapeGenerator generator = new ShapeGenerator();
            
            points = generator.CreateRandomPoints2D(100, 12, 10);

            this.CreateVoronoi2D(ref points);
            
            this.camera.transform.position = new Vector3(0, 0, -12f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }

        ///<summary>
        ///Example representing a Voronoi diagram of a star.
        ///</summary>
        private void Star()
        {
            float size = 2f;
            Vector3[] points;
            System.Collections.Generic.List<Vector3> generatedPoints = new System.Collections.Generic.List<Vector3>();
            ShapeGenerator generator = new ShapeGenerator();

            // Five stars at sizes 2 to 10 in steps of 2 are joined into a single point set.
            for (int i = 1; i < 6; i++)
            {
                generatedPoints.AddRange(generator.CreateStar(size * i));
            }
            points = generatedPoints.ToArray();

            this.CreateVoronoi2D(ref points);
            
            this.camera.transform.position = new Vector3(0, 0, -12f);
            this.camera.transform.rotation = new Quaternion(0, 0, 0, 1);
        }
    }
}
