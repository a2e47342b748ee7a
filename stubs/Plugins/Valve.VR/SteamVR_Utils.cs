// Stand-in for the SteamVR plug-in's SteamVR_Utils: the named event bus and rigid transforms converted to OpenVR's right-handed matrices.
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

public static class SteamVR_Utils
{
    public class Event
    {
        public delegate void Handler(params object[] args);

        static readonly Dictionary<string, Handler> listeners = new Dictionary<string, Handler>();

        public static void Listen(string message, Handler action)
        {
            Handler current;
            listeners.TryGetValue(message, out current);
            listeners[message] = current + action;
        }

        public static void Remove(string message, Handler action)
        {
            Handler current;
            if (listeners.TryGetValue(message, out current))
            {
                listeners[message] = current - action;
            }
        }

        public static void Send(string message, params object[] args)
        {
            Handler current;
            if (listeners.TryGetValue(message, out current) && current != null)
            {
                current(args);
            }
        }
    }

    public struct RigidTransform
    {
        public Vector3 pos;
        public Quaternion rot;

        public RigidTransform(Vector3 pos, Quaternion rot)
        {
            this.pos = pos;
            this.rot = rot;
        }

        // OpenVR is right-handed: the z row and column change sign.
        public HmdMatrix34_t ToHmdMatrix34()
        {
            Matrix4x4 m = Matrix4x4.TRS(pos, rot, Vector3.one);
            HmdMatrix34_t pose = new HmdMatrix34_t();

            pose.m0 = m[0, 0];
            pose.m1 = m[0, 1];
            pose.m2 = -m[0, 2];
            pose.m3 = m[0, 3];

            pose.m4 = m[1, 0];
            pose.m5 = m[1, 1];
            pose.m6 = -m[1, 2];
            pose.m7 = m[1, 3];

            pose.m8 = -m[2, 0];
            pose.m9 = -m[2, 1];
            pose.m10 = m[2, 2];
            pose.m11 = -m[2, 3];

            return pose;
        }
    }
}
