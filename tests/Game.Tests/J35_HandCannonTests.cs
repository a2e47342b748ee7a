/*
 * Builds a hand-cannon platform from bare GameObjects and checks the sequence it starts. Both
 * hands resting on the two detection zones spawn a visor, which lands in the head's glasses slot,
 * switches the weapon on the second hand on and brings up a combat setup from the visor's prefab.
 * BuildArena has to run first, because it sets every field the helpers use. The visor and combat
 * templates sit under an inactive Prefabs root, so only their spawned copies wake. PullTrigger
 * presses and releases the weapon hand's grab input, and Target records the instigator of each
 * hit.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J35_HandCannonTests : GameTest
    {
        MasterHMDAndInputController rig;
        /// <summary>
        /// The test's own visor data, later compared against what ends up in the glasses slot.
        /// </summary>
        WorldItemData visorData = Resources.Load<WorldItemData>("Start/Visor");
        AttachablePoint glassesPoint;
        BodyPartDetectionZone leftZone, rightZone;
        GameObject combatPrefab, weapon;
        HandBlasterController blaster;
        AudioSourceHelper blasterAudio;
        HurtTarget hurtTarget;
        AudioClip fireClip = Resources.Load<AudioClip>("Start/BlasterFire");
        AudioClip cantFireClip = Resources.Load<AudioClip>("Start/BlasterEmpty");
        /// <summary>
        /// Filled by BuildArena's log listener with every message that is not a plain Log, warnings
        /// included.
        /// </summary>
        List<string> errors = new List<string>();

        // The scene: the two hand platforms and the visor they hand out; the rig holds the head's glasses slot and the
        // weapon on each hand.
        void BuildArena()
        {
            rig = FirstScene.Create();
            Application.logMessageReceived += (text, stack, type) => { if (type != LogType.Log) errors.Add(text + stack); };
            glassesPoint = rig.Head.GetComponent<HeadDecoManager>().GlassesAttachPoint;
            // The weapon is a child of the second hand, which is also the hand PutHandsOnPlatforms
            // places on the right zone.
            weapon = rig.Hands[1].transform.Find("Weapon").gameObject;
            blaster = weapon.GetComponent<HandBlasterController>();
            blasterAudio = weapon.transform.Find("Audio1").GetComponent<AudioSourceHelper>();

            Transform prefabs = new GameObject("Prefabs").transform;
            // Deactivating the root keeps the visor and combat templates built under it asleep.
            prefabs.gameObject.SetActive(false);
            GameObject visor = Child(prefabs, "Visor");
            visor.AddComponent<Rigidbody>().isKinematic = true;
            JobScene.Set(visor.AddComponent<WorldItem>(), "data", visorData);
            visor.AddComponent<PickupableItem>();
            AttachableItem attachable = visor.AddComponent<AttachableItem>();
            combatPrefab = Child(prefabs, "CombatStuff");
            combatPrefab.AddComponent<CombatController>();
            // The combat setup needs a cover parent and an enemies parent. The last test puts
            // children into both.
            JobScene.Set(combatPrefab.GetComponent<CombatController>(), "coverParent", Child(combatPrefab.transform, "Cover").transform);
            JobScene.Set(combatPrefab.GetComponent<CombatController>(), "enemiesParent", Child(combatPrefab.transform, "Enemies").transform);
            HandBlasterHelmetController helmet = visor.AddComponent<HandBlasterHelmetController>();
            JobScene.Set(helmet, "attach", attachable);
            GameObject ui = Child(visor.transform, "HelmetUI");
            // The helmet UI starts hidden, and the first test expects it to be shown once the
            // visor is attached.
            ui.SetActive(false);
            JobScene.Set(helmet, "helmetUI", ui);
            // The helmet is given the combat prefab itself, not a copy.
            JobScene.Set(helmet, "combatStuff", combatPrefab);

            // The platform stays inactive until its zones and spawner are wired, and it is
            // activated at the end.
            GameObject platform = new GameObject("HandCannonPlatform");
            platform.SetActive(false);
            // The zones are 0.8 m apart, one for each hand, at the same height and depth.
            leftZone = Zone(platform.transform, new Vector3(-0.4f, 1f, 1f));
            rightZone = Zone(platform.transform, new Vector3(0.4f, 1f, 1f));
            GameObjectPrefabSpawner spawner = Child(platform.transform, "VisorSpawner").AddComponent<GameObjectPrefabSpawner>();
            JobScene.Set(spawner, "prefab", visor);
            // With spawnOnAwake off, a visor appears only when the platform asks for one.
            JobScene.Set(spawner, "spawnOnAwake", false);
            HandCannonPlatformController controller = platform.AddComponent<HandCannonPlatformController>();
            JobScene.Set(controller, "leftBodyPartDetector", leftZone);
            JobScene.Set(controller, "rightBodyPartDetector", rightZone);
            JobScene.Set(controller, "visorSpawner", spawner);
            platform.SetActive(true);
            // Two frames let the platform controller start before any hand moves.
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Creates a 0.2 m trigger box with a body-part detector on it at a world position.
        /// </summary>
        static BodyPartDetectionZone Zone(Transform parent, Vector3 position)
        {
            GameObject zone = Child(parent, "Platform");
            zone.transform.position = position;
            zone.AddComponent<BoxCollider>().isTrigger = true;
            zone.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
            return zone.AddComponent<BodyPartDetectionZone>();
        }

        static GameObject Child(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            // Passing false to SetParent keeps the child at its parent's origin.
            go.transform.SetParent(parent, false);
            return go;
        }

        void PutHandsOnPlatforms()
        {
            // Each hand is teleported onto its own zone, and three frames let the triggers report.
            rig.Hands[0].transform.position = leftZone.transform.position;
            rig.Hands[1].transform.position = rightZone.transform.position;
            EngineLoop.RunFrames(3);
        }

        // A target at an offset from the right hand's weapon; its hits are counted.
        List<DamageInstigator> Target(Vector3 offset)
        {
            GameObject target = new GameObject("Target");
            target.transform.position = blaster.transform.position + offset;
            target.AddComponent<BoxCollider>().size = Vector3.one;
            target.AddComponent<Rigidbody>().isKinematic = true;
            hurtTarget = target.AddComponent<HurtTarget>();
            List<DamageInstigator> hits = new List<DamageInstigator>();
            hurtTarget.OnTargetHit += (damage, point, by) => hits.Add(by);
            return hits;
        }

        /// <summary>
        /// Holds grab for ten frames and then releases it for ten. The release matters, because a
        /// blocked shot clicks only after the trigger has been let go.
        /// </summary>
        void PullTrigger()
        {
            Debug_TrackedInputController input = rig.Hands[1].GetComponent<Debug_TrackedInputController>();
            input.isGrabbing = true;
            EngineLoop.RunFrames(10);
            input.isGrabbing = false;
            EngineLoop.RunFrames(10);
        }

        [Fact]
        public void HandsOnBothPlatformsPutOnTheVisorAndTheHandsShoot()
        {
            BuildArena();
            PutHandsOnPlatforms();

            // The first attached item in the glasses slot carries the visor data.
            Assert.Same(visorData, glassesPoint.AttachedItems[0].GetComponent<WorldItem>().Data);
            Assert.True(weapon.activeSelf);
            Assert.False(rig.Hands[1].transform.Find("HandModel").gameObject.activeSelf);
            Assert.True(CombatController.Instance);
            Assert.True(glassesPoint.AttachedItems[0].transform.Find("HelmetUI").gameObject.activeSelf);
            // Every test that shoots first waits 2.5 s after the visor goes on.
            EngineLoop.RunSeconds(2.5f);

            // The offset is 4 m along world +z from the blaster.
            List<DamageInstigator> hits = Target(new Vector3(0f, 0f, 4f));
            PullTrigger();

            Assert.Single(hits);
            // The hit is reported with a HitScanBullet as the instigator.
            Assert.IsType<HitScanBullet>(hits[0]);
            Assert.Same(fireClip, blasterAudio.Clip);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        [Fact]
        public void OneHandOnOnePlatformOrAHandReenteringGivesNoFurtherVisor()
        {
            BuildArena();
            rig.Hands[1].transform.position = rightZone.transform.position;
            EngineLoop.RunFrames(3);
            // One hand on one zone attaches nothing to the glasses slot.
            Assert.False(glassesPoint.HasContents);

            PutHandsOnPlatforms();
            // The left hand leaves its zone and comes back.
            rig.Hands[0].transform.position = Vector3.zero;
            EngineLoop.RunFrames(3);
            PutHandsOnPlatforms();

            // FindObjectsOfType skips inactive objects, so the template visor is not counted. Only
            // one visor was spawned.
            Assert.Single(Object.FindObjectsOfType<HandBlasterHelmetController>());
        }

        [Fact]
        public void AimingAtASafetyTargetBlocksTheShotWithAClick()
        {
            WorldItemData pet = ScriptableObject.CreateInstance<WorldItemData>();
            BuildArena();
            // The pet data is placed on the safety list before the visor goes on.
            JobScene.Set(blaster, "safetyTargets", new[] { pet });
            PutHandsOnPlatforms();
            EngineLoop.RunSeconds(2.5f);
            List<DamageInstigator> hits = Target(new Vector3(0f, 0f, 4f));
            JobScene.Set(hurtTarget.gameObject.AddComponent<WorldItem>(), "data", pet);

            // The click comes once the trigger has been let go since the last blocked shot.
            PullTrigger();
            // The first blocked pull makes no sound.
            Assert.Null(blasterAudio.Clip);
            PullTrigger();
            Assert.Empty(hits);
            // The second pull is also blocked, and this time it plays the empty-click clip.
            Assert.Same(cantFireClip, blasterAudio.Clip);

            // Once the target carries data that is not on the safety list, the next pull hits it.
            JobScene.Set(hurtTarget.GetComponent<WorldItem>(), "data", visorData);
            PullTrigger();
            Assert.Single(hits);
        }

        [Fact]
        public void AnEmptyClipReloadsBeforeTheNextShot()
        {
            BuildArena();
            PutHandsOnPlatforms();
            EngineLoop.RunSeconds(2.5f);
            List<DamageInstigator> hits = Target(new Vector3(0f, 0f, 4f));

            // Six rounds, then a click.
            for (int i = 0; i < 7; i++)
            {
                PullTrigger();
            }
            Assert.Equal(6, hits.Count);
            Assert.Same(cantFireClip, blasterAudio.Clip);

            // After a 1.6 s wait the clip has reloaded, and the next pull lands the seventh hit.
            EngineLoop.RunSeconds(1.6f);
            PullTrigger();
            Assert.Equal(7, hits.Count);
        }

        [Fact]
        public void ABlasterOutsideAHandWarnsAndReadsNoInput()
        {
            BuildArena();
            // The copy is parented under a plain object instead of a hand.
            HandBlasterController loose = Object.Instantiate(weapon, new GameObject("Table").transform).GetComponent<HandBlasterController>();
            // Passing true lets the search also find components on inactive children.
            AudioSourceHelper audio = loose.GetComponentInChildren<AudioSourceHelper>(true);
            loose.gameObject.SetActive(true);
            EngineLoop.RunSeconds(2.5f);

            // A warning is expected. The message text is matched exactly, including its double
            // space.
            Assert.Contains(errors, e => e.StartsWith("HandWeaponController is designed to only function  as an alternative to a hand"));
            Assert.NotSame(fireClip, audio.Clip);
        }

        [Fact]
        public void DeathEndsTheCombatAndTheNextTeleportTakesTheVisorOff()
        {
            BuildArena();
            PutHandsOnPlatforms();
            CombatController combat = CombatController.Instance;

            // On death, the combat object is destroyed within two frames, but the weapon stays on.
            DeathController.Instance.PlayerDeath();
            EngineLoop.RunFrames(2);
            Assert.False(combat);
            Assert.True(weapon.activeSelf);

            // The next head teleport removes the visor, switches the weapon off and shows the hand
            // model again.
            GlobalStorage.Instance.TeleportationController.TeleportHead(null, false);
            Assert.False(glassesPoint.HasContents);
            Assert.False(weapon.activeSelf);
            Assert.True(rig.Hands[1].transform.Find("HandModel").gameObject.activeSelf);

            // The platforms hand out a new visor, and with it a new combat setup.
            rig.Hands[0].transform.position = Vector3.zero;
            EngineLoop.RunFrames(3);
            PutHandsOnPlatforms();
            Assert.True(weapon.activeSelf);
            Assert.True(CombatController.Instance);
        }

        /// <summary>
        /// Two shots at a heat cost of 60 each turn the meter to the overheated red at 1.5 times
        /// brightness, and the third pull lands nothing. After 1.6 s the meter is back to its cold
        /// color and a shot hits again.
        /// </summary>
        [Fact]
        public void TheBlasterOverheatsAndCoolsDownBeforeFiringAgain()
        {
            BuildArena();
            MeshRenderer meter = new GameObject("HeatMeter").AddComponent<MeshRenderer>();
            meter.material = new Material((Shader)null);
            Color cold = meter.material.GetColor("_EmissionColor");
            JobScene.Set(blaster, "renderersToHeatUp", new[] { meter });
            JobScene.Set(blaster, "overheatedMeterColor", Color.red);
            // Selects firing mechanic 0 on the blaster.
            JobScene.Set(blaster, "firingMechanic", 0);
            JobScene.Set(blaster, "bulletHeatCost", 60f);
            PutHandsOnPlatforms();
            EngineLoop.RunSeconds(2.5f);
            List<DamageInstigator> hits = Target(new Vector3(0f, 0f, 4f));

            PullTrigger();
            PullTrigger();
            Assert.Equal(Color.red * 1.5f, meter.material.GetColor("_EmissionColor"));
            PullTrigger();
            Assert.Equal(2, hits.Count);

            EngineLoop.RunSeconds(1.6f);
            Assert.Equal(cold, meter.material.GetColor("_EmissionColor"));
            PullTrigger();
            Assert.Equal(3, hits.Count);
        }

        [Fact]
        public void TheLastEnemyEndsTheCombatAndRunningOutOfCoverKillsThePlayer()
        {
            BuildArena();
            // The combat copy is given two cover pieces and one enemy.
            Child(combatPrefab.transform.Find("Cover"), "Crate");
            Child(combatPrefab.transform.Find("Cover"), "Barrel");
            Child(combatPrefab.transform.Find("Enemies"), "Alien");
            PutHandsOnPlatforms();

            // Killing the only enemy destroys the combat within a frame.
            CombatController.Instance.EnemyKilled();
            EngineLoop.RunFrames(1);
            Assert.False(CombatController.Instance);

            // A fresh combat copy with the same two cover pieces: the first health change leaves
            // the player alive, and the second kills them. The combat object is then destroyed a
            // frame later.
            CombatController combat = Object.Instantiate(combatPrefab).GetComponent<CombatController>();
            EngineLoop.RunFrames(1);
            combat.ModifyHealth(1);
            Assert.False(DeathController.Instance.PlayerIsDead);
            combat.ModifyHealth(1);
            Assert.True(DeathController.Instance.PlayerIsDead);
            EngineLoop.RunFrames(1);
            Assert.False(combat);
        }
    }
}
