/*
 * Names analytics events and the data fields attached to them as string constants, sized to fill
 * the eventName and eventDataName parameters of the CustomEvent overloads. The class holds no
 * state or behaviour, and it is the string values, not the identifiers, that end up in any
 * recorded event.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;

namespace LanlaLin
{
    /// <summary>
    /// Every member is a compile-time const, so each use is copied into the calling code and a
    /// changed value only takes effect in code compiled against it.
    /// </summary>
    public class AnalyticsEvents
    {
        // Event Names
        public const string EVENT_PLATFORM                  = "Platform";
        public const string EVENT_HARDWARE                  = "Hardware";
        public const string EVENT_ROOM_SIZE                 = "Room Size";
        public const string EVENT_MEASURED_ROOM_SIZE        = "Measured Room Size";
        public const string EVENT_CHAPTER_START             = "Chapter Start";
        public const string EVENT_CHAPTER_COMPLETE          = "Chapter Complete";
        public const string EVENT_FREEPLAY                  = "Freeplay";
        public const string EVENT_BRAIN_START               = "Brain Start";
        public const string EVENT_BRAIN_COMPLETE            = "Brain Complete";
        public const string EVENT_COMBINATOR                = "Combinator";
        public const string EVENT_ACHIEVEMENT               = "Achievement";
        public const string EVENT_SHOOTOUT                  = "Shootout";
        public const string EVENT_TROY                      = "Troy";
        public const string EVENT_JERRY                     = "Jerry";
        /// <summary>
        /// The identifier and its string value differ here; code refers to the identifier while the
        /// recorded name is the value.
        /// </summary>
        public const string EVENT_MICROVERSE_LARGE          = "Battery";
        public const string EVENT_CASSETTE_PLAYED           = "Casette";

        // Event Data Names
        public const string DATA_PLATFORM_TYPE              = "Platform Type";
        public const string DATA_HARDWARE_TYPE              = "Hardware Type";
        public const string DATA_ROOM_SIZE                  = "Size";
        public const string DATA_TIME                       = "Time";
        public const string DATA_CHAPTER_NAME               = "Chapter Name";
        public const string DATA_BRAIN_NAME                 = "Brain Name";
        public const string DATA_COMBINATED_ITEMS           = "Combinated Items";
        public const string DATA_ACHIEVEMENT_NAME           = "Achievement Name";
        public const string DATA_SCORE                      = "Score";
        /// <summary>
        /// Renaming an identifier changes nothing that is recorded, but editing a string value
        /// changes the key a recorded event carries.
        /// </summary>
        public const string DATA_JERRY_FOUND                = "Jerry Found";
        public const string DATA_BETH_FOUND                 = "Beth Found";
        public const string DATA_CASSETTE_DATA              = "Cassette Data";
    }
}
