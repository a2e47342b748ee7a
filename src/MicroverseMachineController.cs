/*
 * Runs a timed minigame that charges a battery placed on the machine. Attaching a battery selects
 * the ruleset whose battery item data matches it, then opens the doors and raises the module slots
 * loaded for that data. Pulling the cord starts a loop that activates idle slots at random on a
 * shrinking interval. Slots report back through OnModuleComplete and OnModuleFail: completions add
 * charge and failures add strikes, and the game ends by writing the charge to the battery and
 * unlocking it. Each stage has an animated coroutine and an instant version that snaps to final
 * animation frames, for re-enabling and for disabling mid-game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;


	public class MicroverseMachineController : MonoBehaviour 
	{
		#region Variables
        // Systems
		const int MAX_NUM_MODULES = 5;

        /// <summary>
        /// Set in BatteryAttached and cleared in BatteryDetached; while null, PullCordPulled will
        /// not start a game.
        /// </summary>
        private MicroverseMachineRuleset currentRuleset;
        private bool isGameRunning;
        private float currentModuleTimerLength;
        private float currentTimeBetweenActions;
        /// <summary>
        /// Fraction of a full charge earned in this game. Each completed module adds 1 /
        /// numActionsToFullCharge, so with 10 actions three completions give 0.3. Reaching 1 ends a
        /// game unless the battery is infinite.
        /// </summary>
        private float chargeProgress;
        /// <summary>
        /// Failed modules this game; the loop ends the game once this reaches
        /// numMissedModulesToFail.
        /// </summary>
        private int strikes;
        /// <summary>
        /// Loaded slots that are idle and can be started. TryStartNewModule moves a slot to
        /// activeModules, and ModuleComplete, ModuleFail and EndGame move it back.
        /// </summary>
        private List<MicroverseMachineModuleSlot> inactiveModules;
        private List<MicroverseMachineModuleSlot> activeModules;
        private MicroverseBatteryController currentBattery;
        private GrabbableItem attachedBatteryGrabbable;

		/// <summary>
		/// Non-null while RecreatePlanet runs. The loop checks it so only one rebuild runs at a
		/// time, and ModuleComplete adds no charge while it is set.
		/// </summary>
		private Coroutine recreatePlanetRoutine;

		
		// References
		[SerializeField] private WorldItem myWorldItem;
        [SerializeField] private AttachablePoint batteryAttachPoint;
		[SerializeField] private MicroverseMachineProgressBar progressBar;

		[SerializeField] private UniqueObjectData planetMakerUniqueObjectData;
		private MicroversePlanetMakerController planetMakerController;
		
		[SerializeField] private PullCordController pullCord;
		[SerializeField] private Collider pullCordInteractableCollider;
        [SerializeField] private MicroverseMachineModuleSlot[] moduleSlots;
		/// <summary>
		/// One indicator is switched on per strike. Strikes beyond the array length still count but
		/// are not shown.
		/// </summary>
		[SerializeField] private GameObject[] strikeCounters;
		[SerializeField, Header("Rulesets")] private MicroverseMachineRuleset[] rulesets;
		
		// Lights
        [Header("Lights")]
        [SerializeField] private Material lightOffMaterial;
        [SerializeField] private Material lightOnMaterial;
		
		// Animations
        [SerializeField, Header("Animations")] private Animation machineAnimation;
        [SerializeField] private AnimationClip openDoors;
        [SerializeField] private AnimationClip closeDoors;
        [SerializeField] private AnimationClip openRipCord;
        [SerializeField] private AnimationClip closeRipCord;
        [SerializeField] private AnimationClip lockBattery;
        [SerializeField] private AnimationClip unlockBatteryAnimationClip;
        [SerializeField] private AnimationClip raiseModules;
        [SerializeField] private AnimationClip lowerModules;
        

		// Audio
		[SerializeField, Header("Audio Settings")] private LanlaLin.Audio.AudioSourceHelper gameAudioSourceHelper;
		[SerializeField] private AudioClip lockBatteryClip;
		[SerializeField] private AudioClip gameTimerClip;
		[SerializeField] private AudioClip gameEndSuccessClip;
		[SerializeField] private AudioClip gameEndFailClip;
		/// <summary>
		/// Indexed by slot in Start, so it needs at least as many entries as moduleSlots.
		/// </summary>
		[SerializeField] private AudioClip[] moduleStartClip;
		[SerializeField] private AudioClip moduleFailClip;
		[SerializeField] private AudioClip moduleSuccessClip;
		[SerializeField] private AudioClip moduleWarningClip;
		[SerializeField] private AudioClip doorOpenClip;
		[SerializeField] private AudioClip doorCloseClip;
		[SerializeField] private AudioClip pullCordClip;
		[SerializeField] private AudioClip onPullCordClip;
		// Gameplay

		[SerializeField] private float delayToDestroyPlanet = 2f;

        [SerializeField] private float delayBeforeGameStart = 1f;

		/// <summary>
		/// LoadLayoutAsync waits for this to be true, so a new layout cannot load while a
		/// retraction is still animating. Only the retract methods set it back to true.
		/// </summary>
		private bool doorsClosed = true;
		#endregion
		
		
		
		
		
		void Start()
        {
			planetMakerController = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<MicroversePlanetMakerController>(planetMakerUniqueObjectData);
			
			activeModules = new List<MicroverseMachineModuleSlot>();

            //SET UP MODULE SLOTS
            for (int i = 0; i < moduleSlots.Length; i++)
            {
                // Every slot gets the shared fail, success and warning clips, its own start clip,
                // and the shared light materials.
                moduleSlots[i].SetAudioClips(moduleStartClip[i], moduleFailClip, moduleSuccessClip, moduleWarningClip);
                moduleSlots[i].SetLightMaterials(lightOffMaterial, lightOnMaterial);
            }

            //INITIALIZE RULESETS
            for (int i = 0; i < rulesets.Length; i++)
            {
                // Each ruleset gives slot j its own instantiated copy of modules[j], keyed by that
                // ruleset's battery item data. A ruleset with fewer entries than slots, or with a
                // null entry, leaves that slot empty for its battery, so TryLoadModule later
                // returns false for it.
                for (int j = 0; j < moduleSlots.Length; j++)
                {
                    if (rulesets[i].modules.Length > j && rulesets[i].modules[j] != null)
                    {
                        moduleSlots[j].AddModule(rulesets[i].batteryItemData, GameObject.Instantiate(rulesets[i].modules[j]));
                    }
                }
            }
        }


        #region UNITY_CALLBACKS
        void OnEnable()
        {
            // OnDisable stopped all coroutines, so a leftover handle would be stale. Left
            // non-null, it would block planet rebuilds and charge gains for infinite batteries.
            recreatePlanetRoutine = null;

			// With a battery still attached, the machine snaps straight to the unlocked, open
			// layout; otherwise it snaps to the retracted, closed state.
			if (currentBattery != null)
			{
				GameEndUnlockInstant();
				LoadLayoutInstant(attachedBatteryGrabbable.InteractableItem.WorldItemData);
			}
			else
			{
				RetractModulesInstant();
			}
			
			batteryAttachPoint.OnObjectWasAttached += BatteryAttached;
            batteryAttachPoint.OnObjectWasDetached += BatteryDetached;
            pullCord.OnPullCordPulled += PullCordPulled;
        }
        

        void OnDisable()
        {
            // Stopping coroutines also halts any layout, retract or unlock animation midway, which
            // is why the instant end below is used.
            StopAllCoroutines();

            // The instant end writes the earned progress to the battery and snaps the machine to
            // its unlocked pose without sound or coroutines.
            if (isGameRunning)
                EndGame(chargeProgress, true);
			
            batteryAttachPoint.OnObjectWasAttached -= BatteryAttached;
			batteryAttachPoint.OnObjectWasDetached -= BatteryDetached;
			pullCord.OnPullCordPulled -= PullCordPulled;
        }
        #endregion


        #region GAME_SETUP
        private void BatteryAttached(AttachablePoint attachPoint, AttachableItem attachItem)
        {
            // Attachments that are not batteries are ignored entirely.
            MicroverseBatteryController _battery = attachItem.GetComponent<MicroverseBatteryController>();
            if (_battery == null)
            {
                return;
            }

            WorldItem _worldItem = attachItem.GetComponent<WorldItem>();
            attachedBatteryGrabbable = attachItem.PickupableItem;
            // The battery cannot be picked up while the layout animates; both layout methods
            // re-enable it at their end.
            attachedBatteryGrabbable.enabled = false;

            if (_worldItem != null)
            {
                // The coroutine reads currentBattery only after its first timed wait, so the
                // assignment below is in place before it is needed.
                StartCoroutine(LoadLayoutAsync(_worldItem.Data));

                // If several rulesets match, the last one wins. If none match, currentRuleset
                // keeps its previous value, which is null after a detach.
                for (int i = 0; i < rulesets.Length; i++)
                {
                    if (rulesets[i].batteryItemData == _worldItem.Data)
                        currentRuleset = rulesets[i];
                }

                currentBattery = attachItem.GetComponent<MicroverseBatteryController>();
                if (currentBattery != null)
                {
                    // The game continues from the battery's stored charge, so a half-charged
                    // battery needs only the remaining completions.
                    chargeProgress = currentBattery.CurrentChargePercentage;
                    progressBar.SetProgressPercentage(currentBattery.CurrentChargePercentage);
                }
                    
            }   
        }


        private void BatteryDetached(AttachablePoint attachPoint, AttachableItem attachItem)
        {
            MicroverseBatteryController _battery = attachItem.GetComponent<MicroverseBatteryController>();
            if (_battery == null)
                return;
            
            // Retraction runs as a coroutine; currentRuleset and currentBattery are cleared at
            // once so the cord cannot start a game meanwhile.
            StartCoroutine(RetractModulesAsync());
            progressBar.ResetBar();
            currentRuleset = null;
            currentBattery = null;
        }


        private void PullCordPulled(PullCordController cord)
        {
            // A game starts only when none is running, a ruleset was matched, and the battery is
            // not yet full.
            if(!isGameRunning && currentRuleset != null && currentBattery.CurrentChargePercentage < 1f)
                StartGame();
        }
        #endregion


        #region LAYOUT
        /// <summary>
        /// Waits until any retraction has closed the doors, then collects every slot that holds a
        /// module for this battery. It opens the doors and raises the modules, each step waiting
        /// for its clip's length. It reveals the cord only if the battery can still be charged.
        /// </summary>
        private IEnumerator LoadLayoutAsync(WorldItemData keyData)
        {
			while (!doorsClosed)
			{
				yield return null;
			}
			
			inactiveModules = new List<MicroverseMachineModuleSlot>();
            for (int i = 0; i < moduleSlots.Length; i++)
            {
                if (moduleSlots[i].TryLoadModule(keyData))
                    inactiveModules.Add(moduleSlots[i]);
            }

            // An empty layout is logged but the sequence still runs, leaving a machine with no
            // modules to start.
            if (inactiveModules.Count <= 0)
            {
                Debug.LogError("Tried to load modules using WorldItemData " + keyData + " but no layout was found. Make sure there is a Ruleset using this data in the ruleset list. Talk to Jordan if you need help.");
            }

			// Cleared before opening, so a later load waits for the next retraction to finish.
			doorsClosed = false;
			machineAnimation.clip = openDoors;
			machineAnimation.Play();
			PlayOpenDoorSounds();
			// The cord's parent stays hidden during opening; it is shown again only for a battery
			// below full charge.
			pullCord.gameObject.transform.parent.gameObject.SetActive(false);
			yield return new WaitForSeconds(openDoors.length);
            
			machineAnimation.clip = raiseModules;
			machineAnimation.Play();
			yield return new WaitForSeconds(raiseModules.length);

			if (currentBattery.CurrentChargePercentage < 1)
			{
				pullCord.gameObject.transform.parent.gameObject.SetActive(true);
				machineAnimation.clip = openRipCord;
				machineAnimation.Play();
				LanlaLin.Audio.AudioManager.Instance.Play(pullCordClip, pullCord.transform);
				yield return new WaitForSeconds(openRipCord.length);
				pullCordInteractableCollider.enabled = true;
			}
			
            attachedBatteryGrabbable.enabled = true;
		}

        /// <summary>
        /// Same selection and state changes as LoadLayoutAsync, with each animation snapped to its
        /// last frame in the same order and no waits or door sounds.
        /// </summary>
        private void LoadLayoutInstant(WorldItemData keyData)
        {
			inactiveModules = new List<MicroverseMachineModuleSlot>();
			for (int i = 0; i < moduleSlots.Length; i++)
			{
				if (moduleSlots[i].TryLoadModule(keyData))
					inactiveModules.Add(moduleSlots[i]);
			}
			
            if (inactiveModules.Count <= 0)
            {
                Debug.LogError("Tried to load modules using WorldItemData " + keyData + " but no layout was found. Make sure there is a Ruleset using this data in the ruleset list. Talk to Jordan if you need help.");
            }
			
			doorsClosed = false;

            SampleLastFrameOfAnimation(openDoors);
            SampleLastFrameOfAnimation(raiseModules);
            
			if (currentBattery.CurrentChargePercentage < 1)
			{
				pullCord.gameObject.transform.parent.gameObject.SetActive(true);
				SampleLastFrameOfAnimation(openRipCord);
				pullCordInteractableCollider.enabled = true;
			}
			
            attachedBatteryGrabbable.enabled = true;
		}
        #endregion


        #region GAMEPLAY
        void StartGame()
        {
            isGameRunning = true;
			
            // Both timings start at their maximum, the easiest setting; UpdateRuleValues shortens
            // them as difficulty grows.
            currentModuleTimerLength = currentRuleset.maxModuleTimerLength;
            currentTimeBetweenActions = currentRuleset.maxTimeBetweenActions;


            if (currentBattery.IsInfiniteBattery)
            {
                currentBattery.ResetInfiniteBatteryCounter();
            }


            // Strikes and their indicators are reset at the start of every game.
            strikes = 0;
            for (int i = 0; i < strikeCounters.Length; i++)
            {
                strikeCounters[i].SetActive(false);
            }
			
			LanlaLin.Audio.AudioManager.Instance.Play(onPullCordClip, pullCord.transform);
            StartCoroutine(GameRunningRoutine());
        }


        /// <summary>
        /// Each frame, this loop starts a module once the action interval has passed, then either
        /// ends the game or raises difficulty. For infinite batteries it also rebuilds the planet
        /// once charge reaches full. The loop exits on the frame after EndGame clears
        /// isGameRunning.
        /// </summary>
        IEnumerator GameRunningRoutine()
        {
            // Locking runs alongside the start delay rather than before it.
            StartCoroutine(GameStartLockdownRoutine());

            yield return new WaitForSeconds(delayBeforeGameStart);

            // Grows by deltaTime / timeToMaxDifficulty each frame; with timeToMaxDifficulty 60 it
            // reaches 1 after about 60 seconds of play.
            float gameDifficultyProgress = 0f;
            planetMakerController.CreatePlanet(currentBattery.CurrentChargePercentage);

			// Starting at 0 means the first check measures the whole time since startup, so the
			// first module starts on the first frame unless fewer than currentTimeBetweenActions
			// seconds have passed since launch.
			float lastActionStart = 0f;
            while (isGameRunning)
            {
				if ((Time.time - lastActionStart) >= (currentTimeBetweenActions))
                {
                    TryStartNewModule();
					lastActionStart = Time.time;
                }

                // An infinite battery never ends the game by charge, only by strikes.
                if (strikes >= currentRuleset.numMissedModulesToFail || (chargeProgress >= 1 && !currentBattery.IsInfiniteBattery))
                {
                    EndGame(chargeProgress);
                }
                else
                {
                    gameDifficultyProgress += Time.deltaTime / currentRuleset.timeToMaxDifficulty;
                    UpdateRuleValues(gameDifficultyProgress);
                }


                // For an infinite battery, a full charge triggers a rebuild that resets
                // chargeProgress to 0, so charging can repeat within one game.
                if (chargeProgress >= 1f && currentBattery.IsInfiniteBattery && recreatePlanetRoutine == null)
                {
                    recreatePlanetRoutine = StartCoroutine(RecreatePlanet());
                }

                yield return null;
            }
        }


        /// <summary>
        /// Disables the cord and the battery's pickup, waits half a second, closes the cord and
        /// hides it, then plays the battery lock animation and sound. It assumes the battery is the
        /// first item on the attach point.
        /// </summary>
        IEnumerator GameStartLockdownRoutine()
        {
            pullCordInteractableCollider.enabled = false;
            batteryAttachPoint.AttachedItems[0].PickupableItem.enabled = false;

            yield return new WaitForSeconds(0.5f);

            machineAnimation.clip = closeRipCord;
            machineAnimation.Play();
            yield return new WaitForSeconds(closeRipCord.length);
            pullCord.gameObject.transform.parent.gameObject.SetActive(false);
            
            machineAnimation.clip = lockBattery;
            machineAnimation.Play();
            
            if (lockBatteryClip != null)
            {
                LanlaLin.Audio.AudioManager.Instance.Play(lockBatteryClip, batteryAttachPoint.transform.position);
            }
        }

        /// <summary>
        /// Each value is its curve sampled at the game's progress, times the maximum, then clamped
        /// to the range. For example, with a max of 4 s and a min of 1 s, a curve value of 0.5
        /// gives 2 s, while 0.1 gives 0.4 s, which is clamped up to 1 s.
        /// </summary>
        void UpdateRuleValues(float gameProgress)
        {
            currentTimeBetweenActions = Mathf.Clamp(currentRuleset.timeBetweenActionsCurve.Evaluate(gameProgress) * currentRuleset.maxTimeBetweenActions, currentRuleset.minTimeBetweenActions, currentRuleset.maxTimeBetweenActions); 
            currentModuleTimerLength = Mathf.Clamp(currentRuleset.moduleTimerLengthCurve.Evaluate(gameProgress) * currentRuleset.maxModuleTimerLength, currentRuleset.minModuleTimerLength, currentRuleset.maxModuleTimerLength);
        }


        /// <summary>
        /// Stops the loop, writes the result to the battery, and plays the end sound unless
        /// instant. It reports world events by progress tier, then deactivates every slot, unhooks
        /// all slot events, and returns active slots to the idle list. Finally it unlocks, animated
        /// or instant.
        /// </summary>
        void EndGame(float gameProgress, bool instant = false)
        {
            isGameRunning = false;

            // An infinite battery is always left at zero charge; others keep the progress earned.
            currentBattery.SetChargeAmount(currentBattery.IsInfiniteBattery ? 0 : gameProgress, instant);

            gameAudioSourceHelper.Clip = (gameProgress >= 1) ? gameEndSuccessClip : gameEndFailClip;

            if (currentBattery.IsInfiniteBattery)
            {
                // For an infinite battery, the sound depends on whether its counter reached the
                // stored high score, not on charge.
                gameAudioSourceHelper.Clip = currentBattery.InfiniteBatteryCounter >= GlobalStorage.Instance.GameStateData.MicroverseBatteryHighScore ? gameEndSuccessClip : gameEndFailClip;
            }

            gameAudioSourceHelper.Loop = false;
            if (!instant)
                gameAudioSourceHelper.Play();



            // Progress falls into three failure tiers, 0.1 or less, 0.5 or less, and 0.99 or less.
            // Above 0.99 no failure event is sent; for example, 0.3 sends only the second tier's
            // event.
            if (gameProgress <= 0.1f)
            {
                WorldEventsManager.Instance.EventOccurredItemAppliedToItem(myWorldItem.Data, currentBattery.GetComponent<WorldItem>().Data, "MICROVERSE_FAILED_A");
            }
            else if (gameProgress <= 0.5f)
            {
                WorldEventsManager.Instance.EventOccurredItemAppliedToItem(myWorldItem.Data, currentBattery.GetComponent<WorldItem>().Data, "MICROVERSE_FAILED_B");
            }
            else if (gameProgress <= 0.99f)
            {
                WorldEventsManager.Instance.EventOccurredItemAppliedToItem(myWorldItem.Data, currentBattery.GetComponent<WorldItem>().Data, "MICROVERSE_FAILED_C");
            }

            WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "USED");
            // This is checked after SetChargeAmount, so it reflects the charge just written.
            if (currentBattery.CurrentChargePercentage >= 1)
            {
                WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "ACTIVATED");
            }


            for (int i = 0; i < moduleSlots.Length; i++)
            {
                moduleSlots[i].DeactivateModule();
                moduleSlots[i].OnModuleComplete -= ModuleComplete;
                moduleSlots[i].OnModuleFail -= ModuleFail;
            }

            // Every active slot goes back to the idle pool, without duplicates, so the next game
            // starts with all loaded slots available.
            while (activeModules.Count > 0)
            {
                if (!inactiveModules.Contains(activeModules[0]))
                    inactiveModules.Add(activeModules[0]);

                activeModules[0].OnModuleComplete -= ModuleComplete;
                activeModules[0].OnModuleFail -= ModuleFail;
                activeModules.RemoveAt(0);
            }

            if (!instant)
            {
                StartCoroutine(GameEndUnlockRoutine());
            }
            else
            {
                GameEndUnlockInstant();
            }
        }
        #endregion

        #region MODULE
        /// <summary>
        /// Returns false without changes when no slot is idle or maxModulesActive is already
        /// reached. Otherwise it starts a random idle slot with the current timer length,
        /// subscribes to its results, and moves it to activeModules.
        /// </summary>
        bool TryStartNewModule()
        {
            if (inactiveModules.Count > 0 && activeModules.Count < currentRuleset.maxModulesActive)
            {
                int index = UnityEngine.Random.Range(0, inactiveModules.Count);

                inactiveModules[index].StartModule(currentModuleTimerLength);
                inactiveModules[index].OnModuleComplete += ModuleComplete;
                inactiveModules[index].OnModuleFail += ModuleFail;

                activeModules.Add(inactiveModules[index]);
                inactiveModules.RemoveAt(index);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resets charge first, then waits for the planet to be destroyed and recreated at zero
        /// before clearing the handle that blocks other rebuilds.
        /// </summary>
        IEnumerator RecreatePlanet()
        {
            chargeProgress = 0;
            
            yield return planetMakerController.DestroyPlanet();
			
            yield return planetMakerController.CreatePlanet(0);
            recreatePlanetRoutine = null;
        }

        /// <summary>
        /// While a game runs, a completion adds charge and unsubscribes the slot. For an infinite
        /// battery it also counts toward the battery's counter, but adds no charge while a rebuild
        /// is in progress. The list moves run even when no game is running.
        /// </summary>
        void ModuleComplete(MicroverseMachineModuleSlot completedModule)
        {
            if (isGameRunning)
            {
                if (currentBattery.IsInfiniteBattery)
                {
                    currentBattery.AddToInifinteBatteryCounter();

                    if (recreatePlanetRoutine == null)
                    {
                        chargeProgress += 1f / currentRuleset.numActionsToFullCharge;
                        planetMakerController.SetTerraformingProgress(chargeProgress);
                    }
                }
                else
                {
                    // The progress bar tracks charge only for regular batteries.
                    chargeProgress += 1f / currentRuleset.numActionsToFullCharge;
                    planetMakerController.SetTerraformingProgress(chargeProgress);
                    progressBar.SetProgressPercentage(chargeProgress);
                }

                completedModule.OnModuleComplete -= ModuleComplete;
                completedModule.OnModuleFail -= ModuleFail;
            }

            if (!inactiveModules.Contains(completedModule))
                inactiveModules.Add(completedModule);

            if (activeModules.Contains(completedModule))
                activeModules.Remove(completedModule);
        }

        /// <summary>
        /// While a game runs, a failure lights the next strike indicator and counts a strike; the
        /// list moves happen in any case.
        /// </summary>
        void ModuleFail(MicroverseMachineModuleSlot failedModule)
        {
            if (isGameRunning)
            {
			    failedModule.OnModuleComplete -= ModuleComplete;
                failedModule.OnModuleFail -= ModuleFail;

                if (strikes < strikeCounters.Length)
                {
                    strikeCounters[strikes].SetActive(true);
                }

                strikes++;
            }

            if (!inactiveModules.Contains(failedModule))
                inactiveModules.Add(failedModule);

            if (activeModules.Contains(failedModule))
                activeModules.Remove(failedModule);
        }
        #endregion

        #region ANIMATIONS
        /// <summary>
        /// Reverses the layout sequence: it hides the cord, lowers the modules with door sounds,
        /// and closes the doors, each step waiting for its clip. Only after the doors are shut are
        /// slots cleared and doorsClosed set, so a pending LoadLayoutAsync can proceed.
        /// </summary>
        private IEnumerator RetractModulesAsync()
        {
			pullCordInteractableCollider.enabled = false;
			machineAnimation.clip = closeRipCord;
			machineAnimation.Play();
			yield return new WaitForSeconds(closeRipCord.length);
			
			pullCord.gameObject.transform.parent.gameObject.SetActive(false);
            machineAnimation.clip = lowerModules;
            machineAnimation.Play();
			
			PlayCloseDoorSounds();
			yield return new WaitForSeconds(lowerModules.length);

            machineAnimation.clip = closeDoors;
            machineAnimation.Play();
			yield return new WaitForSeconds(closeDoors.length);
			
			for (int i = 0; i < moduleSlots.Length; i++)
			{
                moduleSlots[i].ClearModule();
			}
			
            doorsClosed = true;
		}


        /// <summary>
        /// Snaps the same three animations to their end poses in the same order, then clears slots
        /// and marks the doors closed.
        /// </summary>
        private void RetractModulesInstant()
        {
            pullCordInteractableCollider.enabled = false;
            SampleLastFrameOfAnimation(closeRipCord);
            pullCord.gameObject.transform.parent.gameObject.SetActive(false);
            SampleLastFrameOfAnimation(lowerModules);
            SampleLastFrameOfAnimation(closeDoors);
            for (int i = 0; i < moduleSlots.Length; i++)
            {
                moduleSlots[i].ClearModule();
            }

            doorsClosed = true;
        }

        /// <summary>
        /// One door sound plays at each slot's position.
        /// </summary>
        private void PlayOpenDoorSounds()
        {
            for (int i = 0; i < moduleSlots.Length; i++)
            {
                LanlaLin.Audio.AudioManager.Instance.Play(doorOpenClip, moduleSlots[i].transform);
            }
        }
		
		private void PlayCloseDoorSounds()
		{
			for (int i = 0; i < moduleSlots.Length; i++)
			{
				LanlaLin.Audio.AudioManager.Instance.Play(doorCloseClip, moduleSlots[i].transform);
			}
		}
		
        #endregion

        #region UNLOCK ANIMATIONS
        /// <summary>
        /// After the end delay it waits for the planet to be destroyed, pauses a second, then
        /// unlocks the battery. The battery becomes grabbable again once the unlock clip has
        /// finished. The cord reopens only if the battery is still below full charge.
        /// </summary>
        IEnumerator GameEndUnlockRoutine()
        {
            yield return new WaitForSeconds(delayToDestroyPlanet);

            yield return planetMakerController.DestroyPlanet();
            yield return new WaitForSeconds(1f);
            machineAnimation.clip = unlockBatteryAnimationClip;
            machineAnimation.Play();
            if (lockBatteryClip != null)
            {
                LanlaLin.Audio.AudioManager.Instance.Play(lockBatteryClip, batteryAttachPoint.transform.position);
            }

            yield return new WaitForSeconds(unlockBatteryAnimationClip.length);
            attachedBatteryGrabbable.enabled = true;

            if (currentBattery.CurrentChargePercentage < 1)
            {
                machineAnimation.clip = openRipCord;
                machineAnimation.Play();
                LanlaLin.Audio.AudioManager.Instance.Play(pullCordClip, pullCord.transform);
                pullCord.gameObject.transform.parent.gameObject.SetActive(true);
                pullCordInteractableCollider.enabled = true;
            }
        }
        /// <summary>
        /// Resets the planet maker instead of waiting for a destroy, then snaps to the unlocked
        /// pose and reopens the cord if the battery is not full.
        /// </summary>
        private void GameEndUnlockInstant()
        {
			planetMakerController.ResetPlanetMaker();
            SampleLastFrameOfAnimation(unlockBatteryAnimationClip);
            attachedBatteryGrabbable.enabled = true;

            if (currentBattery.CurrentChargePercentage < 1)
            {
                SampleLastFrameOfAnimation(openRipCord);
                pullCord.gameObject.transform.parent.gameObject.SetActive(true);
                pullCordInteractableCollider.enabled = true;
            }
        }
        #endregion

        #region UTILITY_METHODS
        /// <summary>
        /// Sets the clip's state to its end, plays it, and samples once to apply that final pose;
        /// Stop then halts the state so the clip does not keep running.
        /// </summary>
        void SampleLastFrameOfAnimation(AnimationClip clip)
        {
            machineAnimation[clip.name].normalizedTime = 1f;
            machineAnimation.clip = clip;
            machineAnimation.Play();
            machineAnimation.Sample();
            machineAnimation.Stop();
        }
        #endregion
    }
