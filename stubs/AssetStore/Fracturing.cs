// Stands in for the Ultimate Fracturing asset (FracturedObject, FracturedChunk): an object kept
// with its pre-broken chunks. Chunks are plain objects the scene sets up; detaching frees one.
using System.Collections.Generic;
using UnityEngine;

public class FracturedObject : MonoBehaviour
{
}

public class FracturedChunk : MonoBehaviour
{
	/// <summary>Support chunks hold the object up and are never broken off.</summary>
	public bool IsSupportChunk;
	public bool IsDetachedChunk;
	public readonly List<FracturedChunk> ListAdjacentChunks = new List<FracturedChunk>();

	public bool IsDestructibleChunk() => !IsSupportChunk;

	/// <summary>Frees the chunk from its object: unparented, and left to physics when it has a body.</summary>
	public void DetachFromObject(bool bCheckStructureIntegrity = true)
	{
		IsDetachedChunk = true;
		transform.parent = null;
		var body = GetComponent<Rigidbody>();
		if (body != null)
			body.isKinematic = false;
	}
}
