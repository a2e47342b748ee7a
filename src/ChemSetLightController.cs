/*
 * Shows a lamp as lit or unlit by activating one of two objects and deactivating the other, and
 * Start makes each lamp begin unlit.
 */
using UnityEngine;

public class ChemSetLightController : MonoBehaviour
{
    [SerializeField]
    private GameObject off;
    [SerializeField]
    private GameObject on;

    void Start()
    {
        TurnOff();
    }

    public void TurnOn()
    {
        on.SetActive(true);
        off.SetActive(false);
    }

    public void TurnOff()
    {
        off.SetActive(true);
        on.SetActive(false);
    }

}
