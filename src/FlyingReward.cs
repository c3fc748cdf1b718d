/*
 * A reward item flying from where it was launched to the counter it adds to (the header's coins,
 * trophies or fan boost). The launcher sets its speed, its initial velocity and accel; every
 * Update the item speeds up by accel and steers its velocity towards the target at accel, so it
 * first follows its launch direction, then curves in. On arrival (or after maxFlightTime, so a
 * missing target cannot keep it flying) it adds its reward and deactivates itself, which is what
 * the launching view controller waits for.
 */
using UnityEngine;

public abstract class FlyingReward : MonoBehaviour
{
    public float speed;
    public Vector3 velocity;
    public float accel;

    /// <summary>
    /// Where the item flies to; when not set, the header's counter for this reward.
    /// </summary>
    public Transform target;
    public float arriveDistance = 10f;
    public float maxFlightTime = 3f;

    [System.NonSerialized]
    private float flightTime;
    [System.NonSerialized]
    private Transform defaultTarget;

    void OnEnable()
    {
        flightTime = 0f;
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;
        flightTime += deltaTime;

        if (target == null && defaultTarget == null)
        {
            defaultTarget = GetDefaultTarget();
        }

        Transform destination = target != null ? target : defaultTarget;
        if (destination == null)
        {
            // Nowhere to go: fly on and arrive when the time is up.
            transform.position += velocity * deltaTime;
            if (flightTime >= maxFlightTime)
            {
                Arrive();
            }

            return;
        }

        Vector3 toTarget = destination.position - transform.position;
        float distance = toTarget.magnitude;

        speed += accel * deltaTime;
        Vector3 desired = distance > 0f ? toTarget * (speed / distance) : Vector3.zero;
        velocity = Vector3.MoveTowards(velocity, desired, accel * deltaTime);

        Vector3 step = velocity * deltaTime;
        bool reaches = step.magnitude >= distance && Vector3.Dot(step, toTarget) > 0f;

        if (distance <= arriveDistance || reaches || flightTime >= maxFlightTime)
        {
            transform.position = destination.position;
            Arrive();
            return;
        }

        transform.position += step;
    }

    private void Arrive()
    {
        AddReward();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Adds what this item carries to the user's stats.
    /// </summary>
    protected abstract void AddReward();

    /// <summary>
    /// The header label of the counter this reward goes to, or null.
    /// </summary>
    protected abstract Transform GetDefaultTarget();
}
