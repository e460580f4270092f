/*
 * Keeps undo snapshots of a build cube. When createBackup gets reason 2, it discards any clones
 * ahead of the current position and saves a new inactive clone. Every call records this object and
 * its reason in garage's shared undo lists, and older entries are removed once those lists pass
 * 100. Clones are flagged isBackup, and only a cube that is not a backup destroys its clones when
 * it is itself destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
 
public class hitpoints : MonoBehaviour {

    public List<Vector3> cardinal = new List<Vector3>(); //direction of playable surface, front/back/left/right/up/down

    public List<GameObject> backup = new List<GameObject>(); //ordered list of backup objects

    public GameObject garageFunctions;
	public int ObjID;
	public int wave;
    public int[] cardinalMask;

    public bool isBackup;
	public int backupCt;
    public bool inMaj;
    


    void Awake()
    {
		loadPresets();
	}

	void loadPresets()
    {
	}

    void Start()
    {
        if (!isBackup)
            backupCt = -1;
    }

	public void createBackup(int reason)
    {
        if (reason == 2) //new cube, delete existing backups
        {
            if (backupCt + 1 < backup.Count())
            {
                //delete any backups ahead of current backup position
                for (int i = (backupCt + 1); i < backup.Count(); i++)
                    Destroy(backup[i]);
                // This removes the Count - backupCt - 1 entries after the current position. For
                // example, Count 5 with backupCt 1 removes indices 2 to 4.
                backup.RemoveRange((backupCt + 1), (backup.Count()- backupCt - 1));
            }
            
            backupCt++;
            backup.Add(Instantiate(this.gameObject));
            this.backup[backupCt].GetComponent<hitpoints>().isBackup = true;
            // The colour is rebuilt from r, g and b only, so alpha resets to 1, the default of the
            // three-argument constructor.
            this.backup[backupCt].GetComponent<Renderer>().material.color = new Color(this.backup[backupCt].GetComponent<Renderer>().material.color.r, this.backup[backupCt].GetComponent<Renderer>().material.color.g, this.backup[backupCt].GetComponent<Renderer>().material.color.b);
            // Clones stay inactive, and the trimming below destroys only inactive entries, which
            // it treats as stored backups and not cubes in use.
            this.backup[backupCt].SetActive(false);
        }

        //add to list of undoable actions
        garage.undoCubes.Add(this.gameObject);
        garage.undoReason.Add(reason);

        int parityCt = garage.undoCubes.Count();

        if (parityCt > 100)
        {
            for (int i = 0; i < (parityCt-100); i++)
            {
                if (garage.undoCubes[i]!=null && !garage.undoCubes[i].activeSelf) //if out of bounds and not in use
                    Destroy(garage.undoCubes[i]);//destroy backups
                garage.undoCubes.RemoveAt(i);//purge entry
                garage.undoReason.RemoveAt(i);
            }
        }
    }
    private void OnDestroy()
    {
        if (!isBackup)
            foreach (var copy in this.backup)
                Destroy(copy);
    }
}
