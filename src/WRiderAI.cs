/*
 * Moves a rider along a chain of path nodes on each physics step instead of from player input.
 * FixedUpdate calls FollowPath, which runs Move to place the rider on the segment from startPos to
 * endPos and then Simulate to pass the segment direction and progress to the rider's physics. When
 * the distance covered, nodeTime, reaches the segment length, nodeDist, NextNode advances to the
 * following node or to a node of another path gathered by the trigger callbacks. GetNode or
 * JumpToNode then set up the new segment, and a missing next node ends the path, stops the rider
 * and turns its hitboxes back on.
 */
using System.Collections.Generic;
using UnityEngine;

/* IN THIS SCRIPT: Logic for automovement for riders along a path made using WQuatadexRiderAIPath nodes. */

public class WRiderAI : MonoBehaviour {
    // ~~~ PUBLIC VARIABLES ~~~
    public WRider rider;
    public WGraffiti graffiti;

    public WQuatadexRiderAIBehaviour behaviour;
    public WQuatadexRiderAIPath currentPath;
    public WQuatadexRiderAIPathNode currentNode;
    public WQuatadexRiderAIPathNode nextNode;

    // ~~~ INTERNAL VARIABLES ~~~
    bool reverse;

    /// <summary>
    /// Nodes of other paths that the rider's triggers touched and CanSwitch accepted. AddCandidate,
    /// RemoveCandidate and ClearCandidates keep this list in step with switchCandidatePaths, which
    /// holds each candidate's path so a second node of an already listed path is refused.
    /// </summary>
    public List<WQuatadexRiderAIPathNode> switchCandidates;
    List<WQuatadexRiderAIPath> switchCandidatePaths = new List<WQuatadexRiderAIPath>();
    bool switchPaths;
    
    /// <summary>
    /// Normalised speed that Move clamps to 0..1 before scaling by behaviour.speed; GetNode lowers
    /// it at ground nodes.
    /// </summary>
    float speed;
    float speedMul;
    float capMul;
    float nodeTime;
    float nodeDist;
    /// <summary>
    /// Factor applied to nodeDir in Simulate: zero while paused, eased by the accel and stop
    /// curves, otherwise 1.
    /// </summary>
    float nodeSpeed;
    Vector3 nodeDir;
    Vector3 prevDir;
    /// <summary>
    /// Set when the next node's fakie flag differs from the rider's and the rider is not airborne,
    /// so NextNode reaches that node with a jump instead of a plain segment.
    /// </summary>
    bool turn;

    Vector3 startPos;
    Vector3 endPos;

    bool paused;


    // ~~~ CORE FUNCTIONS ~~~
    void Start() {
        Init();
    }
    public void Init() {
        // Points the system's physics sound sources at this rider's own sources.
        rider.system.sound.physics.sources = rider.sound.sources;

        // A path set in the inspector starts by teleporting the rider onto its first node.
        if (currentPath != null) AssignPath(currentPath, true);
    }
    void Hitboxes(bool enable) {
        rider.handling.misc.grind.trigger.gameObject.SetActive(enable);

        rider.handling.body.gameObject.SetActive(enable);
        rider.handling.head.gameObject.SetActive(enable);
        rider.handling.crouch.gameObject.SetActive(enable);

        // Uses the moving constraints while hitboxes are on and the tagging constraints while they
        // are off, that is, while a path is followed.
        rider.rigidBody.constraints = enable ? rider.handling.misc.moving : rider.handling.misc.tagging;
    }
    void FixedUpdate() {
        if (currentPath != null) FollowPath();
    }

    
    // ~~~ CONTROL FUNCTIONS ~~~
    void AssignPath(WQuatadexRiderAIPath path, bool teleport = false) {
        // Paths with fewer than two nodes are ignored, since a segment needs both a start and an
        // end node.
        if (path != null && path.nodes.Length > 1) {
            Hitboxes(false);

            currentPath = path;
            // Without teleport, the rider jumps from where it stands to the first switch
            // candidate, so the list must be non-empty; LookForPaths checks this before calling.
            if (teleport) {
                GetNode(path.nodes[0].transform.position, path.nodes[1]);
                // The rider leaves from the first node, so Move has a segment to follow.
                currentNode = path.nodes[0];
            }
            else JumpToNode(rider.transform.position, switchCandidates[0]);
        }
    }
    void FollowPath() {
        // Paused only zeroes nodeSpeed, so the rider stays put but Simulate still runs every step.
        if (paused) {
            nodeSpeed = 0;
        } else {
            if (currentNode != null && nextNode != null) Move();
        }

        if (currentNode != null && nextNode != null) Simulate();
    }
    public void ResetPath() {
        if (currentPath != null && currentPath.nodes.Length > 0) {
            currentNode = currentPath.nodes[0];
            if (currentNode.next != null) nextNode = currentNode.next;

            rider.Teleport(currentNode.transform.position);
            rider.Rotate(currentNode.transform.rotation);

            // Restarts progress on node 0 without touching the hitboxes or the candidate lists.
            nodeTime = 0;
            // The segment starts again from node 0.
            startPos = endPos = currentNode.transform.position;
            if (nextNode != null) endPos = nextNode.transform.position;
            nodeDir = endPos - startPos;
            nodeDist = nodeDir.magnitude;
        }
    }
    public void PausePath(bool pause = true) {
        paused = pause;
    }
    void LookForPaths() {
        if (switchCandidates.Count > 0) AssignPath(switchCandidates[0].path);
    }
    void NextNode() {
        // Carries the overshoot into the next segment: with nodeTime 5.3 and nodeDist 5, the new
        // segment starts at 0.3.
        nodeTime -= nodeDist;

        WQuatadexRiderAIPathNode current = nextNode;
        switchPaths = behaviour.switchPaths && switchCandidates.Count > 0;
        WQuatadexRiderAIPathNode next = reverse ? current.previous : current.next;
        if (switchPaths) {
            // Random.Range(0, 2) returns 0 or 1, so a listed candidate is taken on about half of
            // the nodes reached.
            switchPaths = Random.Range(0, 2) > 0;
            if (switchPaths) next = switchCandidates[Random.Range(0, switchCandidates.Count)];
        }
        currentNode = current;
        nextNode = next;
        // Keeps the previous turn value when there is no next node.
        if (next != null) turn = rider.state.fakie != next.fakie && rider.state.state != WRider.State.air;

        if (next != null && currentNode != null) {
            // A turn jumps without clearing the candidates; a null next node ends the path.
            if (turn) JumpToNode(currentNode.transform.position, next, false);
            else GetNode(currentNode.transform.position, next);
        } else PathEnd();
    }
    /// <summary>
    /// Sorting comparison on the angle between the rider-to-node vector and the segment direction;
    /// the negation puts larger angles first.
    /// </summary>
    int ByAngle(WQuatadexRiderAIPathNode a, WQuatadexRiderAIPathNode b) {
        return -Vector3.Angle(a.transform.position - rider.transform.position, nodeDir)
            .CompareTo(Vector3.Angle(b.transform.position - rider.transform.position, nodeDir));
    }
    void OnTriggerEnter(Collider other) {
        // Candidates are only gathered off the ground in the sense of not airborne; exits are
        // removed in any state so entries never go stale.
        if (rider.state.state != WRider.State.air) {
            WQuatadexRiderAIPathNode node = other.GetComponent<WQuatadexRiderAIPathNode>();
            if (node != null && CanSwitch(node)) AddCandidate(node);
        }
    }
    void OnTriggerExit(Collider other) {
        WQuatadexRiderAIPathNode node = other.GetComponent<WQuatadexRiderAIPathNode>();
        if (switchCandidates.Contains(node)) RemoveCandidate(node);
    }
    /// <summary>
    /// Accepts a node that has a successor in the walking direction, belongs to another path, is
    /// not a jump node, lies less than jumpHeight above the rider, is not already listed along with
    /// its path, and sits less than 90 degrees off the current segment direction.
    /// </summary>
    bool CanSwitch(WQuatadexRiderAIPathNode node) {
        WQuatadexRiderAIPathNode reverseNext = reverse ? node.previous : node.next;
        Vector3 dir;
        if (nextNode != null) dir = node.transform.position - nextNode.transform.position;
        else dir = node.transform.position - rider.transform.forward * (rider.state.fakie ? -1 : 1);
        return (
            reverseNext != null &&
            node.path != null &&
            node.path != currentPath &&
            node.type != WQuatadexRiderAIPathNode.NodeType.jump &&
            (node.transform.position - rider.transform.position).y < behaviour.jumpHeight &&
            !switchCandidates.Contains(node) &&
            !switchCandidatePaths.Contains(node.path) &&
            Vector3.Angle(dir, nodeDir) < 90
        );
    }
    void AddCandidate(WQuatadexRiderAIPathNode node) {
        switchCandidates.Add(node);
        switchCandidatePaths.Add(node.path);
    }
    void RemoveCandidate(WQuatadexRiderAIPathNode node) {
        switchCandidates.Remove(node);
        switchCandidatePaths.Remove(node.path);
    }
    void ClearCandidates() {
        switchCandidates.Clear();
        switchCandidatePaths.Clear();
    }
    /// <summary>
    /// Sets the next straight segment from fromPos, then fires the rider action that matches the
    /// type of the node just reached.
    /// </summary>
    void GetNode(Vector3 fromPos, WQuatadexRiderAIPathNode node) {
        startPos = fromPos;
        nextNode = node;
        endPos = node.transform.position;
        // The old direction is kept so the turn angle at a ground node can be measured.
        prevDir = nodeDir;
        nodeDir = endPos - startPos;
        nodeDist = nodeDir.magnitude;
        // Following a candidate's node switches currentPath to that node's path.
        currentPath = node.path;

        if (currentNode != null) {
            switch (currentNode.type) {
                case WQuatadexRiderAIPathNode.NodeType.ground:
                    if (rider.state.state != WRider.State.ground) rider.AILand();
                    // Subtracts 1 minus angle/180: going straight on (0 degrees) takes 1 off speed
                    // and a full reversal (180 degrees) takes nothing; Move clamps the result
                    // again.
                    speed -= 1 - Vector3.Angle(prevDir, nodeDir) / 180f;
                    break;
                case WQuatadexRiderAIPathNode.NodeType.grind:
                    if (rider.state.state != WRider.State.grind) rider.AIGrind(currentNode.grindableWaypoint);
                    break;
                case WQuatadexRiderAIPathNode.NodeType.jump:
                    rider.AIJump(nodeDir.y, behaviour.trickJumpHeight);
                    break;
                case WQuatadexRiderAIPathNode.NodeType.wallride:
                    switch (currentNode.wallride) {
                        case WQuatadexRiderAIPathNode.NodeWallride.left:
                            // Left wallrides pass the node's right vector and right wallrides pass
                            // its negation.
                            rider.AIWallride(currentNode.transform.position, currentNode.transform.right);
                            break;
                        case WQuatadexRiderAIPathNode.NodeWallride.right:
                            rider.AIWallride(currentNode.transform.position, -currentNode.transform.right);
                            break;
                    }
                    break;
                case WQuatadexRiderAIPathNode.NodeType.stop:
                    rider.AIStop();
                    break;
            }
        }

        switchPaths = behaviour.switchPaths && switchCandidates.Count > 0;
    }
    /// <summary>
    /// Unlike GetNode, this always launches a jump toward the node, recomputes reverse and fires no
    /// node-type action; clear is false only for turns.
    /// </summary>
    void JumpToNode(Vector3 fromPos, WQuatadexRiderAIPathNode node, bool clear = true) {
        startPos = fromPos;
        nextNode = node;
        endPos = node.transform.position;
        nodeDir = endPos - startPos;
        nodeDist = nodeDir.magnitude;
        reverse = Vector3.Angle(nodeDir, node.transform.forward) > 90;
        
        if (clear) ClearCandidates();
        rider.AIJump(nodeDir.y, behaviour.trickJumpHeight);
    }
    void PathEnd() {
        rider.AIStop();
        Hitboxes(true);
        currentPath = null;
        currentNode = null;
        // Zeroing the direction means the next GetNode records a zero prevDir.
        nodeDir = Vector3.zero;
    }
    void DisplayPath() {
        if (currentPath != null) {
            for (int i = 0; i < currentPath.nodes.Length - 1; i++) {
                Debug.DrawLine(currentPath.nodes[i].transform.position, currentPath.nodes[i+1].transform.position, Color.green);
            }
        }
    }
    void Move() {
        // Both multipliers blend from the ground values toward the dash values by the rider's dash
        // amount.
        speedMul = Mathf.Lerp(rider.handling.physics.ground.speed, rider.handling.physics.dash.speed, rider.state.dash);
        capMul = Mathf.Lerp(rider.handling.physics.ground.speedCap, rider.handling.physics.dash.speedCap, rider.state.dash);

        // Worked: speed 0.2, accel 0.5 and speedMul 1 give Clamp01(0.7) = 0.7, times
        // behaviour.speed 1 = 0.7.
        speed = Mathf.Clamp01(speed + behaviour.accel * speedMul) * behaviour.speed;
        nodeTime += Time.fixedDeltaTime * speed * capMul;
        // A zero-length segment counts as done at once, so there is no division by zero.
        float t = nodeDist == 0 ? 1 : (nodeTime / nodeDist);

        nodeSpeed = 1;
        if (nextNode != null) {
            // The first segment of a path eases in through accelCurve, and a segment ending at a
            // stop node eases out through stopCurve, with nodeSpeed falling as that curve rises.
            if (currentNode == currentPath.nodes[0]) {
                t = behaviour.accelCurve.Evaluate(nodeTime / nodeDist);
                nodeSpeed = t;
            } else if (nextNode.type == WQuatadexRiderAIPathNode.NodeType.stop) {
                t = behaviour.stopCurve.Evaluate(nodeTime / nodeDist);
                nodeSpeed = 1 - t;
            }
        }

        Vector3 nextPos = Vector3.Lerp(startPos, endPos, t);
        if (rider.state.state == WRider.State.air) {
            // Arc height is the curve value times jumpCurveScale times half the segment length:
            // with scale 0.25 on a 10-unit segment, a curve value of 1 lifts the rider 1.25 units.
            nextPos += (Vector3.up * behaviour.jumpCurve.Evaluate(t) * (behaviour.jumpCurveScale * nodeDist * 0.5f));
        }
        else if (rider.state.state == WRider.State.wallride) {
            switch (nextNode.wallride) {
                case WQuatadexRiderAIPathNode.NodeWallride.left:
                    // Keeps the body one collider radius off the wall, on the side given by the
                    // node's wallride setting.
                    nextPos += nextNode.transform.right * rider.handling.body.radius;
                    break;
                case WQuatadexRiderAIPathNode.NodeWallride.right:
                    nextPos -= nextNode.transform.right * rider.handling.body.radius;
                    break;
            }
        }
        else if (rider.state.state == WRider.State.ground) {
            // Snaps to landable ground with an 8-unit ray cast down from head height above the
            // lerped point; trigger colliders count as hits.
            if (Physics.Raycast(nextPos + rider.transform.up * rider.handling.head.transform.localPosition.y,
                -rider.transform.up, out RaycastHit res, 8f,
                rider.handling.misc.landableLayers, QueryTriggerInteraction.Collide)
            ) {
                nextPos = res.point;
            }
        }
        rider.transform.position = nextPos;

        if (behaviour.showPath) DisplayPath();
        // The segment only advances after the rider has been placed for this step.
        if (nodeTime >= nodeDist) NextNode();
    }
    void Simulate() {
        // Forced-up nodes pass their up vector; others pass zero.
        Vector3 forceUpRot = currentNode.forceUp ? currentNode.transform.up : Vector3.zero;
        rider.AIPhysUpdate(nodeDir * nodeSpeed, nodeTime, currentNode.dash, turn, forceUpRot);
    }
}

/// <summary>
/// Tuning per AI rider: path switching, path drawing, speed and acceleration, the height limit for
/// switch candidates, trick jump height and the easing curves.
/// </summary>
[System.Serializable]
public class WQuatadexRiderAIBehaviour {
    public bool switchPaths;
    public bool showPath;
    public float speed = 1f;
    public float accel = 0.5f;
    public float jumpHeight = 8f;
    public float trickJumpHeight = 6f;
    public AnimationCurve accelCurve;
    public AnimationCurve jumpCurve;
    public AnimationCurve stopCurve;
    public float jumpCurveScale = 0.25f;
}
