/*
 * Runs the vehicle assembly screen, where each joining device gets a slot with a preview vehicle,
 * a rotating slot parent and a UI box. One slot index is shared by spawnTransforms,
 * assemblyUIBoxes and vehicleConfigs and is kept per device in positionIndexByDeviceId. Players
 * toggle ready through PlayerIsDone. Once all players are ready, data is saved and LevelOverview
 * loads; the same happens when a leaving device leaves only ready players behind.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;

public class VehicleAssemblyController : MonoBehaviour 
{
	/// <summary>
	/// Provides deviceIdsPerPlayer, the player count the ready checks compare against, and
	/// SaveAllChangedData.
	/// </summary>
	AirConsoleInputAssembly acI; 

	public Transform[] spawnTransforms; // needed in editor
	public AssemblyUIBox[] assemblyUIBoxes; // needed in editor
	public GameObject assemblyVehiclePrefab;

	public Image bgLinesTop, bgLinesBottom; // needed in editor

	VehicleConfiguration newVehicleConfig;
	/// <summary>
	/// Indexed by slot. A departed player's entry is set to null so PlayerJoined can reuse that
	/// slot.
	/// </summary>
	public List<VehicleConfiguration> vehicleConfigs = new List<VehicleConfiguration>();
	int spawnPosIndex = 0;

    public Dictionary<int, int> positionIndexByDeviceId = new Dictionary<int, int>();
    public List<int> doneDevices = new List<int>();

    void Awake()
    {
        acI = GetComponent <AirConsoleInputAssembly>();
    }

    public void PlayerJoined(int deviceId)
	{
		// Defaults to appending a new slot. The loop has no break, so the last null slot wins: [A,
		// null, B, null] gives 3, and [A, null, B] gives 1.
		spawnPosIndex = vehicleConfigs.Count; // when list is empty, "count" = 0...
		for(int i = 0; i < vehicleConfigs.Count; i ++)
		{
			if(vehicleConfigs[i] == null)
			{
				spawnPosIndex = i;
			}
		}

		// Spawns facing 180 degrees around y while keeping the prefab's x and z tilt. It is then
		// parented to the slot with that world pose kept, so it turns with the slot.
		GameObject temp = Instantiate(assemblyVehiclePrefab, spawnTransforms[spawnPosIndex].position, 
			Quaternion.Euler(assemblyVehiclePrefab.transform.eulerAngles.x, 
				                                          180,
				                                          assemblyVehiclePrefab.transform.eulerAngles.z));
		temp.transform.SetParent(spawnTransforms[spawnPosIndex], true);
		newVehicleConfig = temp.GetComponent<VehicleConfiguration>();
		newVehicleConfig.assemblyController = this;


		if(spawnPosIndex < vehicleConfigs.Count)
			vehicleConfigs[spawnPosIndex] = newVehicleConfig;
		else
			vehicleConfigs.Add (newVehicleConfig);

		//add ui box
		assemblyUIBoxes[spawnPosIndex].gameObject.SetActive(true);

		//set rotation
		spawnTransforms[spawnPosIndex].parent.GetComponent<Rotate>().enabled = true;

		assemblyUIBoxes[spawnPosIndex].PlayerIsReady(false);

        // Dictionary.Add throws if this device already holds a slot.
        positionIndexByDeviceId.Add(deviceId, spawnPosIndex);

        AdjustBGLines();

        Debug.Log("added player at sPI: " + spawnPosIndex + " with device id: " + deviceId);
	}
	/// <summary>
	/// Slots 0 to 2 need the top lines and slots 3 and up need the bottom lines. For example,
	/// players in slots 1 and 4 enable both, and no players disables both.
	/// </summary>
	void AdjustBGLines()
	{
		bool shouldTop = false;
		bool shouldBottom = false;
		foreach(KeyValuePair<int,int> kp in positionIndexByDeviceId)
		{
			if(kp.Value < 3)
				shouldTop = true;
			else
				shouldBottom = true;
		}

		if(shouldTop)
			bgLinesTop.enabled = true;
		else
			bgLinesTop.enabled = false;

		if(shouldBottom)
			bgLinesBottom.enabled = true;
		else
			bgLinesBottom.enabled = false;
	}

	/// <summary>
	/// Toggles a device's ready state. A first call marks it ready and returns true; a repeat call
	/// unmarks it and returns false.
	/// </summary>
	public bool PlayerIsDone(int deviceId)
    {
        if (!doneDevices.Contains(deviceId))
        {
            doneDevices.Add(deviceId);
            assemblyUIBoxes[positionIndexByDeviceId[deviceId]].PlayerIsReady(true);

            // When the ready count reaches the player count, data is saved and LevelOverview
            // loads; either way the ready path returns true.
            if (doneDevices.Count == acI.deviceIdsPerPlayer.Count)
            {
				acI.SaveAllChangedData();

                SceneController.instance.LoadSceneWithDelay("LevelOverview", true, false, true);
                
                return true;
            }

            return true;
        }
        else
        {
            doneDevices.Remove(deviceId);
            assemblyUIBoxes[positionIndexByDeviceId[deviceId]].PlayerIsReady(false);
            return false;
        }
    }

    public VehicleConfiguration GetVehicleConfigForDeviceId(int deviceId)
    {
        int tempPos = -1;
        if (!positionIndexByDeviceId.TryGetValue(deviceId, out tempPos))
            tempPos = -1;

        if (tempPos >= 0 && tempPos < vehicleConfigs.Count)
        {
            return vehicleConfigs[tempPos];
        }
        else
			Debug.LogWarning("cannot find pos index and vehicle config for device " + deviceId);
        return null;
    }

	public void UpdateUIStats(JToken previewData, int deviceId)
	{
		AssemblyUIBox box = assemblyUIBoxes[positionIndexByDeviceId[deviceId]];
		// Each bar is the previewed stat over its maximum. For example, 130 hit points against a
		// maximum of 160 fills 0.8125.
		box.hpImage.fillAmount =
			VehicleSettings.GetHitpoints (GlobalGameLogic.GetVehicleStats(), previewData) /
										  VehicleSettings.GetMaxHitPoints();
		box.speedImage.fillAmount =
			VehicleSettings.GetDriveForceMulti (GlobalGameLogic.GetVehicleStats(), previewData) /
												VehicleSettings.GetMaxDriveForceMulti();
		box.firerateImage.fillAmount =
			VehicleSettings.GetFirerate (GlobalGameLogic.GetVehicleStats(), previewData) /
										 VehicleSettings.GetMaxFirerate();
		box.firepowerImage.fillAmount =
			VehicleSettings.GetWeaponDamage (GlobalGameLogic.GetVehicleStats(), previewData) /
											 VehicleSettings.GetMaxWeaponDamage();

		// laser has very low damage, as it is dps. Its not relevant here tho, so multiply by 5...
		if((int)previewData ["preferredWeapon"] == 3)
			box.firepowerImage.fillAmount *= (1f/0.2f);

		box.backgroundImage.sprite = box.colorSprites[(int)previewData ["selectedColor"]];
	}

    public void DeviceLeft(int deviceId)
    {
		int posIndex;
		positionIndexByDeviceId.TryGetValue (deviceId, out posIndex);
		Debug.Log ("device " + deviceId + " left. Posindex: " + posIndex);

		// Frees the slot before the readiness recheck: the vehicle is destroyed, the slot parent's
		// Rotate is turned off, the entry is nulled and the UI box is hidden.
		Destroy (vehicleConfigs [posIndex].gameObject);
		spawnTransforms [posIndex].transform.parent.GetComponent<Rotate> ().enabled = false;
		vehicleConfigs[posIndex] = null;
		assemblyUIBoxes [posIndex].gameObject.SetActive(false);
		positionIndexByDeviceId.Remove (deviceId);
		AdjustBGLines();

        if (doneDevices.Contains(deviceId))
        {
			doneDevices.Remove(deviceId);
        }

        // acI.deviceIdsPerPlayer still holds the leaving device at this call, so the ready check
        // counts one player fewer.
        if (doneDevices.Count > 0 && doneDevices.Count == acI.deviceIdsPerPlayer.Count - 1)
        {
            // Reached, for example, when two of three players were ready and the third leaves: 2
            // == 3 - 1. The Count > 0 test keeps a lone leaving player from matching with 0 == 0.
            acI.SaveAllChangedData();

            SceneController.instance.LoadSceneWithDelay("LevelOverview", true, false, true);
        }
    }
}
