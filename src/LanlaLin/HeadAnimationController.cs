/*
 * Switches the head between a static head object and an Animator-driven head, plays eat, drink and
 * puke animations in response to bite, drinking-zone and barf events, and sets mouth blend shapes
 * for facial expressions. PlayAnimation leaves static mode and enables the Animator. For
 * auto-finishing animations it also starts a 1.75-second coroutine that returns to the static
 * head, and any newer animation cancels that pending return. Drinking is not auto-finished: each
 * fluid unit pushes the drink end 0.2 seconds ahead, and Update plays Idle once that time has
 * passed.
 */
namespace LanlaLin
{
	using System.Collections;
	using UnityEngine;

	public class HeadAnimationController : MonoBehaviour
	{
		private const string idleAnimation = "Idle";
		private const string biteAnimation = "Eat";
		private const string drinkAnimation = "Drink";
		private const string barfAnimation = "Puke";
		[SerializeField] private Animator headAnimator;
		[SerializeField] private GameObject staticHead;
		[SerializeField] private SkinnedMeshRenderer dynamicFace;
		[SerializeField] private MouthController mouthController;
		[SerializeField] private ParticleCollectionZone drinkingCollectionZone;
		[SerializeField] private ItemConsumptionEffect barfEffect;

		private Coroutine waitingToSwitchToStaticRoutine;
		private bool isInStaticMode;
		private float endDrink;
		private bool isDrinking;
		private int shapeIndex_Neutral;
		private int shapeIndex_Aah;
		private int shapeIndex_O;
		private int shapeIndex_WQ;
		private int shapeIndex_N14;
		private int shapeIndex_MouthFull;

		private void Awake()
		{
			// Starts on the static head, and isInStaticMode is set to match so SetStaticMode's
			// change check is correct from its first call.
			staticHead.SetActive(true);
			this.headAnimator.gameObject.SetActive(false);

			isInStaticMode = true;
			// Indices are looked up once by name on the shared mesh; GetBlendShapeIndex returns -1
			// for a name the mesh lacks.
			shapeIndex_Neutral = dynamicFace.sharedMesh.GetBlendShapeIndex("CloneBlender.Neutral");
			shapeIndex_Aah = dynamicFace.sharedMesh.GetBlendShapeIndex("CloneBlender.Aah");
			shapeIndex_O = dynamicFace.sharedMesh.GetBlendShapeIndex("CloneBlender.O");
			shapeIndex_WQ = dynamicFace.sharedMesh.GetBlendShapeIndex("CloneBlender.WQ");
			shapeIndex_N14 = dynamicFace.sharedMesh.GetBlendShapeIndex("CloneBlender.N14");
			shapeIndex_MouthFull = dynamicFace.sharedMesh.GetBlendShapeIndex("CloneBlender.MouthFull");
		}

		private void OnEnable()
		{
			mouthController.OnBiteTaken += BiteTaken;
			drinkingCollectionZone.OnParticleQuantityUnitAdded += Drink;
			barfEffect.OnEffectActivated += Barf;
		}

		private void OnDisable()
		{
			mouthController.OnBiteTaken -= BiteTaken;
			drinkingCollectionZone.OnParticleQuantityUnitAdded -= Drink;
			barfEffect.OnEffectActivated -= Barf;
		}

		private void Update()
		{
			// Because every Drink call moves endDrink forward, Idle plays only 0.2 seconds after
			// the last fluid unit arrived.
			if (isDrinking && endDrink <= Time.time)
			{
				// Idle is played with autoFinish, so it also schedules the switch back to the
				// static head.
				this.PlayAnimation(idleAnimation, true);
				isDrinking = false;
			}
		}

		public void SetExpression(PlayerFacialExpression expression)
		{
			this.SetStaticMode(false);
			// The Animator is turned off so it cannot overwrite the weights set directly below.
			this.headAnimator.enabled = false;

			// At most one of these five shapes gets weight 100, the one matching the expression;
			// any other enum value leaves all at 0, and MouthFull is reset every time.
			this.dynamicFace.SetBlendShapeWeight(shapeIndex_WQ, (expression == PlayerFacialExpression.OO ? 100 : 0));
			this.dynamicFace.SetBlendShapeWeight(shapeIndex_O, (expression == PlayerFacialExpression.OH ? 100 : 0));
			this.dynamicFace.SetBlendShapeWeight(shapeIndex_Aah, (expression == PlayerFacialExpression.AH ? 100 : 0));
			this.dynamicFace.SetBlendShapeWeight(shapeIndex_Neutral, (expression == PlayerFacialExpression.Soft ? 100 : 0));
			this.dynamicFace.SetBlendShapeWeight(shapeIndex_MouthFull, 0);
			this.dynamicFace.SetBlendShapeWeight(shapeIndex_N14, (expression == PlayerFacialExpression.OwO ? 100 : 0));
		}

		private void BiteTaken(EdibleItem foodItem)
		{
			this.PlayAnimation(biteAnimation, true);
		}

		private void Drink(ParticleCollectionZone collectionZone, WorldItemData fluid)
		{
			// Only the first unit of a run starts the Drink animation; later units only extend
			// endDrink.
			if (isDrinking == false)
			{
				isDrinking = true;
				this.PlayAnimation(drinkAnimation, false);
			}

			endDrink = Time.time + .2f;
		}

		private void Barf(ItemConsumptionEffect effect)
		{
			this.PlayAnimation(barfAnimation, true);
		}

		private void PlayAnimation(string anim, bool autoFinish = true)
		{
			// Stops an earlier animation's timer so it cannot switch to the static head in the
			// middle of this one.
			if (this.waitingToSwitchToStaticRoutine != null)
			{
				this.StopCoroutine(this.waitingToSwitchToStaticRoutine);
				this.waitingToSwitchToStaticRoutine = null;
			}

			this.SetStaticMode(false);

			this.headAnimator.enabled = true;
			this.headAnimator.Play(anim);

			if (autoFinish)
			{
				// The coroutine clears this field itself when it finishes, so a later call does
				// not try to stop a finished routine.
				this.waitingToSwitchToStaticRoutine = this.StartCoroutine(this.WaitAndSetToStatic(1.75f));
			}
		}

		private void SetStaticMode(bool isStatic)
		{
			// GameObjects are toggled only when the mode actually changes.
			if (isStatic != this.isInStaticMode)
			{
				this.isInStaticMode = isStatic;
				this.headAnimator.gameObject.SetActive(!isStatic);
				this.staticHead.SetActive(isStatic);
			}
		}

		private IEnumerator WaitAndSetToStatic(float t)
		{
			yield return new WaitForSeconds(t);
			this.SetStaticMode(true);
			this.waitingToSwitchToStaticRoutine = null;
		}
	}
}
