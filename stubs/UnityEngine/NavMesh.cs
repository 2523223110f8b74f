// Stand-in for Unity's NavMesh and NavMeshPath: no navigation mesh, every path is the straight line from source to target.
namespace UnityEngine
{
    public class NavMeshPath
    {
        Vector3[] points = new Vector3[0];

        public Vector3[] corners { get { return (Vector3[])points.Clone(); } }

        public void ClearCorners() { points = new Vector3[0]; }

        internal void SetCorners(params Vector3[] p) { points = p; }
    }

    public static class NavMesh
    {
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.SetCorners(sourcePosition, targetPosition);
            return true;
        }
    }
}
