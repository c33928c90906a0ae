namespace SelraFen.TriangulationForUnity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TriangulationLibrary;
    using UnityEngine;
    using D2 = SelraFen.TriangulationForUnity.Source.Algorithms;

    ///<summary>
    ///HullGenerator class is used to create convex hulls.
    ///It lets the user create hulls in both 2D and 3D space.
    ///The API also provides access to multi-threaded methods for 2D space.
    ///</summary>
    public class HullGenerator : GeometricalGenerator
    {
        ///<summary>
        ///HullGenerator constructor.
        ///</summary>
        public HullGenerator()
        {
        }

        ///<summary>
        ///Collection of ThreadingResult elements.
        ///It is a helpful meter to how many threads are currently in use.
        ///</summary>
        public static List<ThreadingResult> ThreadingResultQueue = new List<ThreadingResult>();

        ///<summary>
        ///It is only required to be called one time by its user.
        ///It activates the existing callbacks from the results of the additional threads.
        ///</summary>
        public void ActivateCallbacks()
        {
            // ThreadingResultQueue is static, so this drains results from every HullGenerator
            // instance. Callbacks run on the calling thread, not on the worker. The lock is held
            // while each callback runs, so a worker finishing at that moment waits in
            // WorkerCompleted until the callback returns.
            for (int i = 0; i < ThreadingResultQueue.Count; i++)
            {
                lock (ThreadingResultQueue)
                {
                    ThreadingResult request = ThreadingResultQueue[i];
                    request.Callback.Invoke(request.Output);
                    ThreadingResultQueue.RemoveAt(i);
                }
            }
        }

        ///<summary>
        ///Method that converts hull points to a mesh.
        ///</summary>
        ///<param name="points">Vector array.</param>
        ///<returns>The new hull mesh.</returns>
        public Mesh HullPointsToMesh(Vector3[] points)
        {
            Mesh mesh = new Mesh();

            // With one point or none, no segment can be formed, and an empty mesh is returned.
            if (points.Length > 1)
            {
                // The last point is never indexed: n points give n-1 segments, and the final one
                // wraps back to index 0, treating the last point as a copy of the first. For
                // example, 5 points give 0-1, 1-2, 2-3, 3-0.
                int[] indices = new int[(points.Length - 1) * 2];
                for (int i = 0; i < points.Length - 1; i++)
                {
                    indices[i * 2] = i;
                    indices[(i * 2) + 1] = (i + 1) % (points.Length - 1);
                }

                mesh.vertices = points;
                mesh.SetIndices(indices, MeshTopology.Lines, 0);
            }

            return mesh;
        }

        ///<summary>
        ///Method that starts additional worker thread.
        ///</summary>
        ///<param name="callback">The callback to be invoked when the worker thread has completed its task.</param>
        ///<param name="points">The point cloud used to create the 2D hull.</param>
        ///<param name="maxEdgeLength">Edge lenth. Default value is 1.7976931348623157E+308.</param>
        public void Hull2DThreading(System.Action<Vector3[]> callback, Vector3[] points, double maxEdgeLength = double.MaxValue)
        {
            // Each vertex keeps its input index i together with the point, z included.
            D2.Vertex[] vertices = new D2.Vertex[points.Length];

            // Createing a Vertices array removes the need from creating one in the generator
            for (int i = 0; i < points.Length; i++)
            {
                // The z variable is saved within the vertice
                vertices[i] = new D2.Vertex(i, points[i]);
            }

            // The delegate itself is passed as the async state so that WorkerCompleted can recover
            // it and call EndInvoke. EndInvoke returns the worker's result or rethrows what the
            // worker threw.
            Func<D2.Vertex[], double, Action<Vector3[]>, ThreadingResult> worker = WorkerDoWork;
            // This returns at once. The callback does not run on the worker; its result is queued
            // and the callback runs only when ActivateCallbacks is next called.
            worker.BeginInvoke(vertices, maxEdgeLength, callback, new AsyncCallback(WorkerCompleted), worker);
        }

        ///<summary>
        ///2D hull wrapper. A list is used as the input.
        ///</summary>
        ///<param name="points">A list of Vector3 points. The z axis is maintained</param>
        ///<param name="maxEdgeLength">Edge lenth. Default value is 1.7976931348623157E+308.</param>
        ///<returns>A Mesh object in the form of Lines</returns>
        public Mesh Hull2D(List<Vector3> points, double maxEdgeLength = double.MaxValue)
        {
            Vector3[] pointsArray = points.ToArray();
            return this.BaseHull2D(pointsArray, maxEdgeLength);
        }

        ///<summary>
        ///2D hull wrapper. An array is used as the input.
        ///</summary>
        ///<param name="points">An array of Vector3 points. The z axis is maintained</param>
        ///<param name="maxEdgeLength">Edge lenth. Default value is 1.7976931348623157E+308.</param>
        ///<returns>A Mesh object in the form of Lines</returns>
        public Mesh Hull2D(Vector3[] points, double maxEdgeLength = double.MaxValue)
        {
            return this.BaseHull2D(points, maxEdgeLength);
        }

        ///<summary>
        ///2D hull wrapper. An array is used as the input.
        ///</summary>
        ///<param name="points">An array of Vector3 points. The z axis is maintained</param>
        ///<param name="hullPoints">A reference of the Vector3 point hull.</param>
        ///<param name="maxEdgeLength">Edge lenth. Default value is 1.7976931348623157E+308.</param>
        public void Hull2D(Vector3[] points, ref Vector3[] hullPoints, double maxEdgeLength = double.MaxValue)
        {
            D2.Hull2D hull2D = new D2.Hull2D();
            D2.Vertex[] vertices = new D2.Vertex[points.Length];
            
            // Createing a Vertices array removes the need from creating one in the generator
            for (int i = 0; i < points.Length; i++)
            {
                // The z variable is saved within the vertice
                vertices[i] = new D2.Vertex(i, points[i]);
            }

            // maxEdgeLength is narrowed to float, so the default double.MaxValue becomes positive
            // infinity.
            D2.Vertex[] hull = hull2D.GenerateHull(vertices, (float)maxEdgeLength);
            // hullPoints is replaced with a new array rather than filled, so the length of the
            // array passed in does not matter.
            hullPoints = new Vector3[hull.Length];
            for (int i = 0; i < hull.Length; i++)
            {
                // The z variable is saved within the vertice
                hullPoints[i] = new Vector3((float)hull[i].X, (float)hull[i].Y, (float)hull[i].Z);
            }
        }

        ///<summary>
        ///Method that handles the work of the additional thread.
        ///</summary>
        ///<param name="vertices">Point Vertice array.</param>
        ///<param name="maxEdgeLength">Edge lenth.</param>
        ///<param name="callback">Callback method.</param>
        ///<returns>A threading result which contains the callback and the result that will be returned in the main thread.</returns>
        private static ThreadingResult WorkerDoWork(D2.Vertex[] vertices, double maxEdgeLength, System.Action<Vector3[]> callback)
        {
            // This runs on a thread-pool thread, so it builds only plain vertex data and Vector3
            // values. No Unity Mesh is created here.
            D2.Hull2D hull2D = new D2.Hull2D();
            D2.Vertex[] output = hull2D.GenerateHull(vertices, (float)maxEdgeLength);
            Vector3[] hullPoints = new Vector3[output.Length];
            for (int i = 0; i < output.Length; i++)
            {
                hullPoints[i] = new Vector3((float)output[i].X, (float)output[i].Y, (float)output[i].Z);
            }

            return new ThreadingResult(callback, hullPoints);
        }

        ///<summary>
        ///Method that is called when the additional worker has finished its task.
        ///</summary>
        ///<param name="method">Async result</param>
        private static void WorkerCompleted(IAsyncResult method)
        {
            Func<D2.Vertex[], double, Action<Vector3[]>, ThreadingResult> caller =
                (Func<D2.Vertex[], double, Action<Vector3[]>, ThreadingResult>)method.AsyncState;

            // EndInvoke is called once for the BeginInvoke, and it is what yields the worker's
            // ThreadingResult.
            ThreadingResult threadingResult = caller.EndInvoke(method);
            // Workers can finish concurrently, so the add is done under the same lock that
            // ActivateCallbacks takes.
            lock (ThreadingResultQueue)
            {
                ThreadingResultQueue.Add(threadingResult);
            }
        }

        ///<summary>
        ///Method that handles the work of the 2D hull.
        ///</summary>
        ///<param name="points">Point Vector3 array used to create a hull.</param>
        ///<param name="maxEdgeLength">Edge lenth.</param>
        ///<returns>A Mesh object in the form of Lines</returns>
        private Mesh BaseHull2D(Vector3[] points, double maxEdgeLength)
        {
            D2.Vertex[] vertices = new D2.Vertex[points.Length];

            // Createing a Vertices array removes the need from creating one in the generator
            for (int i = 0; i < points.Length; i++)
            {
                // The z variable is saved within the vertice
                vertices[i] = new D2.Vertex(i, points[i]);
            }

            D2.Hull2D hull2D = new D2.Hull2D();
            D2.Vertex[] output = hull2D.GenerateHull(vertices, (float)maxEdgeLength);
            // The parameter is reused to hold the hull points. The caller's array is left
            // unchanged.
            points = new Vector3[output.Length];
            for (int i = 0; i < output.Length; i++)
            {
                points[i] = new Vector3((float)output[i].X, (float)output[i].Y, (float)output[i].Z);
            }

            Mesh hullMesh = new Mesh();
            // This uses the same closing rule as HullPointsToMesh: n hull points give n-1
            // segments, and the last one wraps to index 0.
            int[] indices = new int[(points.Length - 1) * 2];
            for (int i = 0; i < points.Length - 1; i++)
            {
                indices[i * 2] = i;
                indices[(i * 2) + 1] = (i + 1) % (points.Length - 1);
            }

            hullMesh.vertices = points;
            hullMesh.SetIndices(indices, MeshTopology.Lines, 0);

            return hullMesh;
        }
        
        ///<summary>
        ///Method that creates a 3D hull.
        ///</summary>
        ///<param name="points">Point enumerable.</param>
        ///<returns>A Mesh object in the form of Triangles</returns>
        public Mesh ConvexHull3D(IEnumerable<Vector3> points)
        {
            return this.ConvexHull3D(points.ToArray());
        }

        ///<summary>
        ///Method that creates a 3D hull.
        ///</summary>
        ///<param name="points">Point Vector3 array.</param>
        ///<returns>A Mesh object in the form of Triangles</returns>
        public Mesh ConvexHull3D(Vector3[] points)
        {
            ConvexHull convexHull = this.ConvexHull3DBase(points);
            // Passing 3 makes ToUnityMesh read three vertices per face and emit triangles.
            return this.ToUnityMesh(convexHull, 3);
        }

        ///<summary>
        ///3D hull wrapper. An array is used as the input.
        ///</summary>
        ///<param name="points">An array of Vector3 points. The z axis is maintained</param>
        ///<returns>HullMesh object</returns>
        public HullMesh ConvexHull3DToConvexHullMesh(Vector3[] points)
        {
            ConvexHull convexHull = this.ConvexHull3DBase(points);
            return this.ToConvexHullMesh(convexHull);
        }

        ///<summary>
        ///Method that creates a 3D hull.
        ///</summary>
        ///<param name="points">An array of Vector3 points. The z axis is maintained</param>
        ///<returns>ConvexHull object</returns>
        private ConvexHull ConvexHull3DBase(Vector3[] points)
        {
            // Invalid input yields null. ToUnityMesh turns that into an empty mesh, and
            // ToConvexHullMesh returns null.
            if (!this.ValidateInput3D(points))
            {
                return null;
            }

            IVertex[] vertices = this.VectorToVertex(points);
            return ConvexHull.Create3D(vertices);
        }

        ///<summary>
        ///Method that converts the hull to mesh.
        ///</summary>
        ///<param name="convexHull">Convex hull object to be converted</param>
        ///<param name="dimension">Dimension of the point cloud used to create the hull</param>
        ///<returns>A Unity Mesh</returns>
        private Mesh ToUnityMesh(ConvexHull convexHull, int dimension)
        {
            Mesh hull = new Mesh();

            if (convexHull == null)
            {
                // Input was invalid
                return hull;
            }

            // Set the ids of the vertices
            int i = 0;
            // Ids are renumbered from 0 to n-1 first so they can index the vertex array below.
            // This overwrites any Id the vertices already had.
            foreach (IVertex vertex in convexHull.Points)
            {
                vertex.Id = i++;
            }

            // Save the vertices and indices.
            Vector3[] vectices = new Vector3[convexHull.Points.Count()];
            // Every face is taken to have exactly dimension vertices. For example, 4 triangular
            // faces give 12 indices.
            int[] indices = new int[convexHull.Faces.Count() * dimension];

            int index = 0;
            foreach (ICell cell in convexHull.Faces)
            {
                foreach (IVertex vertex in cell.Vertices.ToArray())
                {
                    // A vertex shared by several faces is written to the same slot each time, so
                    // it appears only once in the vertex array.
                    vectices[vertex.Id] = vertex.Position;
                    indices[index] = vertex.Id;
                    index += 1;
                }
            }

            // Add the arrays to the mesh
            hull.vertices = vectices;
            // A dimension other than 2 or 3 leaves the mesh with vertices but no indices.
            switch (dimension)
            {
                case 2:
                    hull.SetIndices(indices, MeshTopology.Lines, 0);
                    break;
                case 3:
                    hull.SetIndices(indices, MeshTopology.Triangles, 0);
                    break;
            }

            return hull;
        }

        ///<summary>
        ///Method that converts the hull to a ConvexHullMesh object.
        ///</summary>
        ///<param name="convexHull">Convex hull object to be converted</param>
        ///<returns>ConvexHullMesh object</returns>
        private HullMesh ToConvexHullMesh(ConvexHull convexHull)
        {
            if (convexHull == null)
            {
                // Input was invalid
                return null;
            }

            // Set the ids of the vertices
            int i = 0;
            // This is the same renumbering as in ToUnityMesh, so each vertex's Id follows the
            // enumeration order of Points.
            foreach (IVertex vertex in convexHull.Points)
            {
                vertex.Id = i++;
            }

            // Save the vertices and indices.
            return new HullMesh
            {
                Cell = convexHull.Faces.ToArray(),
                Vertices = convexHull.Points.ToArray(),
            };
        }
    }
}
