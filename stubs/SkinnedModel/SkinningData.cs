// Stand-in for the SkinnedModel animation library, which no registry serves: the skeleton and
// animation clips that the content processor stores in a skinned model's Tag.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    public class SkinningData
    {
        [ContentSerializer]
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        // Per bone, parents before their children: the local rest transform, the inverse of the
        // absolute rest transform, and the parent's index (-1 for the root).
        [ContentSerializer]
        public List<Matrix> BindPose { get; private set; }
        [ContentSerializer]
        public List<Matrix> InverseBindPose { get; private set; }
        [ContentSerializer]
        public List<int> SkeletonHierarchy { get; private set; }

        private SkinningData()
        {
        }

        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
                            List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }
    }

    public class AnimationClip
    {
        [ContentSerializer]
        public TimeSpan Duration { get; private set; }

        // Sorted by time.
        [ContentSerializer]
        public List<Keyframe> Keyframes { get; private set; }

        private AnimationClip()
        {
        }

        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }
    }

    // A bone's local transform from Time on, until that bone's next keyframe.
    public class Keyframe
    {
        [ContentSerializer]
        public int Bone { get; private set; }
        [ContentSerializer]
        public TimeSpan Time { get; private set; }
        [ContentSerializer]
        public Matrix Transform { get; private set; }

        private Keyframe()
        {
        }

        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }
}
