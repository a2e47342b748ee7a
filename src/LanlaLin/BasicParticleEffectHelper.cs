/*
 * Plays one ParticleSystem as a poolable effect that can track a transform. Every Play overload
 * goes through InternalPlay, ignoring any WorldItemData: it stores the follow target, snaps to it,
 * starts the system and records the play time.
 */
using UnityEngine;

namespace LanlaLin
{
    public class BasicParticleEffectHelper : AbstractParticleEffectHelper
    {
        [SerializeField]
        private ParticleSystem baseParticleSystem;

        private Transform followTarget;

        /// <summary>
        /// LateUpdate runs after Update, so the effect lands where the target moved this frame;
        /// only position is copied.
        /// </summary>
        private void LateUpdate()
        {
            if (this.followTarget != null)
            {
                this.transform.position = this.followTarget.position;
            }
        }

        public override void Play()
        {
            InternalPlay(null);
        }

        public override void Play(Transform follow)
        {
            InternalPlay(follow);
        }

        public override void PlayWithWorldItemData(WorldItemData worldItemData)
        {
            InternalPlay(null);
        }

        public override void PlayWithWorldItemData(Transform follow, WorldItemData worldItemData)
        {
            InternalPlay(follow);
        }

        public override void Stop()
        {
            this.baseParticleSystem.Stop();
        }

        public override bool IsAlive()
        {
            // Still counts as alive after Stop while leftover particles fade out.
            return this.baseParticleSystem.isPlaying || this.baseParticleSystem.IsAlive();
        }

        private void InternalPlay(Transform follow)
        {
            // A null follow clears any earlier target and keeps the current position.
            this.followTarget = follow;
            if (follow != null)
            {
                this.transform.position = follow.position;
            }
            this.baseParticleSystem.Play();
            this.lastTimePlayed = Time.time;
        }

    }
}
