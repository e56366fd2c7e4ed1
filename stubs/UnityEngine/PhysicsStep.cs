// Part of the UnityEngine stand-in, no counterpart in Unity: the fixed step that Physics.Simulate runs.
// Each top Rigidbody that is not kinematic gets its velocities from the forces (Rigidbody.ApplyForces) and then moves in
// substeps, each no longer than half the width of its narrowest collider along the motion, so that it cannot pass
// through a box.
// After each substep a body inside a collider that is not a trigger is pushed out along the contact normal and its
// contact point loses the speed it had into the surface (no bounce, Unity's default friction 0.6) by an impulse at that
// point, which turns the body as well; two bodies share the push by their masses.
// The colliders of a body are all those on its object and below it, the ragdoll's parts included. As in Unity, a pair
// counts only if one side has a rigidbody, a pair with a trigger is only reported, and kinematic and static colliders
// do not collide with each other. After the step, each pair that touches now and did not at the last step is reported:
// OnCollisionEnter(Collision) or OnTriggerEnter(Collider) to the scripts of each collider's object and of its
// rigidbody's object when that is another, disabled scripts included.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsStep
    {
        // Unity's default contact offset: boxes this close count as touching.
        private const float ContactOffset = 0.01f;
        private const float Friction = 0.6f;
        private const int MaxSubsteps = 32;

        // Every collider in the scene, its box now and at the start of the substep, and the index of the body that moves
        // it (-1 for a static one).
        private static readonly List<Collider> colliders = new List<Collider>();
        private static readonly List<PhysicsBox> boxes = new List<PhysicsBox>();
        private static readonly List<Vector3> previousCenters = new List<Vector3>();
        private static readonly List<int> owners = new List<int>();
        private static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        private static readonly List<List<int>> shapes = new List<List<int>>();

        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        private static HashSet<(Collider, Collider)> touchingNow = new HashSet<(Collider, Collider)>();
        private static readonly List<(Collider self, Collider other, Vector3 point, Vector3 normal, Vector3 selfVelocity, Vector3 otherVelocity)> newCollisions
            = new List<(Collider, Collider, Vector3, Vector3, Vector3, Vector3)>();
        private static readonly List<(Collider, Collider)> newTriggers = new List<(Collider, Collider)>();

        internal static void Forget()
        {
            touching.Clear();
            touchingNow.Clear();
            newCollisions.Clear();
            newTriggers.Clear();
            colliders.Clear();
            bodies.Clear();
        }

        internal static void Run(float dt)
        {
            Gather(dt);
            int substeps = Substeps(dt);
            float h = dt / substeps;
            for (int s = 0; s < substeps; s++)
            {
                for (int i = 0; i < bodies.Count; i++)
                {
                    if (!bodies[i].isKinematic)
                        Move(i, h);
                }
                for (int i = 0; i < bodies.Count; i++)
                {
                    if (!bodies[i].isKinematic || s == 0)
                        Test(i);
                }
            }
            HashSet<(Collider, Collider)> last = touching;
            touching = touchingNow;
            touchingNow = last;
            touchingNow.Clear();
            var collisions = newCollisions.ToArray();
            var triggers = newTriggers.ToArray();
            newCollisions.Clear();
            newTriggers.Clear();
            colliders.Clear();
            bodies.Clear();
            foreach (var c in collisions)
            {
                SendCollision(c.self, c.other, c.point, c.normal, c.otherVelocity - c.selfVelocity);
                SendCollision(c.other, c.self, c.point, -c.normal, c.selfVelocity - c.otherVelocity);
            }
            foreach (var t in triggers)
            {
                SendTrigger(t.Item1, t.Item2);
                SendTrigger(t.Item2, t.Item1);
            }
        }

        // The scene's colliders and top rigidbodies; the dynamic ones get their velocities for the step.
        private static void Gather(float dt)
        {
            colliders.Clear();
            boxes.Clear();
            previousCenters.Clear();
            owners.Clear();
            bodies.Clear();
            shapes.Clear();
            foreach (GameObject go in EngineHost.objects)
            {
                if (go.destroyed || go.isAsset || !go.activeInHierarchy)
                    continue;
                foreach (Component component in go.components)
                {
                    var body = component as Rigidbody;
                    if (body != null && !body.destroyed)
                    {
                        if (TopBody(go.transform) == body)
                        {
                            if (!body.isKinematic)
                                body.ApplyForces(dt);
                            bodies.Add(body);
                            shapes.Add(new List<int>());
                        }
                        else
                        {
                            body.ClearForces();
                        }
                    }
                    var c = component as Collider;
                    if (c != null && c.InScene)
                        colliders.Add(c);
                }
            }
            foreach (Collider c in colliders)
            {
                int owner = bodies.IndexOf(TopBody(c.transform));
                owners.Add(owner);
                if (owner >= 0)
                    shapes[owner].Add(boxes.Count);
                PhysicsBox box = c.WorldBox();
                boxes.Add(box);
                previousCenters.Add(box.center);
            }
        }

        // The highest Rigidbody on this object or above it.
        private static Rigidbody TopBody(Transform t)
        {
            Rigidbody top = null;
            for (; t != null; t = t.parentTransform)
            {
                Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                if (body != null)
                    top = body;
            }
            return top;
        }

        // Enough substeps that no dynamic body moves further in one than half the width of its narrowest collider
        // along its motion.
        private static int Substeps(float dt)
        {
            int substeps = 1;
            for (int i = 0; i < bodies.Count; i++)
            {
                Rigidbody body = bodies[i];
                float distance = body.velocity.magnitude * dt;
                if (body.isKinematic || distance <= 0f || shapes[i].Count == 0)
                    continue;
                Vector3 direction = body.velocity.normalized;
                float narrowest = float.PositiveInfinity;
                foreach (int k in shapes[i])
                    narrowest = Mathf.Min(narrowest, boxes[k].Radius(direction));
                int needed = Mathf.CeilToInt(distance / Mathf.Max(narrowest, 0.005f));
                substeps = Mathf.Max(substeps, Mathf.Min(needed, MaxSubsteps));
            }
            return substeps;
        }

        private static void Move(int i, float h)
        {
            Rigidbody body = bodies[i];
            Transform t = body.transform;
            Vector3 w = body.angularVelocity;
            float angle = w.magnitude * h * Mathf.Rad2Deg;
            t.position += body.velocity * h;
            if (angle > 0f)
            {
                Quaternion q = Quaternion.AngleAxis(angle, w) * t.rotation;
                float length = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                t.rotation = new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
            }
            foreach (int k in shapes[i])
            {
                previousCenters[k] = boxes[k].center;
                boxes[k] = colliders[k].WorldBox();
            }
        }

        // The colliders of body i against all colliders of other bodies and the static ones; a pair of two bodies is
        // tested from the first one.
        private static void Test(int i)
        {
            bool kinematic = bodies[i].isKinematic;
            foreach (int k in shapes[i])
            {
                for (int j = 0; j < colliders.Count; j++)
                {
                    int other = owners[j];
                    if (other == i || (other >= 0 && other < i && (!bodies[other].isKinematic || kinematic)))
                        continue;
                    if (other > i && kinematic && !bodies[other].isKinematic)
                        continue;
                    Pair(k, j, kinematic && (other < 0 || bodies[other].isKinematic));
                }
            }
        }

        // Collider k of a body against collider j. Between kinematic and static colliders only triggers count.
        private static void Pair(int k, int j, bool triggersOnly)
        {
            Collider a = colliders[k], b = colliders[j];
            if (!a || !b || !boxes[k].BoundsOverlap(boxes[j], ContactOffset))
                return;
            if (a.isTrigger || b.isTrigger)
            {
                if (PhysicsBox.Overlap(boxes[k], boxes[j], 0f) && Touch(a, b))
                    newTriggers.Add((a, b));
                return;
            }
            if (triggersOnly)
                return;
            Rigidbody bodyA = bodies[owners[k]];
            Rigidbody bodyB = owners[j] >= 0 && !bodies[owners[j]].isKinematic ? bodies[owners[j]] : null;
            Vector3 free = bodyB == null ? bodyA.FreeAxes : Vector3.one;
            Vector3 normal, pushDirection;
            float depth, pushDistance;
            if (!PhysicsBox.Penetration(boxes[k], boxes[j], previousCenters[k] - previousCenters[j], ContactOffset, free,
                out normal, out depth, out pushDirection, out pushDistance))
                return;
            // A contact starts when the boxes overlap and goes on while they stay within the contact offset.
            if (depth <= 0f)
            {
                if (touching.Contains((a, b)) || touching.Contains((b, a)))
                    touchingNow.Add((a, b));
                return;
            }
            bool started = Touch(a, b);
            Vector3 velocityA = bodyA.velocity, velocityB = bodyB != null ? bodyB.velocity : Vector3.zero;
            Separate(owners[k], bodyB != null ? owners[j] : -1, normal, depth, pushDirection, pushDistance);
            // The point is taken once the boxes are apart again, so that it lies on the surfaces.
            Vector3 point = PhysicsBox.ContactPoint(boxes[k], boxes[j], normal, ContactOffset);
            Resolve(owners[k], bodyB != null ? owners[j] : -1, point, normal);
            if (started)
                newCollisions.Add((a, b, point, normal, velocityA, velocityB));
        }

        // Records that the pair touches at this step; true if it did not at the last one.
        private static bool Touch(Collider a, Collider b)
        {
            if (!touchingNow.Add((a, b)) || touchingNow.Contains((b, a)))
                return false;
            return !touching.Contains((a, b)) && !touching.Contains((b, a));
        }

        // Pushes body ia (and ib, unless -1) out of the overlap.
        private static void Separate(int ia, int ib, Vector3 normal, float depth, Vector3 pushDirection, float pushDistance)
        {
            Rigidbody a = bodies[ia];
            Rigidbody b = ib >= 0 ? bodies[ib] : null;
            float inverseA = a.InverseMass, inverseB = b != null ? b.InverseMass : 0f, share = inverseA / (inverseA + inverseB);
            if (b == null)
            {
                Shift(ia, pushDirection * pushDistance);
            }
            else
            {
                Shift(ia, a.FreeMotion(normal * depth * share));
                Shift(ib, b.FreeMotion(-normal * depth * (1f - share)));
            }
        }

        // Takes away the speed of the contact point into the contact, with friction, by an impulse at that point: as in
        // Unity, it turns each body as well as moving it, by the body's inertia about its position.
        private static void Resolve(int ia, int ib, Vector3 point, Vector3 normal)
        {
            Rigidbody a = bodies[ia];
            Rigidbody b = ib >= 0 ? bodies[ib] : null;
            Vector3 armA = point - a.transform.position, armB = b != null ? point - b.transform.position : Vector3.zero;
            Vector3 turnA = InverseInertia(ia), turnB = b != null ? InverseInertia(ib) : Vector3.zero;
            Vector3 relative = PointVelocity(a, armA) - (b != null ? PointVelocity(b, armB) : Vector3.zero);
            float into = Vector3.Dot(relative, normal);
            if (into >= 0f)
                return;
            float impulse = -into / (Resistance(a, turnA, armA, normal) + (b != null ? Resistance(b, turnB, armB, normal) : 0f));
            Vector3 tangent = relative - normal * into;
            float slide = tangent.magnitude;
            Vector3 change = normal * impulse;
            if (slide > 1e-6f)
            {
                tangent /= slide;
                float resistance = Resistance(a, turnA, armA, tangent) + (b != null ? Resistance(b, turnB, armB, tangent) : 0f);
                change -= tangent * Mathf.Min(slide / resistance, Friction * impulse);
            }
            Push(a, turnA, armA, change);
            if (b != null)
                Push(b, turnB, armB, -change);
        }

        private static Vector3 PointVelocity(Rigidbody body, Vector3 arm)
        {
            return body.velocity + Vector3.Cross(body.angularVelocity, arm);
        }

        // How much the point's speed along a direction changes for a unit impulse there (inverseInertia: the body's, from
        // InverseInertia).
        private static float Resistance(Rigidbody body, Vector3 inverseInertia, Vector3 arm, Vector3 direction)
        {
            Vector3 turn = Vector3.Scale(inverseInertia, Vector3.Cross(arm, direction));
            return Vector3.Dot(body.FreeMotion(direction), direction) * body.InverseMass + Vector3.Dot(Vector3.Cross(turn, arm), direction);
        }

        private static void Push(Rigidbody body, Vector3 inverseInertia, Vector3 arm, Vector3 impulse)
        {
            body.velocity = body.FreeMotion(body.velocity + impulse * body.InverseMass);
            Vector3 turn = body.angularVelocity + Vector3.Scale(inverseInertia, Vector3.Cross(arm, impulse));
            body.angularVelocity = Vector3.ClampMagnitude(turn, Mathf.Max(0f, body.maxAngularVelocity));
        }

        // The inverse of the body's inertia about its position along the world axes (0 along an axis it may not turn
        // about): its solid boxes share its mass by their volumes, as in Unity's inertia tensor from the colliders.
        private static Vector3 InverseInertia(int i)
        {
            Rigidbody body = bodies[i];
            Vector3 pivot = body.transform.position, inertia = Vector3.zero;
            float volume = 0f;
            foreach (int k in shapes[i])
            {
                if (!colliders[k].isTrigger)
                    volume += boxes[k].extents.x * boxes[k].extents.y * boxes[k].extents.z;
            }
            foreach (int k in shapes[i])
            {
                if (colliders[k].isTrigger)
                    continue;
                PhysicsBox box = boxes[k];
                Vector3 e = box.extents, d = box.center - pivot;
                float mass = volume > 0f ? body.mass * e.x * e.y * e.z / volume : body.mass / shapes[i].Count;
                Vector3 own = new Vector3(e.y * e.y + e.z * e.z, e.x * e.x + e.z * e.z, e.x * e.x + e.y * e.y) * (mass / 3f);
                for (int n = 0; n < 3; n++)
                {
                    Vector3 axis = box.Axis(n);
                    inertia += Vector3.Scale(axis, axis) * (n == 0 ? own.x : n == 1 ? own.y : own.z);
                }
                inertia += (Vector3.one * d.sqrMagnitude - Vector3.Scale(d, d)) * mass;
            }
            Vector3 free = body.FreeRotation(Vector3.one);
            return new Vector3(Inverse(inertia.x) * free.x, Inverse(inertia.y) * free.y, Inverse(inertia.z) * free.z);
        }

        private static float Inverse(float value)
        {
            return value > 1e-6f ? 1f / value : 0f;
        }

        private static void Shift(int i, Vector3 delta)
        {
            if (delta == Vector3.zero)
                return;
            bodies[i].transform.position += delta;
            foreach (int k in shapes[i])
            {
                PhysicsBox box = boxes[k];
                box.center += delta;
                boxes[k] = box;
            }
        }

        private static void SendCollision(Collider self, Collider other, Vector3 point, Vector3 normal, Vector3 relativeVelocity)
        {
            if (!self || !other)
                return;
            Rigidbody otherBody = other.AttachedRigidbody();
            var collision = new Collision
            {
                collider = other,
                gameObject = otherBody != null ? otherBody.gameObject : other.gameObject,
                contacts = new[] { new ContactPoint { point = point, normal = normal } },
                relativeVelocity = relativeVelocity
            };
            Send(self, "OnCollisionEnter", collision);
        }

        private static void SendTrigger(Collider self, Collider other)
        {
            if (self && other)
                Send(self, "OnTriggerEnter", other);
        }

        private static void Send(Collider self, string message, object value)
        {
            GameObject go = self.gameObject;
            Rigidbody body = self.AttachedRigidbody();
            go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != go && body.gameObject)
                body.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
        }
    }
}
