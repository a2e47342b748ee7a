/*
 * Shows the warming zone only while the dispenser is dispensing. The zone is hidden in Awake, and
 * Update checks the dispenser every frame.
 */
using UnityEngine;
using LanlaLin;

public class EnableEggWarmingZoneFluidDispenser : MonoBehaviour
{
	[SerializeField]
	private GameObject eggWarmingZoneGameObject;
	[SerializeField]
	private GravityDispensingItem fluidDispensingItem;

	private void Awake()
	{
		eggWarmingZoneGameObject.SetActive(false);
	}

	private void Update()
	{
		// The activeSelf checks mean SetActive is called only when the state actually changes.
		if (fluidDispensingItem.IsDispensing && !eggWarmingZoneGameObject.activeSelf)
		{
			eggWarmingZoneGameObject.SetActive(true);
		}
		else if (!fluidDispensingItem.IsDispensing && eggWarmingZoneGameObject.activeSelf)
		{
			eggWarmingZoneGameObject.SetActive(false);
		}
	}
}
