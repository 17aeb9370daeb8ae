using UnityEngine;

/// <summary>
/// Added by a game event: moves its object by moveDirection × speed per second for length seconds,
/// then removes itself. A Rigidbody's mass slows it unless ignoreMass; wiggle jitters the heading.
/// </summary>
public class MoveMe : MonoBehaviour
{
	public Vector3 moveDirection;
	public bool wiggle;
	public bool ignoreMass;
	public float speed;
	public float length;

	float timeElapsed;

	void Update()
	{
		Vector3 direction = moveDirection;
		if (wiggle)
			direction = Quaternion.Euler(0, Random.Range(-30f, 30f), 0) * direction;
		float distance = speed * Time.deltaTime;
		Rigidbody body = GetComponent<Rigidbody>();
		if (!ignoreMass && body != null)
			distance /= body.mass;
		transform.position += direction * distance;
		timeElapsed += Time.deltaTime;
		if (timeElapsed >= length)
			Destroy(this);
	}
}
