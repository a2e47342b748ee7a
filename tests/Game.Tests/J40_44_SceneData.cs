using LanlaLin;
using UnityEngine;

namespace Game.Tests
{
    // Shared by jobs J40-J44: the player's right hand doing what the player does, and parts placed under an object.
    internal class PlayerHand
    {
        readonly Transform hand;
        readonly Debug_TrackedInputController input;

        public PlayerHand(MasterHMDAndInputController rig)
        {
            hand = rig.Hands[1].transform;
            input = hand.GetComponent<Debug_TrackedInputController>();
        }

        public Transform Transform
        {
            get { return hand; }
        }

        public void MoveTo(Vector3 position, int frames = 10)
        {
            hand.position = position;
            EngineLoop.RunFrames(frames);
        }

        // Moves there and closes the hand on what is in reach.
        public void Grab(Vector3 at)
        {
            MoveTo(at);
            input.isGrabbing = true;
            EngineLoop.RunFrames(2);
        }

        public void Release()
        {
            input.isGrabbing = false;
            EngineLoop.RunFrames(2);
        }

        // Takes what is at from and lets it go, still, at to.
        public void Carry(Vector3 from, Vector3 to)
        {
            Grab(from);
            MoveTo(to);
            Release();
        }

        // Pushes the button's cap in, then comes away.
        public void Press(PushableButton button)
        {
            MoveTo(button.transform.position);
            MoveTo(button.transform.position + Vector3.up);
        }

        // Takes a hinge by its handle and turns it a quarter about X, towards 0 (down) or 1.
        public void Turn(GrabbableHinge hinge, bool down)
        {
            Vector3 pivot = hinge.transform.position;
            Carry(pivot + (down ? Vector3.up : Vector3.back) * 0.3f, pivot + (down ? Vector3.back : Vector3.up) * 0.3f);
        }
    }

    internal static class Parts
    {
        public static GameObject Part(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        public static Renderer Screen(GameObject parent, string name)
        {
            MeshRenderer renderer = Part(parent, name, Vector3.zero).AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material((Shader)null);
            return renderer;
        }

        // A hinge with a handle, turning about X between 0 and 90 degrees, resting at initialLock.
        public static GrabbableHinge Hinge(GameObject parent, string name, Vector3 at, LimitedIndirectGrabbableController.LockingPosition initialLock)
        {
            GameObject go = Part(parent, name, at);
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.8f;
            go.AddComponent<GrabbableItem>();
            GrabbableHinge hinge = go.AddComponent<GrabbableHinge>();
            JobScene.Set(hinge, "initialLock", initialLock);
            return hinge;
        }

        public static PushableButton Button(GameObject parent, string name, Vector3 at)
        {
            GameObject go = Part(parent, name, at);
            go.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.02f, 0.05f);
            return go.AddComponent<PushableButton>();
        }

        // A free item the hand can take; it floats where it is let go.
        public static GameObject Pickup(string name, Vector3 at, WorldItemData data = null)
        {
            GameObject go = JobScene.Inactive(name);
            go.transform.position = at;
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            go.AddComponent<PickupableItem>();
            if (data != null)
            {
                JobScene.Set(go.AddComponent<WorldItem>(), "data", data);
            }
            return go;
        }
    }
}
