// Stand-in for UnityEngine.Vector3 as far as the relay carries it: the three floats that some RPCs
// send, read and written again by PhotonWire without the engine.
namespace UnityEngine
{
	internal struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}
}
