namespace SelraFen.TriangulationForUnity
{
    using System.ComponentModel;
    using UnityEngine;
    using TriangulationLibrary;
    using V2 = TriangulationLibrary.Geometry.Vertex;

    ///<summary>
    ///GeometricalGenerator class is the base class for all generator classes inside of the TriangulationForUnity asset.
    ///It contains the basic methods necessary to validate input and to convert Vector3 points to Vertices.
    ///</summary>
    public abstract class GeometricalGenerator
    {
        ///<summary>
        ///A BackgroundWorker object that can be used for multi-threading tasks.
        ///</summary>
        protected BackgroundWorker bg = new BackgroundWorker();

        ///<summary>
        ///GeometricalGenerator constructor.
        ///</summary>
        protected GeometricalGenerator()
        {
        }

        ///<summary>
        ///Checks if the input is missing or lacks some important data.
        ///</summary>
        ///<param name="points">
        ///An array of Vector3 points representing the points used as the starting point for the 
        ///method which calls this function.
        ///</param>
        ///<returns>Bool variable which is true if input is valid and false if not.</returns>
        protected bool ValidateInput2D(Vector3[] points)
        {
            // With no boundary and no holes, points alone must be non-null and hold at least 3
            // entries.
            return this.ValidateInput2D(points, null, null);
        }

        ///<summary>
        ///Checks if the input is missing or lacks some important data.
        ///</summary>
        ///<param name="points">
        ///An array of Vector3 points representing the points used as the starting point for the 
        ///method which calls this function.
        ///</param>
        ///<param name="boundary">
        ///An array of Vector3 points representing the boundary points used as the starting point for the 
        ///method which calls this function.
        ///</param>
        ///<param name="holes">
        ///A two dimensional array of Vector3 points representing the boundary points of all the holes 
        ///used as the starting point for the method which calls this function.
        ///</param>
        ///<returns>Bool variable which is true if input is valid and false if not.</returns>
        protected bool ValidateInput2D(Vector3[] points, Vector3[] boundary, Vector3[][] holes)
        {
            bool valid = true;

            // The checks form one chain, so only the first failing rule is logged. points may be
            // null when a boundary is given; points.Length is read only when boundary is null, and
            // by then this first branch has ensured points is not null. Holes are checked only
            // after points and boundary pass.
            if (points == null && boundary == null)
            {
                Debug.LogWarning("Input is null! Please provide an array of Vector3 points");
                valid = false;
            }
            else if (boundary == null && points.Length < 3)
            {
                Debug.LogWarning("The input points should contain at least 3 Vector3 points! Please add more points to the input array");
                valid = false;
            }
            else if (boundary != null && boundary.Length < 3)
            {
                Debug.LogWarning("The input points that represent the boundary should contain at least 3 points! Please add more points to the boundary array");
                valid = false;
            }
            else if (holes != null && holes.Length != 0)
            {
                // A null or empty holes array means there are no holes. Any null hole, or any hole
                // with fewer than 3 points, fails, and the loop stops at the first such hole.
                for (int i = 0; i < holes.Length; i++)
                {
                    if (holes[i] == null || holes[i].Length < 3)
                    {
                        Debug.LogWarning("The boundary points of the should contain at least 3 Vector3 points! Please add more points to the holes array");
                        valid = false;
                        break;
                    }
                }
            }

            return valid;
        }

        ///<summary>
        ///Checks if the input is missing or lacks some important data.
        ///</summary>
        ///<param name="points">
        ///An array of Vector3 points representing the points used as the starting point for the 
        ///method which calls this function.
        ///</param>
        ///<returns>Bool variable which is true if input is valid and false if not.</returns>
        protected bool ValidateInput3D(Vector3[] points)
        {
            bool valid = true;

            // Four points are the fewest that can enclose a volume, so any smaller input is
            // rejected.
            if (points == null)
            {
                Debug.LogWarning("Input is null! Please provide an array of Vector3 points");
                valid = false;
            }
            else if (points.Length < 4)
            {
                Debug.LogWarning("The input points should contain at least 4 Vector3 points! Please add more points to the input array");
                valid = false;
            }

            return valid;
        }

        ///<summary>
        ///Converts an array of unity Vectors3 to TriangulationLibrary Vertices.
        ///</summary>
        ///<param name="vectors">Vector3 points to be converted</param>
        ///<returns>Vertice array</returns>
        protected IVertex[] VectorToVertex(Vector3[] vectors)
        {
            // vectors must not be null, because its Length is read at once. The callers validate
            // before converting.
            IVertex[] vertices = new IVertex[vectors.Length];
            for (int i = 0; i < vectors.Length; i++)
            {
                vertices[i] = new V2(vectors[i]);
            }
            return vertices;
        }
    }
}
