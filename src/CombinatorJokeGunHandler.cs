/*
 * Builds a joke gun for a combination. It clones baseGun, calls RemoveGun on the clone's
 * ProjectileGunController, and gives its RicksLaserPistolController a picture of the secondary
 * ingredient.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorJokeGunHandler : CombinatorCombinationHandler
{
    [SerializeField]
    private Texture n14;
    [SerializeField]
    private GameObject baseGun;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator)
    {
        GameObject retGun = GameObject.Instantiate(baseGun);
        RicksLaserPistolController controller = retGun.GetComponent<RicksLaserPistolController>();

        // Looks for a Resources texture at ObjectImages/<item name>; if there is none, the
        // serialized n14 texture is used instead.
        Texture itemTex = Resources.Load("ObjectImages/" + ingredientInfo.secondaryWorldItemData.name) as Texture;
        ProjectileGunController projController = retGun.GetComponent<ProjectileGunController>();

        projController.RemoveGun();

        if(itemTex != null)
        {
            controller.InitJokeGun(itemTex);
        }
        else
        {
            Debug.Log("No Texture found for: " + ingredientInfo.secondaryWorldItemData.name);
            controller.InitJokeGun(n14);
        }
        return retGun;
    }
}
