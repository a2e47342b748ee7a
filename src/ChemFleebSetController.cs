/*
 * Turns a chem set into a fleeb egg maker. Distinct fluids caught by the particle zone are
 * recorded, up to three. Each one lights the next lamp and pulls the indicator color halfway
 * toward that fluid's color. Locking the slider handle at its lower end spawns an egg carrying the
 * fluid count and the blended color, then clears the fluids, lamps, count and color for the next
 * batch. With no fluid taken, it only logs a message. Both handlers are attached in OnEnable and
 * detached in OnDisable, so they run only while the component is enabled.
 */
using LanlaLin;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChemFleebSetController : MonoBehaviour
{
    //Fluids that make up chem set
    [SerializeField]
    private ParticleCollectionZone fluidZone;
    [SerializeField]
    private GrabbableSlider handle;
    //Fluids user puts on set
    [SerializeField]
    private List<WorldItemData> fluids;
    //Lights corresponding to fluids
    [SerializeField]
    private List<ChemSetLightController> lights;
    //Track number of additions
    [SerializeField]
    private int currentIndex;

    [SerializeField]
    private Color fleebColor; // resultant color for egg
    [SerializeField]
    private GameObject fleebEgg;
    [SerializeField]
    private Transform fleebEggSpawn; // spawn adjustments for FleebEgg
    [SerializeField]
    private Renderer indicator;
    [SerializeField]
    private WorldItem worldItem;

    [SerializeField]
    private ParticleSystem birthingFluids;

    void OnEnable()
    {
        fluidZone.OnParticleIsCollecting += FluidAdded;
        handle.OnLowerLocked += new Action<GrabbableSlider, bool>(Activate);
    }

    void OnDisable()
    {
        fluidZone.OnParticleIsCollecting -= FluidAdded;
        handle.OnLowerLocked -= Activate;
    }

    void Start()
    {
        currentIndex = 0;
        //Reset indicator color
        indicator.material.color = fleebColor;
    }

    //Will only take the first three unique fluids
    void FluidAdded(ParticleCollectionZone zone, WorldItemData fluid, float amount)
    {
        if (!fluids.Contains(fluid) && currentIndex < 3)
        {
            fluids.Add(fluid);
            lights[currentIndex].TurnOn();
            currentIndex++;
            // Each blend halves the previous color. After three fluids the result is start/8 +
            // first/8 + second/4 + third/2, so the latest fluid weighs most.
            fleebColor = Color.Lerp(fleebColor, fluid.OverallColor, .5f);
            indicator.material.color = fleebColor;
            //Record fluid added
            WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "USED");
        }
    }

    void Activate(GrabbableSlider slider, bool isInitial)
    {
        if (currentIndex > 0)
        {
            birthingFluids.Play();
            GameObject egg = Instantiate(fleebEgg, fleebEggSpawn.position, fleebEggSpawn.rotation);
            FleebEggController controller = egg.GetComponent<FleebEggController>();
            // The egg state receives the fluid count, which is 1 to 3 here because this branch
            // needs at least one fluid.
            controller.SetEggState(currentIndex);
            controller.SetColor(fleebColor);
            //Reset counter
            currentIndex = 0;
            fluids.Clear();
            //Reset color to default
            fleebColor = Color.gray;
            indicator.material.color = fleebColor;
            //Reset all lights
            for (int i = 0; i < lights.Count; i++)
            {
                lights[i].TurnOff();
            }
            //Record activation
            WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "ACTIVATED");
        }
        else
        {
            Debug.Log("NO FLUID ADDED!");
        }
    }
}
