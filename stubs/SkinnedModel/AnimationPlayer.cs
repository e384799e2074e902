// Stand-in for the SkinnedModel animation library, which no registry serves: plays one clip of a
// SkinningData and gives the skin transforms for SkinnedEffect.SetBoneTransforms.
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    public class AnimationPlayer
    {
        private SkinningData skinningData;
        private AnimationClip currentClip;
        private TimeSpan currentTime;

        private Matrix[] boneTransforms;
        private Matrix[] worldTransforms;
        private Matrix[] skinTransforms;

        public AnimationPlayer(SkinningData skinningData)
        {
            this.skinningData = skinningData;
            int count = skinningData.BindPose.Count;
            boneTransforms = new Matrix[count];
            worldTransforms = new Matrix[count];
            skinTransforms = new Matrix[count];
        }

        public void StartClip(AnimationClip clip)
        {
            currentClip = clip;
            currentTime = TimeSpan.Zero;
        }

        // Moves the clip on by time (or to time, when relativeToCurrentTime is false), looping at
        // its end, then poses the skeleton under rootTransform.
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            if (relativeToCurrentTime)
                time += currentTime;
            if (currentClip.Duration > TimeSpan.Zero)
                time = TimeSpan.FromTicks(time.Ticks % currentClip.Duration.Ticks);
            currentTime = time;

            // Each bone takes its last keyframe at or before the current time, else its rest pose.
            skinningData.BindPose.CopyTo(boneTransforms);
            foreach (Keyframe keyframe in currentClip.Keyframes)
            {
                if (keyframe.Time > currentTime)
                    break;
                boneTransforms[keyframe.Bone] = keyframe.Transform;
            }

            // Parents come before their children, so one pass composes the hierarchy.
            for (int bone = 0; bone < boneTransforms.Length; bone++)
            {
                int parent = skinningData.SkeletonHierarchy[bone];
                worldTransforms[bone] = boneTransforms[bone] * (parent < 0 ? rootTransform : worldTransforms[parent]);
                skinTransforms[bone] = skinningData.InverseBindPose[bone] * worldTransforms[bone];
            }
        }

        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
