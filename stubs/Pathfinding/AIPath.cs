// Stand-in for the A* Pathfinding plug-in: the AIPath mover (with the game's setTarget) and path modifiers.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

// Follows Seeker paths to target (or a point set with setTarget(Vector3), target then null) at speed,
// in the XZ plane (through its Rigidbody's velocity, which the engine's physics step applies, when it has
// a free one), facing its way (rotation (90, yaw, 0): transform.up points ahead). Re-plans every
// repathRate while canSearch. On reaching a path's end it calls OnTargetReached(Transform target), and when
// no path is found onPathFailed(), on the components of its object.
public class AIPath : MonoBehaviour {
	public Transform target;
	public float speed = 3;
	public bool canSearch = true;
	public float repathRate = 0.5f;
	public float endReachedDistance = 10;
	public float turningSpeed = 360;
	Seeker seeker;
	Rigidbody body;
	Vector3 point;
	bool hasPoint, done, wasMoving;
	List<Vector3> path;
	int wp;
	float nextRepath;

	void Awake() {
		seeker = GetComponent<Seeker>();
		body = GetComponent<Rigidbody>();
	}

	public void setTarget(Transform t) {
		if (t != target || hasPoint) nextRepath = 0;
		target = t;
		hasPoint = false;
	}

	public void setTarget(Vector3 p) {
		if (target != null || !hasPoint || p != point) nextRepath = 0;
		target = null;
		point = p;
		hasPoint = true;
	}

	bool destination(out Vector3 d) {
		d = target != null ? target.position : point;
		return target != null || hasPoint;
	}

	static float flat(Vector3 v) { return new Vector2(v.x, v.z).magnitude; }

	public void SearchPath() {
		Vector3 d;
		if (seeker == null || !destination(out d)) return;
		nextRepath = Time.time + repathRate;
		seeker.StartPath(transform.position, d, onPathComplete);
	}

	void onPathComplete(Path p) {
		wp = 1;
		path = p.error ? null : p.vectorPath;
		done = false;
		if (p.error) SendMessage("onPathFailed", SendMessageOptions.DontRequireReceiver);
	}

	void Update() {
		Vector3 d;
		if (canSearch && Time.time >= nextRepath && destination(out d))
			SearchPath();
		bool moving = false, free = body != null && !body.isKinematic;
		Vector3 dir = Vector3.zero, velocity = Vector3.zero;
		if (path != null && !done) {
			Vector3 pos = transform.position;
			float step = speed * Time.deltaTime;
			while (wp < path.Count && step > 0) {
				Vector3 to = path[wp] - pos;
				to.y = 0;
				float len = flat(to);
				if (len > 0) dir = to / len;
				if (len <= step) { pos += to; step -= len; wp++; }
				else { pos += dir * step; step = 0; }
			}
			moving = pos != transform.position;
			if (moving) {
				velocity = free ? (pos - transform.position) / Time.deltaTime : dir * speed;
				if (!free) transform.position = pos;
				Vector3 up = transform.up;
				float yaw = Mathf.Atan2(up.x, up.z) * Mathf.Rad2Deg, turn = Mathf.Repeat(Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg - yaw + 180, 360) - 180;
				transform.rotation = Quaternion.Euler(90, yaw + Mathf.Clamp(turn, -turningSpeed * Time.deltaTime, turningSpeed * Time.deltaTime), 0);
			}
			if (wp >= path.Count || flat(path[path.Count - 1] - pos) <= endReachedDistance) {
				done = true;
				SendMessage("OnTargetReached", target, SendMessageOptions.DontRequireReceiver);
			}
		}
		if (body != null && (moving || wasMoving)) body.velocity = velocity;
		wasMoving = moving;
	}
}

namespace Pathfinding {
	// Path modifiers: held on the character objects; paths are used as searched.
	public class FunnelModifier : MonoBehaviour { }
	public class SimpleSmoothModifier : MonoBehaviour { }
}
