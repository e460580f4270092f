/*
 * Keeps a ship's Rigidbody rotation in step across the network with custom UNet messages instead
 * of state sync. The side driving the ship, a client with authority or the server for an AI ship,
 * sends rotation and angular velocity every 0.05 seconds. A client sends message 107; the server
 * checks ownership, measures the delay and relays message 106 to every client. The server sends
 * 106 directly for AI ships. Other instances extrapolate the received rotation by the measured
 * delay and steer toward it with a damped torque, stepping the rotation directly when far off.
 */
using UnityEngine;
using UnityEngine.Networking;

public class syncRot : NetworkBehaviour
{
    /// <summary>
    /// Seconds since the last send; it is reset after each send.
    /// </summary>
    float timeStep;
    Rigidbody rb;
    Quaternion lastRot;
    /// <summary>
    /// Set by the message handlers and cleared by the next FixedUpdate, so each message is applied
    /// once.
    /// </summary>
    bool freshRot;
    public Quaternion netRotation;
    public Vector3 netRotVelocity;
    /// <summary>
    /// Delay in milliseconds measured on the server for the owner's message; 0 for messages the
    /// server itself originates.
    /// </summary>
    public float timeStamp;
    /// <summary>
    /// Server network timestamp carried in message 106, which clients use to measure the
    /// server-to-client delay.
    /// </summary>
    public int unDecryptedTime;
    /// <summary>
    /// Set only where NetworkServer is active, so clients never take the AI sending path.
    /// </summary>
    bool isAI;

    /// <summary>
    /// Gains for seekNetRot: frequency sets the proportional gain and, together with damping, the
    /// derivative gain.
    /// </summary>
    public float damping;
    public float frequency = 0.2f;

    void Start()
    {
        rb = gameObject.GetComponent<Rigidbody>();
        if (NetworkServer.active && GetComponent<shipManager>().isAI) isAI = true;
    }


    void FixedUpdate()
    {
        if (hasAuthority || (isServer && isAI))
        {
            timeStep += Time.fixedDeltaTime;

            // Sends at most once every 0.05 seconds, about 20 messages a second.
            if (timeStep > 0.05f)
            {
                if (!isServer)
                {
                    shipRotationMsgClient2Serv msg = new shipRotationMsgClient2Serv();
                    msg.timeOut = NetworkTransport.GetNetworkTimestamp();
                    msg.ship = gameObject;
                    msg.rotation = transform.rotation;
                    msg.rotVelocity = rb.angularVelocity;

                    // 120 - 13 is message id 107, which OnShipRotationMsgClient2Serv reads.
                    NetworkManager.singleton.client.Send(120 - 13, msg);
                }
                else
                {
                    shipRotationMsgServ2Client msg = new shipRotationMsgServ2Client();
                    msg.timeOut = NetworkTransport.GetNetworkTimestamp();
                    msg.delayIn = 0;
                    msg.ship = gameObject;
                    msg.rotation = transform.rotation;
                    msg.rotVelocity = rb.angularVelocity;

                    // 120 - 14 is message id 106; delayIn is 0 because the server is the source.
                    NetworkServer.SendToAll(120 - 14, msg);
                }
                timeStep = 0f;
            }
        }
        else if (freshRot == true)
        {
            // On clients, delay is the time since the server sent its message; on the server it
            // stays 0, and timeStamp already holds the client's delay.
            int delay = 0;
            if (!isServer)
            {
                byte error;
                delay = NetworkTransport.GetRemoteDelayTimeMS(NetworkManager.singleton.client.connection.hostId,
                    NetworkManager.singleton.client.connection.connectionId, unDecryptedTime, out error);
            }

            // Extrapolates the received rotation over the total delay: angular velocity in rad/s
            // times milliseconds / 1000 gives radians, which are turned into degrees. A yaw rate
            // of 1 rad/s with 100 ms of delay turns the target about 5.7 degrees.
            netRotation = Quaternion.Euler(Mathf.Rad2Deg * netRotVelocity * (timeStamp + delay) / 1000) * netRotation;
            // More than 10 degrees off, the rotation steps at most 0.5 degrees toward the target
            // and the velocity is copied; otherwise the torque controller takes over.
            if (Quaternion.Angle(transform.rotation, netRotation) > 10)
            {
                rb.MoveRotation(Quaternion.RotateTowards(transform.rotation, netRotation, 0.5f));
                rb.angularVelocity = netRotVelocity;
            }
            else
            {
                seekNetRot();
            }
            freshRot = false;
        }
        else
        {
            seekNetRot();
        }
    }


    /// <summary>
    /// Advances the target by the last known angular velocity each physics step, then applies a
    /// proportional-derivative torque toward it. With frequency 0.2, kp = 1.2 * 1.2 * 0.25 = 0.36
    /// and kd = 0.9 * damping. The error axis times its angle in radians, minus damped velocity, is
    /// scaled by the inertia tensor in its own frame, so axes with more inertia get proportionally
    /// more torque.
    /// </summary>
    void seekNetRot()
    {
        netRotation = Quaternion.Euler(Mathf.Rad2Deg * netRotVelocity * Time.fixedDeltaTime) * netRotation;

        Quaternion q = netRotation;

        float kp = (6 * frequency) * (6 * frequency) * 0.25f;
        float kd = 4.5f * frequency * damping;
        Vector3 x;
        float xMag;
        Quaternion deltaRot = q * Quaternion.Inverse(transform.localRotation);
        deltaRot.ToAngleAxis(out xMag, out x);
        x.Normalize();
        x *= Mathf.Deg2Rad;
        Vector3 pidv = kp * x * xMag - kd * rb.angularVelocity;
        Quaternion rotInertia2World = rb.inertiaTensorRotation * transform.localRotation;
        pidv = Quaternion.Inverse(rotInertia2World) * pidv;
        pidv.Scale(rb.inertiaTensor);
        pidv = rotInertia2World * pidv;

        rb.AddRelativeTorque(pidv);

        // Beyond 5 degrees, a 0.1-degree direct step is added on top of the torque.
        if (Quaternion.Angle(transform.rotation, netRotation) > 5)
        {
            rb.MoveRotation(Quaternion.RotateTowards(transform.rotation, netRotation, 0.1f));
        }
    }

    /// <summary>
    /// Client handler for message 106: stores the server's rotation state on the ship's syncRot and
    /// flags it fresh. On the owning client the flag is never read, because FixedUpdate takes the
    /// authority branch.
    /// </summary>
    public static void OnShipRotationMsgServ2Client(NetworkMessage netMsg)
    {
        shipRotationMsgServ2Client msg = netMsg.ReadMessage<shipRotationMsgServ2Client>();

        if (msg.ship == null)
        {
            print("null ship");
            return;
        }

        msg.ship.GetComponent<syncRot>().netRotation = msg.rotation;
        msg.ship.GetComponent<syncRot>().netRotVelocity = msg.rotVelocity;
        msg.ship.GetComponent<syncRot>().timeStamp = msg.delayIn;
        msg.ship.GetComponent<syncRot>().unDecryptedTime = msg.timeOut;
        msg.ship.GetComponent<syncRot>().freshRot = true;
    }
    public static void OnShipRotationMsgClient2Serv(NetworkMessage netMsg)
    {
        shipRotationMsgServ2Client msg2 = new shipRotationMsgServ2Client();
        msg2.timeOut = NetworkTransport.GetNetworkTimestamp();

        shipRotationMsgClient2Serv msg1 = netMsg.ReadMessage<shipRotationMsgClient2Serv>();

        byte error;
        // Milliseconds between the client's send and now, computed from the timestamp the client
        // included.
        int delayIn = NetworkTransport.GetRemoteDelayTimeMS(NetworkServer.serverHostId,
                    netMsg.conn.connectionId, msg1.timeOut, out error);
        if (msg1.ship == null)
        {
            print("null ship");
            return;
        }
        // Only the connection holding client authority over this ship may turn it.
        if (msg1.ship.GetComponent<NetworkIdentity>().clientAuthorityOwner != netMsg.conn)
        {
            return;
        }
        // The server applies the owner's state itself, with delayIn as timeStamp and no further
        // delay added.
        msg1.ship.GetComponent<syncRot>().netRotation = msg1.rotation;
        msg1.ship.GetComponent<syncRot>().netRotVelocity = msg1.rotVelocity;

        msg1.ship.GetComponent<syncRot>().timeStamp = delayIn;
        msg1.ship.GetComponent<syncRot>().freshRot = true;

        msg2.ship = msg1.ship;
        msg2.rotation = msg1.rotation;
        msg2.rotVelocity = msg1.rotVelocity;
        msg2.delayIn = delayIn;

        // Relays to every connection, the sender included.
        foreach (NetworkConnection conn in NetworkServer.connections)
        {
            if (conn != null) NetworkServer.SendToClient(conn.connectionId, 120 - 14, msg2);
        }
    }


    public class shipRotationMsgClient2Serv : MessageBase
    {
        public GameObject ship;
        public Quaternion rotation;
        public Vector3 rotVelocity;
        public int timeOut;


        /// <summary>
        /// Timestamps are written as packed unsigned ints and cast back to int on reading; the
        /// field order must match Deserialize.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ship);
            writer.Write(rotation);
            writer.Write(rotVelocity);
            writer.WritePackedUInt32((uint)timeOut);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ship = reader.ReadGameObject();
            rotation = reader.ReadQuaternion();
            rotVelocity = reader.ReadVector3();
            timeOut = (int)reader.ReadPackedUInt32();
        }
    }

    public class shipRotationMsgServ2Client : MessageBase
    {
        public GameObject ship;
        public Quaternion rotation;
        public Vector3 rotVelocity;
        public int delayIn;
        public int timeOut;


        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ship);
            writer.Write(rotation);
            writer.Write(rotVelocity);
            writer.WritePackedUInt32((uint)delayIn);
            writer.WritePackedUInt32((uint)timeOut);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ship = reader.ReadGameObject();
            rotation = reader.ReadQuaternion();
            rotVelocity = reader.ReadVector3();
            delayIn = (int)reader.ReadPackedUInt32();
            timeOut = (int)reader.ReadPackedUInt32();
        }
    }

    void UNetVersion()
    {
    }

    /// <summary>
    /// Returning false and reading nothing leaves UNet's own state sync empty; rotation travels
    /// only through the messages above.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
}
