// Stand-in for the skinned-model content processor that no registry serves: builds the model as
// ModelProcessor does, drawn with SkinnedEffect, and stores its skeleton and animation clips as
// SkinningData in the model's Tag.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using SkinnedModel;

namespace SkinnedModelPipeline
{
    [ContentProcessor(DisplayName = "Skinned Model")]
    public class SkinnedModelProcessor : ModelProcessor
    {
        public override MaterialProcessorDefaultEffect DefaultEffect
        {
            get { return MaterialProcessorDefaultEffect.SkinnedEffect; }
            set { }
        }

        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            BoneContent skeleton = MeshHelper.FindSkeleton(input);
            if (skeleton == null)
                throw new InvalidContentException("The model has no skeleton.");

            // FlattenSkeleton lists parents before their children, which AnimationPlayer relies on.
            IList<BoneContent> bones = MeshHelper.FlattenSkeleton(skeleton);
            var boneIndices = new Dictionary<string, int>();
            var bindPose = new List<Matrix>();
            var inverseBindPose = new List<Matrix>();
            var skeletonHierarchy = new List<int>();
            // Unlike the XNA skinned model sample's processor, this stub does not check the bone
            // count against SkinnedEffect.MaxBones.
            foreach (BoneContent bone in bones)
            {
                boneIndices[bone.Name] = bindPose.Count;
                bindPose.Add(bone.Transform);
                inverseBindPose.Add(Matrix.Invert(bone.AbsoluteTransform));
                skeletonHierarchy.Add(bones.IndexOf(bone.Parent as BoneContent));
            }

            var clips = new Dictionary<string, AnimationClip>();
            foreach (AnimationContent animation in skeleton.Animations.Values)
            {
                var keyframes = new List<Keyframe>();
                foreach (KeyValuePair<string, AnimationChannel> channel in animation.Channels)
                {
                    // A channel for a bone outside the skeleton is skipped here, where the
                    // sample's processor throws InvalidContentException.
                    if (!boneIndices.ContainsKey(channel.Key))
                        continue;
                    foreach (AnimationKeyframe keyframe in channel.Value)
                        keyframes.Add(new Keyframe(boneIndices[channel.Key], keyframe.Time, keyframe.Transform));
                }
                keyframes.Sort((a, b) => a.Time.CompareTo(b.Time));
                clips[animation.Name] = new AnimationClip(animation.Duration, keyframes);
            }

            ModelContent model = base.Process(input, context);
            model.Tag = new SkinningData(clips, bindPose, inverseBindPose, skeletonHierarchy);
            return model;
        }
    }
}
