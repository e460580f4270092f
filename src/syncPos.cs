/*
 * Keeps networked ship rigidbodies in step. The authoritative instance, meaning the owning client
 * or the server for AI or unowned ships, samples its pose about every 0.1 s; clients send it to
 * the server as message 102, and the server sends it to all as 101. The static handlers store the
 * received pose and mark it fresh. Other instances extrapolate it by measured latency, advance it
 * by its velocities each physics step, and steer toward it with PD accelerations, snapping past 2
 * units of error. The server relays a client's update only if that client owns the ship.
 */
using UnityEngine;
using UnityEngine.Networking;

public class syncPos : NetworkBehaviour
{
    /// <summary>
    /// PD gains: kp and kd for position, kpr and kdr for rotation.
    /// </summary>
    public float kp = .1f, kd = .1f, kpr = .1f, kdr = .5f;

    public Quaternion netRotation;
    public Vector3 netRotVelocity;
    public Vector3 netPosition;
    public Vector3 netVelocity;

    /// <summary>
    /// Milliseconds of delay already measured for the latest pose: the client-to-server leg for
    /// relayed updates, 0 for server-owned ships.
    /// </summary>
    public float timeStamp;
    private double messageTime;
    private float timeStep;
    /// <summary>
    /// Sender's network timestamp from the last server message, used by clients to measure the
    /// server-to-client delay.
    /// </summary>
    public int unDecryptedTime;

    private Rigidbody rb;

    /// <summary>
    /// Set by the message handlers; FixedUpdate extrapolates once and clears it.
    /// </summary>
    public bool freshPos = false;
    private float sendRateScale = 2;

    [SerializeField]
    private float velocitySeekGain;
    [SerializeField]
    private float angVelocitySeekGain;

    private Vector3 bonusAngularVelocity;

    [SerializeField]
    private Vector3 positionError;

    /// <summary>
    /// Counts hard snaps made by seekNetPos.
    /// </summary>
    [SerializeField]
    private int snaps;

    [SerializeField]
    private float maxAngle;
    /// <summary>
    /// Receives netRotation; its local Euler angles, relative to its parent, are read as the
    /// rotation error.
    /// </summary>
    [SerializeField]
    private Transform idealRot;
    private Vector3 lastAngleE;
    private Vector3 lastE;

    private NetworkIdentity nID;

    private bool isAI;

    //timetable vars
    private float[] timeTable;

    private void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody>();
        nID = GetComponent<NetworkIdentity>();

        // Starting from the current pose keeps a non-authoritative instance from seeking toward
        // the origin before its first message.
        netPosition = transform.position;
        netRotation = transform.rotation;
    }

    private void Start()
    {
        if (NetworkServer.active && GetComponent<shipManager>().isAI)
        {
            isAI = true;
        }
        BuildTimeTable();
    }

    [ServerCallback]
    public void BuildTimeTable()
    {
        if (!NetworkServer.active)
            return;

        // One entry per server connection at the time of the call; left null on clients.
        timeTable = new float[NetworkServer.connections.Count];
    }

    private void FixedUpdate()
    {
        if (!NetworkManager.singleton.isNetworkActive)
            return;

        // On the authoritative side this instance sends, and every other instance seeks. The send
        // interval is 0.05 * sendRateScale = 0.1 s.
        if (hasAuthority || (isServer & (isAI || (nID.clientAuthorityOwner == null))))
        {
            timeStep += Time.fixedDeltaTime;

            // Mirroring the transform keeps the net state current while this side is
            // authoritative.
            netPosition = transform.position;
            netRotation = transform.rotation;

            //package and send out ship position
            if (!isServer)
            {
                if (timeStep > (.05f * sendRateScale))
                {
                    shipPositionMsgClient2Serv msg = new shipPositionMsgClient2Serv();
                    msg.ship = gameObject;
                    msg.position = transform.position;
                    msg.velocity = rb.velocity;
                    msg.rotation = transform.rotation;
                    msg.rotVelocity = rb.angularVelocity;
                    msg.timeOut = NetworkTransport.GetNetworkTimestamp();
                    NetworkManager.singleton.client.Send(102, msg);
                    timeStep = 0;
                }
            }
            else
            {
                if (timeStep > (.05f * sendRateScale))
                {
                    shipPositionMsgServ2Client msg = new shipPositionMsgServ2Client();
                    msg = BuildPacketOnServerOwnedShip();
                    NetworkServer.SendToAll(101, msg);

                    timeStep = 0;
                }
            }
        }
        else
        { //seek ship
            if (freshPos)
            {
                int delay = 0;
                if (!isServer)
                {
                    byte receiveError;
                    delay = NetworkTransport.GetRemoteDelayTimeMS(NetworkManager.singleton.client.connection.hostId,
                                                                                NetworkManager.singleton.client.connection.connectionId,
                                                                                unDecryptedTime,
                                                                                out receiveError);

                }

                // Extrapolate by total latency: velocity (0, 0, 10) with a 40 ms client-to-server
                // leg and 60 ms server-to-client gives 100 ms, moving the pose 1 unit along z.
                netPosition += netVelocity * (delay + timeStamp) / 1000;
                // rotVelocity is in rad/s about world axes and is converted to degrees for Euler.
                netRotation = Quaternion.Euler(Mathf.Rad2Deg * netRotVelocity * (timeStamp + delay) / 1000) * netRotation;
                freshPos = false;
            }


            //make the necessary moves
            seekNetPos();
            seekNetRot();

        }


    }

    private void checkForBigSnap()
    {
        if ((netPosition - transform.position).magnitude > 10)
        {
            rb.velocity = netVelocity;
            rb.MovePosition(netPosition);
            rb.angularVelocity = netRotVelocity;
            rb.MoveRotation(netRotation);
        }

        if (Quaternion.Angle(transform.rotation, netRotation) > 10)
        {
            rb.MoveRotation(Quaternion.RotateTowards(transform.rotation, netRotation, .5f));
            rb.angularVelocity = netRotVelocity;
        }

    }

    private void seekNetPos()
    {
        // Dead reckoning: between messages the target keeps moving at the last received velocity.
        netPosition += netVelocity * Time.fixedDeltaTime;
        positionError = netPosition - transform.position;

        // Squared error above 4 means more than 2 units. The body is teleported to the target with
        // its velocities, and the error is zeroed so no force follows.
        if (positionError.sqrMagnitude > 4)
        {
            snaps++;
            transform.position = netPosition;
            transform.rotation = netRotation;
            positionError = Vector3.zero;
            rb.velocity = netVelocity;
            rb.angularVelocity = netRotVelocity;
        }

        //think of it as perfect matching velocities in the default calculation, then we just need to pd on position
        rb.AddForce(positionError * kp - kd * (lastE - positionError), ForceMode.Acceleration);


        // Kept for the next step's damping term, which uses the raw per-step change: with kp = kd
        // = 0.1 and error 1 then 0.8, acceleration is 0.08 - 0.02 = 0.06; ForceMode.Acceleration
        // ignores mass.
        lastE = positionError;

    }

    private void seekNetRot()
    {
        //shortest route isn't taken on local hosts
        netRotation = Quaternion.Euler(netRotVelocity * Time.fixedDeltaTime * Mathf.Rad2Deg) * netRotation;
        // Mirroring the target into idealRot turns it into local Euler angles, which lie in
        // 0..360.
        idealRot.rotation = netRotation;

        //clamp and normalize angle errors.
        Vector3 angleError = idealRot.localEulerAngles;

        // Fold each angle into -180..180 so the error takes the short way: 350 becomes -10.
        if (angleError.x > 180)
            angleError.x -= 360;
        if (angleError.y > 180)
            angleError.y -= 360;
        if (angleError.z > 180)
            angleError.z -= 360;

        // Clamping caps the corrective torque for large errors.
        angleError.x = Mathf.Clamp(angleError.x, -maxAngle, maxAngle);
        angleError.y = Mathf.Clamp(angleError.y, -maxAngle, maxAngle);
        angleError.z = Mathf.Clamp(angleError.z, -maxAngle, maxAngle);

        // Proportional term in radians: a 10 degree error with kpr 0.1 gives about 0.0175.
        bonusAngularVelocity = angleError * kpr * Mathf.Deg2Rad;

        // AddRelativeTorque applies it about this body's own axes; the damping term uses the
        // change in clamped error since the last step.
        rb.AddRelativeTorque(bonusAngularVelocity - kdr * (lastAngleE - angleError), ForceMode.Acceleration);

        lastAngleE = angleError;

    }

    public void IncrementTimeTable()
    {
        for(int i = 0; i < timeTable.Length; i++)
        {
            timeTable[i] += Time.fixedDeltaTime;
        }
    }

    public class shipPositionMsgClient2Serv : MessageBase
    {
        public GameObject ship;
        public Vector3 position;
        public Vector3 velocity;

        public Quaternion rotation;
        public Vector3 rotVelocity;

        public int timeOut;

        /// <summary>
        /// Deserialize must read the fields in the same order they are written here.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ship);
            writer.Write(position);
            writer.Write(velocity);
            writer.Write(rotation);
            writer.Write(rotVelocity);
            writer.WritePackedUInt32((uint)timeOut);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ship = reader.ReadGameObject();
            position = reader.ReadVector3();
            velocity = reader.ReadVector3();
            rotation = reader.ReadQuaternion();
            rotVelocity = reader.ReadVector3();
            timeOut = (int)reader.ReadPackedUInt32();
        }
    }

    public class shipPositionMsgServ2Client : MessageBase
    {
        public GameObject ship;
        public Vector3 position;
        public Vector3 velocity;

        public Quaternion rotation;
        public Vector3 rotVelocity;

        public int delayIn;
        public int timeOut;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ship);
            writer.Write(position);
            writer.Write(velocity);
            writer.Write(rotation);
            writer.Write(rotVelocity);
            // delayIn sits between rotVelocity and timeOut, matching Deserialize.
            writer.WritePackedUInt32((uint)delayIn);
            writer.WritePackedUInt32((uint)timeOut);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ship = reader.ReadGameObject();
            position = reader.ReadVector3();
            velocity = reader.ReadVector3();
            rotation = reader.ReadQuaternion();
            rotVelocity = reader.ReadVector3();
            delayIn = (int)reader.ReadPackedUInt32();
            timeOut = (int)reader.ReadPackedUInt32();
        }
    }

    /// <summary>
    /// Runs on clients for message 101. The owning client also receives relays of its own ship, but
    /// its FixedUpdate takes the authority branch and overwrites these values from its transform.
    /// </summary>
    public static void OnShipPositionMsgServ2Client(NetworkMessage netMsg)
    {

        //static from client, so no corrections, treated like two player : AI
        shipPositionMsgServ2Client msg = netMsg.ReadMessage<shipPositionMsgServ2Client>();
        // A null ship, as when the referenced object isn't found on this client, is logged and
        // dropped.
        if (msg.ship == null)
        {
            print("null ship");
            return;
        }

        syncPos s = msg.ship.GetComponent<syncPos>();
        s.netRotation = msg.rotation;
        s.netRotVelocity = msg.rotVelocity;
        s.netPosition = msg.position;
        s.netVelocity = msg.velocity;
        // timeStamp gets the delay already measured upstream; unDecryptedTime gets the server's
        // send time, which FixedUpdate turns into the downstream delay.
        s.timeStamp = msg.delayIn;
        s.unDecryptedTime = msg.timeOut;

        s.freshPos = true;

    }

    /// <summary>
    /// Runs on the server for message 102: stores the client's pose with its measured delay, then
    /// relays it to everyone.
    /// </summary>
    public static void OnShipPositionMsgClient2Serv(NetworkMessage netMsg)
    {

        shipPositionMsgClient2Serv msg = netMsg.ReadMessage<shipPositionMsgClient2Serv>();

        byte receiveError;
        //since client based, calculate the time elapsed since the client sent the message
        int delayIn = NetworkTransport.GetRemoteDelayTimeMS(NetworkServer.serverHostId, netMsg.conn.connectionId, msg.timeOut, out receiveError);

        if (msg.ship == null)
        {
            print("null ship");
            return;
        }

        syncPos s = msg.ship.GetComponent<syncPos>();
        // Only the connection that owns the ship may move it; anything else is ignored.
        if (s == null || s.nID == null || s.nID.clientAuthorityOwner != netMsg.conn)
        {
            return;
        }

        s.netRotation = msg.rotation;
        s.netRotVelocity = msg.rotVelocity;
        s.netPosition = msg.position;
        s.netVelocity = msg.velocity;
        s.timeStamp = delayIn;
        s.freshPos = true;

        // The built packet's pose fields are then overwritten with the client's, so the relay
        // carries the client's state, its delay and a new send timestamp.
        shipPositionMsgServ2Client newMsg = s.BuildPacketOnServerOwnedShip(true);
        newMsg.timeOut = NetworkTransport.GetNetworkTimestamp();

        newMsg.ship = msg.ship;
        newMsg.rotation = msg.rotation;
        newMsg.rotVelocity = msg.rotVelocity;
        newMsg.position = msg.position;
        newMsg.velocity = msg.velocity;
        newMsg.delayIn = delayIn;
        NetworkServer.SendToAll(101, newMsg);
    }

    /// <summary>
    /// Snapshots this ship's current rigidbody pose with a send timestamp; delayIn stays 0 unless
    /// the caller sets it, as the relay does.
    /// </summary>
    private shipPositionMsgServ2Client BuildPacketOnServerOwnedShip(bool inAndOut = false)
    {
        shipPositionMsgServ2Client msg = new shipPositionMsgServ2Client();
        msg.ship = gameObject;
        msg.position = transform.position;
        msg.velocity = rb.velocity;
        msg.rotation = transform.rotation;
        msg.rotVelocity = rb.angularVelocity;

        if (!inAndOut)
        {
            msg.delayIn = 0;
        }

        msg.timeOut = NetworkTransport.GetNetworkTimestamp();
        return msg;
    }

}
