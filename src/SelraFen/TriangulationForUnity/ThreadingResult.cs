namespace SelraFen.TriangulationForUnity
{
    using UnityEngine;

    ///<summary>
    ///ThreadingResult class is used to store the unity callback and the result
    ///created in the additional worker thread.
    ///Once the additional worker has finished its task its results are stored inside
    ///a ThreadingResult and brought to the main thread for processing and for the callback
    ///to be invoked.
    ///</summary>
    public class ThreadingResult
    {
        ///<summary>
        ///The action assigned as the callback for this worker.
        ///</summary>
        public System.Action<Vector3[]> Callback;

        ///<summary>
        ///The worker's output which will be returned to the main thread.
        ///</summary>
        public Vector3[] Output;

        ///<summary>
        ///ThreadingResult constructor.
        ///</summary>
        ///<param name="callback">The Unity callback.</param>
        ///<param name="output">The Vector3 array.</param>
        public ThreadingResult(System.Action<Vector3[]> callback, Vector3[] output)
        {
            // Both fields are set on the worker thread. They are read on the thread that calls
            // ActivateCallbacks, after the result has been added to the queue under its lock.
            this.Callback = callback;
            this.Output = output;
        }
    }
}
