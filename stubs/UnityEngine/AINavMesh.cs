// Stand-in for Unity's UnityEngine.AI.NavMeshAgent (not Unity's code): no navmesh; Warp places the agent.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; return true; }
    }
}
