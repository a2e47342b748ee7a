/*
 * Runs a chemistry set. Solid items dropped into the collection zone and fluids poured into the
 * particle zone are tracked and tint their renderers. The total fluid volume grows with each pour
 * and shrinks while the nozzle dispenses. Every frame, the burner valve position drives the flame
 * particles and heat color. Adding or removing items, and fluid pours apart from the early
 * returns, reselect the fluid the nozzle dispenses. Events raised here (object added, correct
 * item, drain) let other components such as the animation controller react, and Clear resets
 * everything and raises OnDrain.
 */
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using System;

public class ChemistrySetController : MonoBehaviour
{
    /// <summary>
    /// Seconds that one fluid color must keep arriving before the fluid renderer takes that color.
    /// </summary>
    const float fluidLerpTime = 2f;

    [SerializeField]
    private List<WorldItemData> items;
    [SerializeField]
    private ItemCollectionZone itemCollectionZone;
    [SerializeField]
    private Renderer itemsRenderer;

    [SerializeField]
    private List<ChemistryFluid> chemFluids;
    [SerializeField]
    private ParticleCollectionZone fluidZone;
    [SerializeField]
    private Renderer fluidRenderer;
    [SerializeField]
    private float totalFluidVolume;

    [SerializeField]
    private GrabbableHinge burnerValve;
    [SerializeField]
    private float burnerRatio;
    [SerializeField]
    private ParticleSystem burnerFlameFX;
    [SerializeField]
    private Renderer heatRenderer;

    [SerializeField]
    private Renderer combinationRenderer;
    [SerializeField]
    private Gradient heatGradient;

    [SerializeField]
    private GravityDispensingItem nozzle;
    [SerializeField]
    private WorldItemData fluidToDispense;
    [SerializeField]
    private WorldItemData defaultFluid;

    [SerializeField]
    private WorldItem chemSetItem;

    private Color targetFluidColor;

    private float fluidCollectionStartTime;
    [SerializeField]
    private List<WorldItemData> correctCombos;
    public float FluidVolume { get { return totalFluidVolume; } }

    public Action OnObjectAdded;
    public Action OnObjectRemoved;
    public Action<float> OnFluidAdded;
    public Action<float> OnFluidRemoved;
    public Action OnDrain;
    public Action OnCorrectItem;

    void OnEnable()
    {
        itemCollectionZone.OnItemsInCollectionAdded += ItemsAdded;
        itemCollectionZone.OnItemsInCollectionRemoved += ItemRemoved;
        fluidZone.OnParticleIsCollecting += FluidAdded;
    }

    void OnDisable()
    {
        itemCollectionZone.OnItemsInCollectionAdded -= ItemsAdded;
        itemCollectionZone.OnItemsInCollectionRemoved -= ItemRemoved;
        fluidZone.OnParticleIsCollecting -= FluidAdded;
    }

    void Update()
    {
        TemperatureChange();
        CalculateVolume();
    }

    void CalculateVolume()
    {
        if (nozzle.IsDispensing && totalFluidVolume >= 0)
        {
            // Volume drains at the nozzle's rate per second scaled by frame time, so 10 ml/s over
            // a 0.02 s frame removes 0.2.
            totalFluidVolume -= (nozzle.DispenseQuantityMLPerSecond * Time.deltaTime);
        }
    }

    void ItemsAdded(ItemCollectionZone zone, PickupableItem item)
    {
        WorldItem itemData = item.GetComponent<WorldItem>();
        if (itemData == null)
            return;
        if (itemData != null && !items.Contains(itemData.Data))
        {
            items.Add(itemData.Data);
        }
        // The event and OnObjectAdded fire for every item that enters, even one whose data is
        // already listed.
        WorldEventsManager.Instance.EventOccurredItemAppliedToItem(itemData.Data, chemSetItem.Data, "ADDED_TO");
        if (OnObjectAdded != null)
            OnObjectAdded();
        //Color Lerp
        itemsRenderer.material.color = Color.Lerp(itemsRenderer.material.color, itemData.Data.OverallColor, .5f);
        // The emission color blends from the color set on the line above, so it moves a further
        // half step: a white set plus a black item gives a 0.5 gray base and a 0.25 gray emission.
        itemsRenderer.material.SetColor("_EmissionColor", Color.Lerp(itemsRenderer.material.color, itemData.Data.OverallColor, .5f));
        FluidToDispense();
    }

    void ItemRemoved(ItemCollectionZone zone, PickupableItem item)
    {
        WorldItem itemData = item.GetComponent<WorldItem>();
        if (itemData != null && items.Contains(itemData.Data))
        {
            items.Remove(item.GetComponent<WorldItem>().Data);
        }
        FluidToDispense();
    }

    //--
    //Handle the interaction with fluids from user's peripherals
    //--
    void FluidAdded(ParticleCollectionZone zone, WorldItemData item, float amount)
    {
        //Record interaction
        WorldEventsManager.Instance.EventOccurredItemAppliedToItem(item, chemSetItem.Data, "FLUID_ADDED_TO");

        //Update compound of fluids in the chem set
        bool addedToExisting = false;
        for (int i = 0; i < chemFluids.Count; i++)
        {
            // Fluids are matched by their WorldItemData, so each kind of fluid keeps one running
            // amount.
            if (chemFluids[i].worldItem == item)
            {
                chemFluids[i].amount += amount;
                addedToExisting = true;
            }
        }
        if (!addedToExisting)
        {
            ChemistryFluid newFluid = new ChemistryFluid(item, amount);
            chemFluids.Add(newFluid);
        }
        //Add to the fluid volume in the set
        totalFluidVolume += amount;

        //Required to ensure only one fluid in the set being recorded
        if (zone.GetTotalQuantity() < 1)
        {
            return;
        }

        // A new color restarts the timer and the call falls through to FluidToDispense. The same
        // color arriving for more than fluidLerpTime sets the renderer color directly and returns.
        // For example, with a new color at 5 s, each pour until 7 s reselects the nozzle fluid,
        // and the first same-color pour after that applies the color.
        if (targetFluidColor != item.OverallColor)
        { //record current time	
            fluidCollectionStartTime = Time.timeSinceLevelLoad;
            targetFluidColor = item.OverallColor;
        }
        else if (Time.timeSinceLevelLoad - fluidCollectionStartTime > fluidLerpTime)
        {
            fluidRenderer.material.color = targetFluidColor;
            fluidRenderer.material.SetColor("_EmissionColor", targetFluidColor);
            return; //done
        }
        FluidToDispense();
    }

    //--
    //Handle the particle flame effect
    //--
    void TemperatureChange()
    {
        // Rounds the valve position to two decimals: 0.253 becomes 0.25, which gives 25 max
        // particles, an emission rate of 25 and the gradient color at 0.25.
        burnerRatio = Mathf.Round(burnerValve.NormalizedAxisValue * 100) / 100;
        burnerFlameFX.maxParticles = Mathf.FloorToInt(burnerRatio * 100);
        var emission = burnerFlameFX.emission;
        emission.rate = new ParticleSystem.MinMaxCurve(burnerRatio * 100);
        heatRenderer.material.color = heatGradient.Evaluate(burnerRatio);
        heatRenderer.material.SetColor("_EmissionColor", heatGradient.Evaluate(burnerRatio));
    }

    public void Clear()
    {
        chemFluids.Clear();
        items.Clear();
        totalFluidVolume = 0;
        fluidToDispense = defaultFluid;
        nozzle.SetFluidToDispense(fluidToDispense);
        combinationRenderer.material.color = Color.white;
        combinationRenderer.material.SetColor("_EmissionColor", Color.white);
        fluidRenderer.material.color = Color.white;
        fluidRenderer.material.SetColor("_EmissionColor", Color.white);
        itemsRenderer.material.color = Color.white;
        itemsRenderer.material.SetColor("_EmissionColor", Color.white);
        // Raised only after every reset, so listeners see a cleared set.
        if (OnDrain != null)
            OnDrain();
    }

    void FluidToDispense()
    {
        // Any entry in correctCombos makes the first one the dispensed fluid and raises
        // OnCorrectItem, while an empty list falls back to the default fluid. The nozzle is
        // updated either way.
        if (correctCombos.Count > 0)
        {
            fluidToDispense = correctCombos[0];
            if (OnCorrectItem != null)
                OnCorrectItem();
        }
        else
        {
            fluidToDispense = defaultFluid;
        }
        nozzle.SetFluidToDispense(fluidToDispense);
    }
}

/// <summary>
/// Pairs a fluid's data with the amount poured so far; being serializable lets the chemFluids list
/// show in the inspector.
/// </summary>
[Serializable]
public class ChemistryFluid
{
    public WorldItemData worldItem;
    public float amount;

    public ChemistryFluid(WorldItemData data, float volume)
    {
        worldItem = data;
        amount = volume;
    }
}
