/*
 * Plays a skinned animation clip on a model and draws it with the skinning effect. The base
 * constructor loads the model, then this one reads the bone and clip data from the model's Tag and
 * starts the named clip. Update advances the player by elapsed game time, and Draw hands the
 * player's skin transforms to every mesh effect. The base toon path is never taken, since false is
 * passed for toon.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace XNA4
{
    public class SkinnedModelNode : ModelNode
    {
        private AnimationPlayer animationPlayer;
        private SkinningData skinningData;

        public SkinnedModelNode(Game game, string modelAssetName, string clipName)
            : this(game, modelAssetName, clipName, Vector3.Zero, 1.0f, Quaternion.Identity)
        { }

        public SkinnedModelNode(Game game, string modelAssetName, string clipName, Vector3 position, float scale, Quaternion rotate)
            : base(game, modelAssetName, position, scale, rotate, false)
        {
            // Look up the bone and animation data embedded in the model by the content pipeline
            skinningData = model.Tag as SkinningData;
            // Models built without the skinning data fail here, in construction, rather than at
            // draw time.
            if (skinningData == null)
                throw new InvalidOperationException("This model does not contain a SkinningData tag.");

            animationPlayer = new AnimationPlayer(skinningData);
            AnimationClip clip = skinningData.AnimationClips[clipName];
            animationPlayer.StartClip(clip);
        }

        public override void Update(GameTime gameTime)
        {
            // Replaces the base Update, so the clip advances only through this call.
            animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);
        }

        public override void Draw(GameTime gameTime)
        {
            // Read once per frame and shared by every mesh's effect.
            Matrix[] bones = animationPlayer.GetSkinTransforms();

            foreach (ModelMesh msh in model.Meshes)
            {
                // Unlike the base class, World is applied before the translation to Position, so
                // Position is not moved by World.
                Matrix worldMatrix = Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Rotation) * World * Matrix.CreateTranslation(Position);

                // The cast in this foreach throws if a mesh's effect is not a SkinnedEffect.
                foreach (SkinnedEffect effect in msh.Effects)
                {
                    effect.SetBoneTransforms(bones);
                    effect.EnableDefaultLighting();
                    effect.SpecularColor = new Vector3(0.25f);
                    effect.SpecularPower = 16;
                    effect.World = worldMatrix;
                    effect.View = View;
                    effect.Projection = Projection;
                }
                msh.Draw();
            }
            DrawBoundingVolume();
        }
    }
}
