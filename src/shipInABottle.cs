/*
 * Builds a new airship from a stored template. It instantiates the network manager's first spawn
 * prefab at nodePrefab's pose and copies the template's Rigidbody mass, center of mass and
 * inertia. Then it clones each part listed in the template's shipProps under the new node, keeping
 * its local pose and props, and moves the node to globalPosition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;

[System.Serializable]
public class bottledShip
{
    public List<GameObject> parts = new List<GameObject>();
    /// <summary>
    /// Template root; buildAirship reads its shipProps parts and Rigidbody settings.
    /// </summary>
    public GameObject shipNode = new GameObject();
}

public class shipInABottle : MonoBehaviour
{

    private void Awake()
    {

    }

    public GameObject buildAirship(GameObject nodePrefab, bottledShip ship, Vector3 globalPosition)
    {
        // An object tagged "network" with a NetworkManager must exist.
        NetworkManager net = GameObject.FindGameObjectWithTag("network").GetComponent<NetworkManager>();
        shipPart[] parts = ship.shipNode.GetComponent<shipProps>().parts;
        GameObject airshipNode = Instantiate(net.spawnPrefabs[0], nodePrefab.transform.position, nodePrefab.transform.rotation);


        //Reapply rigidbody configuration
        airshipNode.GetComponent<Rigidbody>().mass = ship.shipNode.GetComponent<Rigidbody>().mass;
        airshipNode.GetComponent<Rigidbody>().centerOfMass = ship.shipNode.GetComponent<Rigidbody>().centerOfMass;
        airshipNode.GetComponent<Rigidbody>().inertiaTensor = ship.shipNode.GetComponent<Rigidbody>().inertiaTensor;


        List<shipPart> copies = new List<shipPart>();
        foreach(shipPart p in parts)
        {
            GameObject o = Instantiate<GameObject>(p.gameObject, p.transform.position, p.transform.rotation);
            o.transform.parent = airshipNode.transform;
            // The local pose is set again after parenting, so each clone sits where it did on the
            // template node.
            o.transform.localPosition = p.transform.localPosition;
            o.transform.localRotation = p.transform.localRotation;
            
            o.GetComponent<shipPart>().props = p.props;
            copies.Add(o.GetComponent<shipPart>());
        }

        airshipNode.GetComponent<shipProps>().parts = copies.ToArray();
        // The node is moved last, once the parts are attached, so they move with it.
        airshipNode.transform.position = globalPosition;

        airshipNode.name = "new Airship";
        return airshipNode;
    }

    
}
