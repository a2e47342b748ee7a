using LanlaLin;
using LanlaLin.Computer;
using LanlaLin.Teleportation;
using UnityEngine;

namespace Game.Tests
{
    // What the scene files of jobs J25-J29 would hold, and the player's hand and mouse actions those tests share.
    internal static class J25Scene
    {
        static readonly Vector3 Home = new Vector3(0.25f, 1.2f, 0.3f);

        // Adds (or takes) a component and sets its serialized fields, given as name, value pairs.
        public static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            T c = go.GetComponent<T>() ?? go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                JobScene.Set(c, (string)fields[i], fields[i + 1]);
            }
            return c;
        }

        public static GameObject Child(GameObject parent, string name, Vector3 at, bool active = true)
        {
            GameObject go = JobScene.Inactive(name, parent != null ? parent.transform : null);
            go.transform.localPosition = at;
            go.SetActive(active);
            return go;
        }

        // A pickup of the kind (its own kind by name if none): a free body that does not fall, left inactive.
        public static GameObject Item(string name, Vector3 at, WorldItemData data = null)
        {
            GameObject go = Child(null, name, at, false);
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<PickupableItem>();
            JobScene.Item(go, data ?? JobScene.Asset<WorldItemData>(name));
            return go;
        }

        // A prefab asset: under an inactive root, so it neither runs nor is found until instantiated.
        public static GameObject Prefab(GameObject go)
        {
            go.transform.SetParent(JobScene.Inactive("Prefabs").transform, false);
            go.SetActive(true);
            return go;
        }

        public static Material Mat(string name)
        {
            return new Material(Shader.Find("Standard")) { name = name };
        }

        public static Renderer Lit(GameObject parent, string name, Material material = null)
        {
            Renderer r = Child(parent, name, Vector3.zero).AddComponent<MeshRenderer>();
            r.sharedMaterial = material ?? Mat(name);
            return r;
        }

        public static AttachablePoint Point(GameObject parent, string name, Vector3 at, AttachablePointData data = null)
        {
            GameObject go = Child(parent, name, at, false);
            go.AddComponent<SphereCollider>().radius = 0.05f;
            go.GetComponent<SphereCollider>().isTrigger = true;
            AttachablePoint point = Add<AttachablePoint>(go, "data", data);
            go.SetActive(true);
            return point;
        }

        // A teleport zone with the parts its blocked check colours.
        public static TeleportZone Zone(UniqueObjectData data, Vector3 at)
        {
            GameObject go = Child(null, data.name, at, false);
            TeleportZone zone = Add<TeleportZone>(go, "uniqueObject", Add<UniqueObject>(go, "uniqueObjectData", data), "worldItem", JobScene.Item(go, JobScene.Asset<WorldItemData>(data.name)),
                "spotRenderer", Lit(go, "Spot"), "spotPFX", Child(go, "SpotPfx", Vector3.zero).AddComponent<ParticleSystem>());
            go.SetActive(true);
            return zone;
        }

        // The right hand goes to the item and closes on it.
        public static void Grab(MasterHMDAndInputController rig, GameObject item)
        {
            rig.Hands[1].transform.position = item.transform.position;
            EngineLoop.RunFrames(2);
            rig.Hands[1].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
        }

        public static void MoveHand(MasterHMDAndInputController rig, Vector3 to)
        {
            rig.Hands[1].transform.position = to;
            EngineLoop.RunFrames(5);
        }

        public static void Release(MasterHMDAndInputController rig)
        {
            rig.Hands[1].GetDebugTrackedController().isGrabbing = false;
            EngineLoop.RunFrames(2);
        }

        // The right hand takes the item, lets go of it at the point and comes back.
        public static void Carry(MasterHMDAndInputController rig, GameObject item, Vector3 to)
        {
            Grab(rig, item);
            MoveHand(rig, to);
            Release(rig);
            MoveHand(rig, Home);
        }

        // The right hand pushes the button in and comes back.
        public static void Press(MasterHMDAndInputController rig, PushableButton button)
        {
            rig.Hands[1].transform.position = button.transform.position;
            EngineLoop.RunFrames(10);
            rig.Hands[1].transform.position = Home;
            EngineLoop.RunFrames(10);
        }

        // A screen element of the given size in pixels.
        public static GameObject UI(string name, GameObject parent, float x, float y, bool active = true, float size = 80f)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            ((RectTransform)go.transform).sizeDelta = new Vector2(size, size);
            go.SetActive(active);
            return go;
        }

        // The PC on an inactive tower: its screen content at the given point, seen by a camera 500 in front of it
        // with a 90 degree view onto a 1000 pixel target, so pixel (x, y) shows content point (x - 500, y - 500).
        public static ComputerController Computer(GameObject tower, Vector3 screen, GameObject os)
        {
            Camera cam = Child(tower, "ScreenCamera", Vector3.zero).AddComponent<Camera>();
            cam.transform.position = screen - new Vector3(0f, 0f, 500f);
            cam.fieldOfView = 90f;
            cam.targetTexture = new RenderTexture(1000, 1000, 24);
            GameObject content = Child(tower, "Content", Vector3.zero);
            content.transform.position = screen;
            GameObject speaker = Child(tower, "Speaker", Vector3.zero);
            speaker.AddComponent<AudioSource>();
            ComputerController computer = Add<ComputerController>(tower, "_contentRootCamera", cam, "_contentRoot", content.transform, "_osPrefab", os, "_audio", speaker.AddComponent<ComputerSpeaker>());
            // The desk mouse beside the tower: 2000 cursor pixels a metre.
            GameObject mouse = Child(tower, "Mouse", new Vector3(0.5f, 0f, 0f));
            mouse.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            mouse.AddComponent<Rigidbody>().isKinematic = true;
            Add<ComputerMouse>(mouse, "_computer", computer);
            return computer;
        }

        // The player slides the cursor to the screen's corner and then onto the element, and clicks.
        public static void Click(ComputerController computer, Component c)
        {
            Vector3 p = c.transform.position - computer.ContentRootCamera.transform.position;
            MoveMouse(computer, true, new Vector2(-2000f, -2000f), new Vector2(p.x + 500f, p.y + 500f));
        }

        // The player takes the desk mouse in the left hand (given a Touch controller at the start), slides it by each number of cursor
        // pixels in turn (2000 a metre), clicks with the index trigger if asked, and lets go.
        public static void MoveMouse(ComputerController computer, bool click, params Vector2[] slides)
        {
            HandController hand = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0];
            hand.transform.position = computer.GetComponentInChildren<ComputerMouse>().transform.position;
            EngineLoop.RunFrames(2);
            Press(OVRInput.Button.PrimaryHandTrigger, true);
            foreach (Vector2 pixels in slides)
            {
                hand.transform.position += computer.transform.rotation * new Vector3(pixels.x, 0f, pixels.y) / 2000f;
                EngineLoop.RunFrames(2);
            }
            if (click)
            {
                Press(OVRInput.Button.PrimaryIndexTrigger, true);
                Press(OVRInput.Button.PrimaryIndexTrigger, false);
            }
            Press(OVRInput.Button.PrimaryHandTrigger, false);
        }

        static void Press(OVRInput.Button button, bool down)
        {
            OVRInput.SetButton(button, OVRInput.Controller.LTouch, down);
            EngineLoop.RunFrames(2);
        }
    }
}
