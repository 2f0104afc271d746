// Stand-in for the game engine's asset system (UnityEngine.ResourceManagement.AsyncOperations): how a load went.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus
	{
		None,
		Succeeded,
		Failed
	}
}
